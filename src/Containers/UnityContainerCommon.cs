/*
 * Builds the library's single Unity container on first request and hands back the same instance
 * afterwards. The Mongo database from MONGO_URL is registered as one instance, so every store and
 * the activity updater share it. All other registrations are transient and yield a new object per
 * resolve. MovieStore and SeriesStore are each registered twice, once as a default provider and
 * once as an updater named Normal.
 */
using System;
using Common.Core.Providers.Creators;
using Common.Factories;
using Common.Providers._Series;
using Common.Providers.Movies;
using Common.Providers.Users;
using Common.Updaters._Series;
using Common.Updaters.Activities.Critics;
using Common.Updaters.Movies;
using Common.Updaters.Notes;
using Common.Updaters.Users;
using MongoDB.Bson;
using MongoDB.Bson.Serialization;
using MongoDB.Bson.Serialization.Serializers;
using MongoDB.Driver;
using Unity;

namespace Common.Containers
{
    /// <summary>
    /// The one container of the library, built on first use; its database is the one named in the
    /// setting MONGO_URL.
    /// </summary>
    public static class UnityContainerCommon
    {
        /// <summary>
        /// Lazy's default mode is thread-safe, so CreateContainer runs once even under concurrent
        /// first calls; an exception it throws is cached and rethrown on later calls.
        /// </summary>
        private static readonly Lazy<IUnityContainer> container = new Lazy<IUnityContainer>(CreateContainer);

        public static IUnityContainer GetContainer()
        {
            return container.Value;
        }

        private static IUnityContainer CreateContainer()
        {
            // This registration is global to the driver and allowed only once per process, which
            // the one-time factory ensures. It stores Guids in the standard binary form that the
            // activity updater also writes.
            BsonSerializer.RegisterSerializer(new GuidSerializer(GuidRepresentation.Standard));
            // Without the variable, the local server's common database is used; a URL with no
            // database path falls back to the same name below.
            var url = MongoUrl.Create(Environment.GetEnvironmentVariable("MONGO_URL") ?? "mongodb://localhost:27017/common");
            var normal = EntityUpdaterType.Normal.ToString();

            return new UnityContainer()
                .RegisterInstance(new MongoClient(url).GetDatabase(url.DatabaseName ?? "common"))
                .RegisterType<ISeriesProvider, SeriesStore>()
                .RegisterType<ISeriesUpdater, SeriesStore>(normal)
                .RegisterType<IMoviesProvider, MovieStore>()
                .RegisterType<IMovieUpdater, MovieStore>(normal)
                .RegisterType<IUserProvider, UserStore>()
                .RegisterType<IUserUpdater, UserStore>()
                .RegisterType<ICommentOnCriticFilmActivityUpdater, CommentOnCriticActivityUpdater>()
                .RegisterType<ICommentOnCritricSeasonActivityUpdater, CommentOnCriticActivityUpdater>()
                .RegisterType<ICommentOnCritricEpisodeActivityUpdater, CommentOnCriticActivityUpdater>()
                .RegisterType<ISeriesLikedAdderProvider, SeriesLikedAdderProvider>()
                .RegisterType<ISeasonAdderProvider, SeasonAdderProvider>()
                .RegisterType<IEpisodeAdderProvider, EpisodeAdderProvider>()
                .RegisterType<IMovieLikedAdderProvider, MovieLikedAdderProvider>()
                .RegisterType<ICriticAdderProvider, CriticAdderProvider>()
                .RegisterType<IItemLikedCommentAdderProvider, ItemLikedCommentAdderProvider>()
                .RegisterType<ICommentFactory, CommentFactory>()
                .RegisterType<IElementCommentBuilder, ElementCommentBuilder>()
                .RegisterType<IElementLikeBuilder, ElementLikeBuilder>()
                .RegisterType<ICommentRecursiveFinder, CommentRecursiveFinder>();
        }
    }
}
