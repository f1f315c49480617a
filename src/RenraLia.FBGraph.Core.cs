/*
 * Declares the types that Graph JSON is read into or sent from, plus two enums whose member names
 * go over the wire as text. DataMember names map the lowercase JSON keys onto the properties;
 * where no name is given, the property name itself is the key. FBPost implements IFeedPost, so one
 * object can be sent by PostToWall and read back from a feed, and every field round-trips.
 * Renaming a member or a DataMember name changes what is sent or silently leaves a value unread.
 */
namespace RenraLia.FBGraph.Core
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using RenraLia.FBGraph.Interfaces;

    /// <summary>
    /// The graph's event privacy types, sent as privacy_type.
    /// </summary>
    public enum PrivacyType
    {
        OPEN,
        CLOSED,
        SECRET
    }

    /// <summary>
    /// The permission names that go into the scope of the authorization link.
    /// </summary>
    public enum FBPermissions
    {
        /// <summary>
        /// Members are lowercase because their names enter the scope as they stand: email and
        /// user_events give scope=email,user_events.
        /// </summary>
        email,
        user_events,
        create_event,
        publish_stream,
        read_stream,
        user_photos,
        user_videos
    }

    [DataContract]
    public class FBUser
    {
        [DataMember]
        public long id { get; set; }
        [DataMember]
        public string name { get; set; }
        [DataMember]
        public string first_name { get; set; }
        [DataMember]
        public string last_name { get; set; }
        [DataMember]
        public string link { get; set; }
        [DataMember]
        public string email { get; set; }
    }

    [DataContract]
    public class FBPhotos
    {
        /// <summary>
        /// A public field rather than a property; DataContract serialization still fills it from
        /// the data array.
        /// </summary>
        [DataMember(Name = "data")]
        public List<FBPhoto> Photos;
    }

    [DataContract]
    public class FBPhoto
    {
        [DataMember(Name = "id")]
        public long id { get; set; }
        [DataMember(Name = "name")]
        public string name { get; set; }
        [DataMember(Name = "picture")]
        public string picture { get; set; }
        [DataMember(Name = "source")]
        public string source { get; set; }
        [DataMember(Name = "link")]
        public string link { get; set; }
    }

    [DataContract]
    public class FBFeed
    {
        [DataMember(Name = "data")]
        public List<FBPost> Posts { get; set; }
        /// <summary>
        /// GraphServer fills paging with previous and next links built from the first and last
        /// post's created_time.
        /// </summary>
        [DataMember(Name = "paging")]
        public Pager Paging { get; set; }
    }

    [DataContract]
    public class FBPost : IFeedPost
    {
        /// <summary>
        /// A string, not a long, because post ids join a wall id and a count, such as 1001_3 from
        /// GraphServer's POST feed.
        /// </summary>
        [DataMember(Name = "id")]
        public string id { get; set; }
        [DataMember(Name = "from")]
        public FBFrom from { get; set; }
        [DataMember(Name = "message")]
        public string Message { get; set; }
        [DataMember(Name = "link")]
        public string Url { get; set; }
        [DataMember(Name = "picture")]
        public string ImageUrl { get; set; }
        [DataMember(Name = "name")]
        public string Name { get; set; }
        [DataMember(Name = "caption")]
        public string Caption { get; set; }
        [DataMember(Name = "description")]
        public string Description { get; set; }
        /// <summary>
        /// Read from and written to the actions key as a list of name and link pairs.
        /// </summary>
        [DataMember(Name = "actions")]
        public List<FBAction> Action { get; set; }
    }

    [DataContract]
    public class FBAction
    {
        [DataMember]
        public string name { get; set; }
        [DataMember]
        public string link { get; set; }
    }
}
