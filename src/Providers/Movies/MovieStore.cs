/*
 * Serves both the movie provider and the movie updater over one collection. GetMovieById returns
 * null for an unknown Id, and Update replaces the whole document keyed on movie.Id, inserting it
 * when new.
 */
using Common.SharedObject.Cinemas;
using Common.Updaters.Movies;
using MongoDB.Driver;

namespace Common.Providers.Movies
{
    /// <summary>
    /// The movie documents, in the collection "movies".
    /// </summary>
    public class MovieStore : MongoDocumentStore<Movie>, IMoviesProvider, IMovieUpdater
    {
        public MovieStore(IMongoDatabase database) : base(database, "movies")
        {
        }

        public Movie GetMovieById(string id)
        {
            return Get(id);
        }

        public void Update(Movie movie)
        {
            Save(movie.Id, movie);
        }
    }
}
