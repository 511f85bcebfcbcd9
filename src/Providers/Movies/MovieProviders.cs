/*
 * Contracts to read a movie by its Id and to find or add a user's copy of it.
 */
using Common.SharedObject.Cinemas;

namespace Common.Providers.Movies
{
    public interface IMoviesProvider
    {
        Movie GetMovieById(string id);
    }

    public interface IMovieLikedAdderProvider
    {
        MovieLiked GetMovie(Movie movie);
    }
}
