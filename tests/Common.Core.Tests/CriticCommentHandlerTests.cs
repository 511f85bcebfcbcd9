using System;
using System.Linq;
using Common.Core.Users.Critics.Comments;
using Common.Exceptions;
using Common.SharedObject;
using Xunit;

namespace Common.Core.Tests
{
    public class CriticCommentHandlerTests
    {
        /// <summary>
        /// xUnit builds a new class instance for each test, so every test saves its own users,
        /// movie and series under fresh ids. All tests still share the one server behind
        /// Stored.Container.
        /// </summary>
        private readonly Stored data = new Stored();

        [Fact]
        public void MovieCommentsRepliesAndLikes()
        {
            var handler = new MovieCriticCommentHandler();
            // The user lookup finds the movie entry by movie id and then the review by id. The ?.
            // gives null when the user has no entry for the movie.
            RunJobs(
                () => handler.AddComment(data.Owner, data.MovieId, data.MovieCritic, data.Commenter, "comment"),
                parent => handler.AddCommentToComment(data.MovieId, data.MovieCritic, parent, data.Commenter, "reply"),
                (id, tolike) => handler.LikeComment(data.Owner, data.MovieId, data.MovieCritic, id, tolike),
                (id, parent) => handler.RemoveCommentFromComment(id, parent, data.MovieId, data.MovieCritic),
                id => handler.Remove(id, data.MovieId, data.MovieCritic),
                () => data.Movie.Critics.Single(),
                user => data.User(user).Movies.Elements.FirstOrDefault(a => a.Movie.Id == data.MovieId)?.Critics.FirstOrDefault(a => a.Id == data.MovieCritic));
        }

        [Fact]
        public void SeriesCommentsRepliesAndLikes()
        {
            var handler = new SeriesCriticCommentHandler();
            RunJobs(
                () => handler.AddComment(data.Owner, data.SeriesId, data.SeriesCritic, data.Commenter, "comment"),
                parent => handler.AddCommentToComment(data.SeriesId, data.SeriesCritic, parent, data.Commenter, "reply"),
                (id, tolike) => handler.LikeComment(data.Owner, data.SeriesId, data.SeriesCritic, id, tolike),
                (id, parent) => handler.RemoveCommentFromComment(id, parent, data.SeriesId, data.SeriesCritic),
                id => handler.Remove(id, data.SeriesId, data.SeriesCritic),
                () => data.Series.Critics.Single(),
                user => data.User(user).Series.Elements.FirstOrDefault(a => a.Series.Id == data.SeriesId)?.Critics.FirstOrDefault(a => a.Id == data.SeriesCritic));
        }

        [Fact]
        public void SeasonCommentsRepliesAndLikes()
        {
            var handler = new SeasonCriticCommentHandler();
            // A user's copy of a season review sits under the series entry, in the SeasonLiked
            // found by series and season id.
            RunJobs(
                () => handler.AddComment(data.Owner, data.SeriesId, data.SeasonId, data.SeasonCritic, data.Commenter, "comment"),
                parent => handler.AddCommentToComment(data.SeriesId, data.SeasonId, data.SeasonCritic, parent, data.Commenter, "reply"),
                (id, tolike) => handler.LikeComment(data.Owner, data.SeriesId, data.SeasonId, data.SeasonCritic, id, tolike),
                (id, parent) => handler.RemoveCommentFromComment(id, parent, data.SeriesId, data.SeasonId, data.SeasonCritic),
                id => handler.Remove(id, data.SeriesId, data.SeasonId, data.SeasonCritic),
                () => data.Series.Seasons.Single().Critics.Single(),
                user => SeasonLiked(user)?.Critics.FirstOrDefault(a => a.Id == data.SeasonCritic));
        }

