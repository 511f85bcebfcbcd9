using System;
using System.Collections.Generic;

namespace Common.SharedObject
{
    /// <summary>
    /// Anything that can be commented on and liked: a review or a comment.
    /// </summary>
    public class ElementBase
    {
        public ElementBase()
        {
            Comments = new List<LocalComment>();
            Likes = new List<string>();
        }

        public List<LocalComment> Comments { get; set; }

        /// <summary>
        /// The ids of the users who like this element.
        /// </summary>
        public List<string> Likes { get; set; }
    }

    public class LocalComment : ElementBase
    {
        public Guid Id { get; set; }

        public string Commentator { get; set; }

        public string Text { get; set; }
    }

    /// <summary>
    /// A review of a film, kept on the film and in the copies of the users who acted on it.
    /// </summary>
    public class Critic : ElementBase
    {
        public Guid Id { get; set; }
    }

    /// <summary>
    /// The base of a user's own copy of a film, season or episode.
    /// </summary>
    public class ItemLiked
    {
        public ItemLiked()
        {
            Critics = new List<Critic>();
        }

        public List<Critic> Critics { get; set; }
    }
}
