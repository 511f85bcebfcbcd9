using System;
using Common.Containers;
using Common.Providers._Series;
using Common.Providers.Movies;
using Common.Providers.Users;
using Common.SharedObject;
using Common.SharedObject.Cinemas;
using Common.SharedObject.Conversations;
using Common.SharedObject.ESeries;
using Common.Updaters._Series;
using Common.Updaters.Movies;
using Common.Updaters.Users;
using MongoDB.Bson;
using MongoDB.Driver;
using Stubs.MongoServer;
using Unity;

namespace Common.Core.Tests
{
    /// <summary>
    /// A review owner, a commenter, a movie and a series with a season and an episode, each with
    /// one review, saved under new ids through the common container, which is pointed at the
    /// stand-in server before its first use.
    /// </summary>
    public class Stored
    {
        /// <summary>
        /// Lazy runs this once, thread-safely, even when test classes run in parallel. Port 0 lets
        /// the system pick a free port, which server.Port reads back once Start has bound the
        /// listener. MONGO_URL is set before GetContainer is first called.
        /// </summary>
        private static readonly Lazy<IUnityContainer> container = new Lazy<IUnityContainer>(() =>
        {
            var server = new InMemoryMongoServer(0);
            server.Start();
            Environment.SetEnvironmentVariable("MONGO_URL", $"mongodb://127.0.0.1:{server.Port}/common");
            return UnityContainerCommon.GetContainer();
        });

        /// <summary>
        /// Ids come from new ObjectIds, so they are 24-hex strings and pass checks such as
        /// IsObjectId.
        /// </summary>
        public readonly string Owner = ObjectId.GenerateNewId().ToString();
        public readonly string Commenter = ObjectId.GenerateNewId().ToString();
        public readonly string MovieId = ObjectId.GenerateNewId().ToString();
        public readonly string SeriesId = ObjectId.GenerateNewId().ToString();
        /// <summary>
        /// The season and episode ids are fixed plain strings, not ObjectIds. They only need to be
        /// unique within their own series.
        /// </summary>
        public readonly string SeasonId = "season-1";
        public readonly string EpisodeId = "episode-1";
        public readonly Guid MovieCritic = Guid.NewGuid();
        public readonly Guid SeriesCritic = Guid.NewGuid();
        public readonly Guid SeasonCritic = Guid.NewGuid();
        public readonly Guid EpisodeCritic = Guid.NewGuid();

        public Stored()
        {
            Container.Resolve<IUserUpdater>().UpdateUser(new UserConversations { Id = Owner });
            Container.Resolve<IUserUpdater>().UpdateUser(new UserConversations { Id = Commenter });
            Container.Resolve<IMovieUpdater>(EntityUpdaterType.Normal.ToString())
                     .Update(new Movie { Id = MovieId, Critics = { new Critic { Id = MovieCritic } } });
            var episode = new Episode { Id = EpisodeId, Critics = { new Critic { Id = EpisodeCritic } } };
            var season = new Season { Id = SeasonId, Critics = { new Critic { Id = SeasonCritic } }, Episodes = { episode } };
            Container.Resolve<ISeriesUpdater>(EntityUpdaterType.Normal.ToString())
                     .Update(new Series { Id = SeriesId, Critics = { new Critic { Id = SeriesCritic } }, Seasons = { season } });
        }

        public static IUnityContainer Container => container.Value;

        /// <summary>
        /// Nothing is cached here: every access loads the movie again, so repeated reads in one
        /// assert can differ if a write falls between them.
        /// </summary>
        public Movie Movie => Container.Resolve<IMoviesProvider>().GetMovieById(MovieId);

        public Series Series => Container.Resolve<ISeriesProvider>().GetSeriesId(SeriesId);

        public UserConversations User(string id)
        {
            return Container.Resolve<IUserProvider>().GetUserByIdentifier(id);
        }

        public BsonDocument Activity(Guid commentId)
        {
            // The activity is found by the comment Guid stored as a standard-representation binary
            // _id. FirstOrDefault gives null when no record exists, which the removal checks rely
            // on.
            return Container.Resolve<IMongoDatabase>().GetCollection<BsonDocument>("activities")
                            .Find(new BsonDocument("_id", new BsonBinaryData(commentId, GuidRepresentation.Standard)))
                            .FirstOrDefault();
        }
    }
}