        [Fact]
        public void EpisodeCommentsRepliesAndLikes()
        {
            var handler = new EpisodeCriticCommentHandler();
            // Episode reviews are copied one level deeper than season reviews: the series entry,
            // then its SeasonLiked, then the EpisodeLiked for the episode id.
            RunJobs(
                () => handler.AddComment(data.Owner, data.SeriesId, data.SeasonId, data.EpisodeId, data.EpisodeCritic, data.Commenter, "comment"),
                parent => handler.AddCommentToComment(data.SeriesId, data.SeasonId, data.EpisodeId, data.EpisodeCritic, parent, data.Commenter, "reply"),
                (id, tolike) => handler.LikeComment(data.Owner, data.SeriesId, data.SeasonId, data.EpisodeId, data.EpisodeCritic, id, tolike),
                (id, parent) => handler.RemoveCommentFromComment(id, parent, data.SeriesId, data.SeasonId, data.EpisodeId, data.EpisodeCritic),
                id => handler.Remove(id, data.SeriesId, data.SeasonId, data.EpisodeId, data.EpisodeCritic),
                () => data.Series.Seasons.Single().Episodes.Single().Critics.Single(),
                user => SeasonLiked(user)?.EpisodeLikeds.FirstOrDefault(a => a.Episode.Id == data.EpisodeId)?.Critics.FirstOrDefault(a => a.Id == data.EpisodeCritic));
        }

        [Fact]
        public void IdThatIsNotAnObjectIdThrowsAndSavesNothing()
        {
            // "commenter" is not a 24-hex ObjectId, and the test expects NotSupportedException for
            // it. The asserts then check that neither the review nor the commenter's record gained
            // anything.
            Assert.Throws<NotSupportedException>(() => new MovieCriticCommentHandler().AddComment(data.Owner, data.MovieId, data.MovieCritic, "commenter", "comment"));

            Assert.Empty(data.Movie.Critics.Single().Comments);
            Assert.Empty(data.User(data.Commenter).Movies.Elements);
        }

        [Fact]
        public void CommentOnUnknownReviewOrReplyToUnknownCommentThrowsAndSavesNothing()
        {
            var unknown = Guid.NewGuid();
            // xUnit's Assert.Throws passes only for the exact type, so an unknown review must
            // throw plain Exception, not a subclass. An unknown parent comment must throw the
            // named exceptions, and the series, season and episode handlers all share
            // CommentSeriesCriticNotExistException.
            Assert.Throws<Exception>(() => new MovieCriticCommentHandler().AddComment(data.Owner, data.MovieId, unknown, data.Commenter, "comment"));
            Assert.Throws<Exception>(() => new SeriesCriticCommentHandler().AddComment(data.Owner, data.SeriesId, unknown, data.Commenter, "comment"));
            Assert.Throws<Exception>(() => new SeasonCriticCommentHandler().AddComment(data.Owner, data.SeriesId, data.SeasonId, unknown, data.Commenter, "comment"));
            Assert.Throws<Exception>(() => new EpisodeCriticCommentHandler().AddComment(data.Owner, data.SeriesId, data.SeasonId, data.EpisodeId, unknown, data.Commenter, "comment"));

            Assert.Throws<CommentMovieCriticNotExistException>(() => new MovieCriticCommentHandler().AddCommentToComment(data.MovieId, data.MovieCritic, unknown, data.Commenter, "reply"));
            Assert.Throws<CommentSeriesCriticNotExistException>(() => new SeriesCriticCommentHandler().AddCommentToComment(data.SeriesId, data.SeriesCritic, unknown, data.Commenter, "reply"));
            Assert.Throws<CommentSeriesCriticNotExistException>(() => new SeasonCriticCommentHandler().AddCommentToComment(data.SeriesId, data.SeasonId, data.SeasonCritic, unknown, data.Commenter, "reply"));
            Assert.Throws<CommentSeriesCriticNotExistException>(() => new EpisodeCriticCommentHandler().AddCommentToComment(data.SeriesId, data.SeasonId, data.EpisodeId, data.EpisodeCritic, unknown, data.Commenter, "reply"));

            Assert.Empty(data.User(data.Commenter).Movies.Elements);
            Assert.Empty(data.User(data.Commenter).Series.Elements);
        }

        [Fact]
        public void UnknownFilmThrows()
        {
            // MovieId is passed where a series id belongs, and since no series has that id,
            // SeriesNotExistException is expected.
            Assert.Throws<SeriesNotExistException>(() => new EpisodeCriticCommentHandler().LikeComment(data.Owner, data.MovieId, data.SeasonId, data.EpisodeId, data.EpisodeCritic, Guid.NewGuid(), true));
        }

