namespace RenraLia.FBGraph.Interfaces
{
    using System;
    using System.Collections.Generic;
    using RenraLia.FBGraph.Core;

    /// <summary>
    /// The details that Facebook.CreateEvent sends for a new event.
    /// </summary>
    public interface IFBEvent
    {
        string EventName { get; }
        DateTime StartTime { get; }
        DateTime EndTime { get; }
        string Location { get; }
        PrivacyType Privacy { get; }
    }

    /// <summary>
    /// The fields that Facebook.PostToWall sends for a wall post.
    /// </summary>
    public interface IFeedPost
    {
        string Message { get; }
        string Url { get; }
        string ImageUrl { get; }
        string Name { get; }
        string Caption { get; }
        string Description { get; }
        List<FBAction> Action { get; }
    }
}
