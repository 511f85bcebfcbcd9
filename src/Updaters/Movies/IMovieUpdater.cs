using Common.SharedObject.Cinemas;

namespace Common.Updaters.Movies
{
    public interface IMovieUpdater
    {
        void Update(Movie movie);
    }

    /// <summary>
    /// The names that the film updaters are registered under.
    /// </summary>
    public enum EntityUpdaterType
    {
        Normal
    }
}