        [Fact]
        public void RemoveOfUnknownCommentChangesNothing()
        {
            var handler = new SeasonCriticCommentHandler();
            var comment = handler.AddComment(data.Owner, data.SeriesId, data.SeasonId, data.SeasonCritic, data.Commenter, "comment");

            // A random id matches nothing, so the comment must survive in the season review, in
            // the commenter's copy and in its activity record.
            handler.Remove(Guid.NewGuid(), data.SeriesId, data.SeasonId, data.SeasonCritic);

            Assert.Equal(comment.Id, data.Series.Seasons.Single().Critics.Single().Comments.Single().Id);
            Assert.Equal(comment.Id, SeasonLiked(data.Commenter).Critics.Single().Comments.Single().Id);
            Assert.NotNull(data.Activity(comment.Id));
        }

        /// <summary>
        /// Returns null when the user has no entry for the series or none for the season.
        /// </summary>
        private SharedObject.ESeries.SeasonLiked SeasonLiked(string user)
        {
            return data.User(user).Series.Elements.FirstOrDefault(a => a.Series.Id == data.SeriesId)?.SeasonLikeds.FirstOrDefault(a => a.Season.Id == data.SeasonId);
        }

        /// <summary>
        /// Comments on the review, replies to the comment and to that reply, likes and unlikes the
        /// reply to the reply, removes it, then removes the comment, checking the film's review
        /// (filmCritic) and the users' copies of it (userCritic) after each step.
        /// </summary>
        private void RunJobs(
            Func<LocalComment> addComment,
            Func<Guid, LocalComment> addReply,
            Action<Guid, bool> like,
            Action<Guid, Guid> removeReply,
            Action<Guid> remove,
            Func<Critic> filmCritic,
            Func<string, Critic> userCritic)
        {
            var comment = addComment();
            // After the first add, the film's review holds exactly this one comment, with the
            // given text and commentator.
            Assert.Equal((comment.Id, "comment", data.Commenter), (filmCritic().Comments.Single().Id, filmCritic().Comments.Single().Text, filmCritic().Comments.Single().Commentator));
            Assert.Equal(comment.Id, userCritic(data.Commenter).Comments.Single().Id);
            // The activity record keyed by the comment id stores the commenter as UserId and the
            // review's owner as OwnerCritic.
            Assert.Equal((data.Commenter, data.Owner), (data.Activity(comment.Id)["UserId"].AsString, data.Activity(comment.Id)["OwnerCritic"].AsString));

            var reply = addReply(comment.Id);
            // The user's copy keeps replies in the same flat Comments list as the top comment. The
            // film's review nests them instead, as the check after the second reply shows: the
            // reply sits under the comment, and the nested reply under the reply.
            Assert.Contains(userCritic(data.Commenter).Comments, a => a.Id == reply.Id);
            var nested = addReply(reply.Id);
            Assert.Contains(userCritic(data.Commenter).Comments, a => a.Id == nested.Id);
            Assert.Equal(nested.Id, filmCritic().Comments.Single().Comments.Single(a => a.Id == reply.Id).Comments.Single().Id);

            like(nested.Id, true);
            // The second like by the same user must not add a second entry, so Likes holds Owner
            // once.
            like(nested.Id, true);
            Assert.Equal(new[] { data.Owner }, filmCritic().Comments.Single().Comments.Single().Comments.Single().Likes);
            // Liking also writes to the liker's own record: Owner's copy of the review gains the
            // liked comment with the like.
            Assert.Equal(new[] { data.Owner }, userCritic(data.Owner).Comments.Single(a => a.Id == nested.Id).Likes);
            like(nested.Id, false);
            Assert.Empty(filmCritic().Comments.Single().Comments.Single().Comments.Single().Likes);
            // Single() holds because Owner's copy contains only the one comment that Owner liked.
            Assert.Empty(userCritic(data.Owner).Comments.Single().Likes);

            // Takes the removed reply's id first and its parent's id second.
            removeReply(nested.Id, reply.Id);
            Assert.Empty(filmCritic().Comments.Single().Comments.Single().Comments);
            Assert.DoesNotContain(userCritic(data.Commenter).Comments, a => a.Id == nested.Id);

            // Removing the top comment also drops the reply still under it, which empties the
            // review's comments, and deletes the comment's activity record.
            remove(comment.Id);
            Assert.Empty(filmCritic().Comments);
            Assert.DoesNotContain(userCritic(data.Commenter).Comments, a => a.Id == comment.Id);
            Assert.Null(data.Activity(comment.Id));
        }
    }
}
