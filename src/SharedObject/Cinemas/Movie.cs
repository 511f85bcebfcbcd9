using System.Collections.Generic;

namespace Common.SharedObject.Cinemas
{
    public class Movie
    {
        public Movie()
        {
            Critics = new List<Critic>();
        }

        public string Id { get; set; }

        public List<Critic> Critics { get; set; }

        public string GetLink()
        {
            return $"/movies/{Id}";
        }
    }

    /// <summary>
    /// A user's copy of a movie; Movie holds just the movie's Id.
    /// </summary>
    public class MovieLiked : ItemLiked
    {
        public Movie Movie { get; set; }

        public string GetLink()
        {
            return Movie?.GetLink();
        }
    }
}
