/*
 * A user's document keeps the user's own copies of the series and movies they acted on, each list
 * wrapped in LikedElements and so stored under an Elements field. The constructors create empty
 * lists so adders can add at once, and the driver maps the Id property to the document's _id.
 */
using System.Collections.Generic;
using Common.SharedObject.Cinemas;
using Common.SharedObject.ESeries;

namespace Common.SharedObject.Conversations
{
    /// <summary>
    /// A user's own document: Id is the user's ObjectId as text.
    /// </summary>
    public class UserConversations
    {
        public UserConversations()
        {
            Series = new LikedElements<SeriesLiked>();
            Movies = new LikedElements<MovieLiked>();
        }

        public string Id { get; set; }

        public LikedElements<SeriesLiked> Series { get; set; }

        public LikedElements<MovieLiked> Movies { get; set; }
    }

    public class LikedElements<T>
    {
        public LikedElements()
        {
            Elements = new List<T>();
        }

        public List<T> Elements { get; set; }
    }
}
