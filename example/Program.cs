/*
 * Runs the comment handlers end to end against the stores from the shared container. It saves two
 * users, a movie, and a series whose one season and one episode each carry a review, then drives
 * the four handlers in the same order for each level. The handlers return the LocalComment they
 * made, and the reply, the like and the later removals address it by that Id. Documents are read
 * back through delegates, so each Print shows the stored state at that moment. A DataContract XML
 * dump of a PersonSummary closes the run.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using Common.Containers;
using Common.Core.Persons.Builders;
using Common.Core.Persons.Models;
using Common.Core.Users.Critics.Comments;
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
using MongoDB.Bson.IO;
using Unity;

namespace Common.Core.Example
{
    /// <summary>
    /// Comments on, replies to and likes a movie, a series, a season and an episode review, prints
    /// the stored documents, removes the replies and the comments, and prints them again.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Initialising this field builds the container if nothing has yet, which also registers
        /// the Guid serializer for the whole process.
        /// </summary>
        private static readonly IUnityContainer Container = UnityContainerCommon.GetContainer();

        public static void Main()
        {
            // The film updaters are registered only under this name, so resolving them must pass
            // it; the providers are resolved without a name.
            var normal = EntityUpdaterType.Normal.ToString();
            // Fresh ObjectId strings keep each run's documents apart, since saves upsert by Id.
            // The season and episode sit inside the series document, so plain "1" serves for both.
            string owner = NewId(), commenter = NewId(), movieId = NewId(), seriesId = NewId(), seasonId = "1", episodeId = "1";
            Guid movieCritic = Guid.NewGuid(), seriesCritic = Guid.NewGuid(), seasonCritic = Guid.NewGuid(), episodeCritic = Guid.NewGuid();
            // Saves a bare document for each user; both ids are fresh, so the upsert inserts
            // rather than replaces.
            Container.Resolve<IUserUpdater>().UpdateUser(new UserConversations { Id = owner });
            Container.Resolve<IUserUpdater>().UpdateUser(new UserConversations { Id = commenter });
            // The movie is saved with a single review, whose Guid the movie handler is given
            // later.
            Container.Resolve<IMovieUpdater>(normal).Update(new Movie { Id = movieId, Critics = { new Critic { Id = movieCritic } } });
            // The episode and season are built first and nested, because the whole tree is saved
            // as one series document. The collection initializers add to lists the constructors
            // already created.
            var episode = new Episode { Id = episodeId, Critics = { new Critic { Id = episodeCritic } } };
            var season = new Season { Id = seasonId, Critics = { new Critic { Id = seasonCritic } }, Episodes = { episode } };
            Container.Resolve<ISeriesUpdater>(normal).Update(new Series { Id = seriesId, Critics = { new Critic { Id = seriesCritic } }, Seasons = { season } });
            // These are delegates rather than values, so each Print reads the documents again and
            // the second one reflects the removals.
            Func<object> movie = () => Container.Resolve<IMoviesProvider>().GetMovieById(movieId);
            Func<object> series = () => Container.Resolve<ISeriesProvider>().GetSeriesId(seriesId);
            Func<object> user = () => Container.Resolve<IUserProvider>().GetUserByIdentifier(commenter);

            // The reply and the like both need the comment's returned Id, so these three calls
            // keep this order; owner is passed as the review's owner, and commenter writes both
            // texts.
            var movieHandler = new MovieCriticCommentHandler();
            var movieComment = movieHandler.AddComment(owner, movieId, movieCritic, commenter, "A fair movie review");
            var movieReply = movieHandler.AddCommentToComment(movieId, movieCritic, movieComment.Id, commenter, "Seen it twice");
            movieHandler.LikeComment(owner, movieId, movieCritic, movieComment.Id, true);

            var seriesHandler = new SeriesCriticCommentHandler();
            var seriesComment = seriesHandler.AddComment(owner, seriesId, seriesCritic, commenter, "A fair series review");
            var seriesReply = seriesHandler.AddCommentToComment(seriesId, seriesCritic, seriesComment.Id, commenter, "The ending, though");
            seriesHandler.LikeComment(owner, seriesId, seriesCritic, seriesComment.Id, true);

            var seasonHandler = new SeasonCriticCommentHandler();
            // The season handler takes seasonId after the series Id, and the episode handler below
            // also takes episodeId after that.
            var seasonComment = seasonHandler.AddComment(owner, seriesId, seasonId, seasonCritic, commenter, "A fair season review");
            var seasonReply = seasonHandler.AddCommentToComment(seriesId, seasonId, seasonCritic, seasonComment.Id, commenter, "Slow start");
            seasonHandler.LikeComment(owner, seriesId, seasonId, seasonCritic, seasonComment.Id, true);

            var episodeHandler = new EpisodeCriticCommentHandler();
            var episodeComment = episodeHandler.AddComment(owner, seriesId, seasonId, episodeId, episodeCritic, commenter, "A fair episode review");
            var episodeReply = episodeHandler.AddCommentToComment(seriesId, seasonId, episodeId, episodeCritic, episodeComment.Id, commenter, "Best cliffhanger");
            episodeHandler.LikeComment(owner, seriesId, seasonId, episodeId, episodeCritic, episodeComment.Id, true);

            Print("After commenting, replying and liking", movie, series, user);

            // Each reply is removed before its parent comment, since RemoveCommentFromComment is
            // given the parent's Id to find the reply under.
            movieHandler.RemoveCommentFromComment(movieReply.Id, movieComment.Id, movieId, movieCritic);
            movieHandler.Remove(movieComment.Id, movieId, movieCritic);
            seriesHandler.RemoveCommentFromComment(seriesReply.Id, seriesComment.Id, seriesId, seriesCritic);
            seriesHandler.Remove(seriesComment.Id, seriesId, seriesCritic);
            seasonHandler.RemoveCommentFromComment(seasonReply.Id, seasonComment.Id, seriesId, seasonId, seasonCritic);
            seasonHandler.Remove(seasonComment.Id, seriesId, seasonId, seasonCritic);
            episodeHandler.RemoveCommentFromComment(episodeReply.Id, episodeComment.Id, seriesId, seasonId, episodeId, episodeCritic);
            episodeHandler.Remove(episodeComment.Id, seriesId, seasonId, episodeId, episodeCritic);

            Print("After removing the replies and the comments", movie, series, user);

            // This part is independent of the Mongo data: one awards summary with a single item,
            // Won with a count of 2.
            var summary = new PersonSummary { Type = PersonSummaryType.Awards, Label = "Awards" };
            summary.Values.Add(new PersonAwarSummaryItem { Count = 2, Label = "Best director", Type = AwardsSummaryType.Won });
            var xml = new MemoryStream();
            // WriteObject on a stream writes UTF-8 XML, which is why the bytes are decoded as
            // UTF-8; ToArray returns every written byte whatever the stream's position.
            new DataContractSerializer(typeof(PersonSummary)).WriteObject(xml, summary);
            Console.WriteLine("A person summary as DataContract XML:");
            Console.WriteLine(Encoding.UTF8.GetString(xml.ToArray()));
        }

        /// <summary>
        /// A new ObjectId, as its 24-character hexadecimal text.
        /// </summary>
        private static string NewId()
        {
            return ObjectId.GenerateNewId().ToString();
        }

        /// <summary>
        /// Serialises with the document's runtime type rather than object, so its own class map
        /// applies. A provider that finds nothing returns null, and GetType then throws a
        /// NullReferenceException. A null settings means the driver's defaults.
        /// </summary>
        private static string Json(Func<object> document, JsonWriterSettings settings = null)
        {
            var value = document();
            return value.ToJson(value.GetType(), settings);
        }

        /// <summary>
        /// Prints the documents in the order given, each indented over several lines.
        /// </summary>
        private static void Print(string title, params Func<object>[] documents)
        {
            Console.WriteLine($"== {title}: the movie, the series and the commenter's copy");
            foreach (var document in documents)
            {
                Console.WriteLine(Json(document, new JsonWriterSettings { Indent = true }));
            }
        }
    }
}
