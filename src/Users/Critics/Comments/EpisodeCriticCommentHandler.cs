/*
 * Keeps comments on critics of series episodes in step across two copies: the comment tree on the
 * critic stored inside the series, and a mirror kept under the commentator's or liker's own user
 * record. That mirror is reached through the user's series, season, episode and critic entries.
 * Every public method first walks series, season, episode and, where needed, critic by id,
 * throwing when a step is missing. It then edits the series copy and saves it through the series
 * updater, and edits the user copy and saves the user. Services are resolved from Container on
 * each call, so they share no state between calls.
 */
namespace Common.Core.Users.Critics.Comments
{
    using System;
    using System.Linq;
    using System.Threading.Tasks;

    using Common.Containers;
    using Common.Factories;
    using Common.Providers._Series;
    using Common.Providers.Users;
    using Common.SharedObject;
    using Common.SharedObject.Conversations;
    using Common.Updaters._Series;
    using Common.Updaters.Activities.Critics;
    using Common.Updaters.Movies;
    using Common.Updaters.Notes;
    using Common.Updaters.Users;

    using Evrifen.Service.Utilities;

    using Exceptions;

    using Unity;

    /// <summary>
    /// Container and GetUserParameter are inherited from CriticCommentHandler;
    /// GetUserParameter(user) is passed when resolving services that act for one particular user.
    /// </summary>
    public class EpisodeCriticCommentHandler : CriticCommentHandler, IEpisodeCriticCommentHandler
    {
        /// <summary>
        /// Adds a top-level comment to critic criticId on the episode and mirrors it under the
        /// commentator's matching critic entry, returning the created comment. ownerCritic is only
        /// validated and then passed to the activity record.
        /// </summary>
        public LocalComment AddComment(string ownerCritic, string filmId, string seasonId, string episodeId, Guid criticId, string commentatorId, string comment)
        {
            // Both user ids must pass Utility.IsObjectId; otherwise a NotSupportedException is
            // thrown whose message is the parameter name.
            if (!Utility.IsObjectId(ownerCritic))
            {
                throw new NotSupportedException("ownerCritic");
            }

            if (!Utility.IsObjectId(commentatorId))
            {
                throw new NotSupportedException("commentatorId");
            }

            var series = this.Container.Resolve<ISeriesProvider>().GetSeriesId(filmId);
            if (series == null)
            {
                throw new Exception(string.Format("series {0} does longer exist", filmId));
            }

            var season = series.Seasons?.FirstOrDefault(a => a.Id == seasonId);
            if (season == null)
            {
                throw new Exception(string.Format("season with {0} for {1} movie's does longer exist", seasonId, filmId));
            }

            var episode = season.Episodes?.FirstOrDefault(a => a.Id == episodeId);
            if (episode == null)
            {
                throw new Exception(string.Format("episode {0} for season {1} for {2} movie's does longer exist", episodeId, seasonId, filmId));
            }

            var commentator = this.Container.Resolve<IUserProvider>().GetUserByIdentifier(commentatorId);
            if (commentator == null)
            {
                throw new Exception(string.Format("user with {0} does longer exist", commentatorId));
            }

            // Each call resolves the commentator's counterpart of the next level: series entry,
            // then season, episode, and finally the critic entry with the same criticId. This
            // chain is resolved before the critic is confirmed to exist on the episode; that check
            // only happens inside the task below.
            var seriesLiked = this.Container.Resolve<ISeriesLikedAdderProvider>(GetUserParameter(commentator)).GetSeries(series);
            var seasonLiked = this.Container.Resolve<ISeasonAdderProvider>().GetSeason(seriesLiked, season);
            var episodeLiked = this.Container.Resolve<IEpisodeAdderProvider>().GetEpisode(seasonLiked, episode);
            var likerCritic = this.Container.Resolve<ICriticAdderProvider>().GetCritic(episodeLiked, criticId);
            var localComment = this.Container.Resolve<ICommentFactory>().CreateComment(commentatorId, comment);

            // The work runs on the thread pool, but GetAwaiter().GetResult() blocks the caller
            // until it finishes. Any exception thrown inside, such as a missing critic, is
            // rethrown to the caller as is rather than wrapped in an AggregateException.
            Task.Run(
                async () =>
                {
                    await Task.Yield();
                    // A missing critic throws here, before either copy is changed or saved.
                    var episodeCritic = episode.Critics?.FirstOrDefault(a => a.Id == criticId);
                    if (episodeCritic == null)
                    {
                        throw new Exception(string.Format("critic {0} for movie {1} does longer exist", criticId, series.Id));
                    }

                    // The same localComment instance goes into both trees, so both copies carry
                    // one id and commentator. The user is saved before the series. If the series
                    // update fails, the user record already holds the comment.
                    this.Container.Resolve<IElementCommentBuilder>().AddComment(likerCritic, localComment);
                    this.Container.Resolve<IUserUpdater>().UpdateUser(commentator);

                    this.Container.Resolve<IElementCommentBuilder>().AddComment(episodeCritic, localComment);
                    this.Container.Resolve<ISeriesUpdater>(EntityUpdaterType.Normal.ToString()).Update(series);
                    // The activity is recorded only after both saves succeed, keyed by the new
                    // comment id, which Remove later uses to delete it.
                    this.Container.Resolve<ICommentOnCritricEpisodeActivityUpdater>(GetUserParameter(commentator)).Add(filmId, ownerCritic, criticId, localComment.Id, localComment.Commentator, seasonId, episodeId);
                }).GetAwaiter().GetResult();

            return localComment;
        }

        /// <summary>
        /// Removes a top-level comment from the episode critic. A missing series, season, episode
        /// or critic throws, but an unknown comment id returns quietly, so removing the same
        /// comment twice does nothing the second time.
        /// </summary>
        public void Remove(Guid id, string filmId, string seasonId, string episodeid, Guid criticId)
        {
            var series = this.Container.Resolve<ISeriesProvider>().GetSeriesId(filmId);

            if (series == null)
            {
                throw new Exception(string.Format("series with {0} dose longer exist", filmId));
            }

            var season = series.Seasons?.FirstOrDefault(a => a.Id == seasonId);
            if (season == null)
            {
                throw new Exception(string.Format("season with {0} for {1} movie's does longer exist", seasonId, filmId));
            }

            var episode = season.Episodes?.FirstOrDefault(a => a.Id == episodeid);
            if (episode == null)
            {
                throw new Exception(string.Format("episode {0} for season {1} for {2} movie's does longer exist", episodeid, seasonId, filmId));
            }

            var episodeCritic = episode.Critics?.FirstOrDefault(a => a.Id == criticId);
            if (episodeCritic == null)
            {
                throw new Exception(string.Format("critic {0} for movie {1} does longer exist", criticId, series.Id));
            }

            // Only the critic's direct Comments are searched, so replies nested under other
            // comments are not found here; RemoveCommentFromComment handles those.
            var comment = episodeCritic.Comments?.FirstOrDefault(a => a.Id == id);
            if (comment == null)
            {
                return;
            }

            this.Container.Resolve<IElementCommentBuilder>().RemoveComment(episodeCritic, id);
            this.Container.Resolve<ISeriesUpdater>(EntityUpdaterType.Normal.ToString()).Update(series);

            // The commentator is taken from the stored comment, not from the caller, so the mirror
            // is removed from the user who wrote it.
            var userCommentator = this.Container.Resolve<IUserProvider>().GetUserByIdentifier(comment.Commentator);

            // The user-side chain is read with null-conditional lookups instead of the adder
            // providers. If the user, series, season, episode or critic entry is absent,
            // episodeLikedCritic ends up null and the user-side removal and save are skipped. The
            // series copy has already been saved by then.
            var seasonLiked = userCommentator?.Series.Elements.FirstOrDefault(a => a.Series.Id == series.Id)?.SeasonLikeds?.FirstOrDefault(a => a.Season?.Id == seasonId);
            var episodeLiked = seasonLiked?.EpisodeLikeds?.FirstOrDefault(a => a.Episode?.Id == episodeid);

            var episodeLikedCritic = episodeLiked?.Critics?.FirstOrDefault(a => a.Id == criticId);
            if (episodeLikedCritic != null)
            {
                this.Container.Resolve<IElementCommentBuilder>().RemoveComment(episodeLikedCritic, id);
                this.Container.Resolve<IUserUpdater>().UpdateUser(userCommentator);
            }

            // The activity is removed whenever the commentator still exists, even if the mirrored
            // comment was not found.
            if (userCommentator == null)
            {
                return;
            }

            // This service comes from UnityContainerCommon.GetContainer() rather than
            // this.Container.
            UnityContainerCommon.GetContainer()
                .Resolve<ICommentOnCritricEpisodeActivityUpdater>(GetUserParameter(userCommentator))
                .Remove(id);
        }

        /// <summary>
        /// Adds a reply beneath an existing comment on the episode critic. ICommentRecursiveFinder
        /// searches the critic's whole comment tree, so the parent may sit at any depth. Missing
        /// entities raise the typed exceptions shown rather than plain Exception.
        /// </summary>
        public LocalComment AddCommentToComment(string filmId, string seasonId, string episodeId, Guid criticId, Guid commentParentId, string commentator, string comment)
        {
            if (!Utility.IsObjectId(commentator))
            {
                throw new NotSupportedException("commentator");
            }

            var series = this.Container.Resolve<ISeriesProvider>().GetSeriesId(filmId);
            if (series == null)
            {
                throw new SeriesNotExistException(filmId);
            }

            var season = series.Seasons?.FirstOrDefault(a => a.Id == seasonId);
            if (season == null)
            {
                throw new SeasonNotExistException(filmId, seasonId);
            }

            var episode = season.Episodes?.FirstOrDefault(a => a.Id == episodeId);
            if (episode == null)
            {
                throw new EpisodeNotExistException(filmId, seasonId, episodeId);
            }

            var episodeCritic = episode.Critics?.FirstOrDefault(a => a.Id == criticId);
            if (episodeCritic == null)
            {
                throw new SeriesCriticNotExistException(criticId.ToString(), filmId);
            }

            var userCommentator = this.Container.Resolve<IUserProvider>().GetUserByIdentifier(commentator);
            if (userCommentator == null)
            {
                throw new UserNotExistException(commentator);
            }

            var localComment = this.Container.Resolve<ICommentFactory>().CreateComment(commentator, comment);

            Task.Run(
                async () =>
                {
                    await Task.Yield();
                    var elementCommentBuilder = this.Container.Resolve<IElementCommentBuilder>();
                    // The parent is looked up inside the task. If it is missing,
                    // CommentSeriesCriticNotExistException is thrown before anything is changed.
                    var commentParent = this.Container.Resolve<ICommentRecursiveFinder>().Find(episodeCritic, commentParentId);
                    if (commentParent == null)
                    {
                        throw new CommentSeriesCriticNotExistException(criticId.ToString(), filmId, commentParentId.ToString());
                    }

                    // In the series copy the reply is nested under its parent. Unlike AddComment,
                    // the series is saved before the user.
                    elementCommentBuilder.AddComment(commentParent, localComment);
                    this.Container.Resolve<ISeriesUpdater>(EntityUpdaterType.Normal.ToString()).Update(series);

                    var seriesLiked = this.Container.Resolve<ISeriesLikedAdderProvider>(GetUserParameter(userCommentator)).GetSeries(series);
                    var seasonLiked = this.Container.Resolve<ISeasonAdderProvider>().GetSeason(seriesLiked, season);
                    var episodeLiked = this.Container.Resolve<IEpisodeAdderProvider>().GetEpisode(seasonLiked, episode);
                    var elementBaseLiked = this.Container.Resolve<ICriticAdderProvider>().GetCritic(episodeLiked, criticId);
                    // In the user copy the reply goes straight onto the user's critic entry, not
                    // under a parent. The mirror therefore holds replies as a flat list, and
                    // RemoveCommentFromComment removes them from that same entry.
                    this.Container.Resolve<IElementCommentBuilder>().AddComment(elementBaseLiked, localComment);

                    this.Container.Resolve<IUserUpdater>().UpdateUser(userCommentator);
                }).GetAwaiter().GetResult();

            return localComment;
        }

        /// <summary>
        /// Removes reply commentId from parent commentParentId. The parent can be nested anywhere
        /// under the critic, but the reply must be a direct child of that parent, or an exception
        /// is thrown.
        /// </summary>
        public void RemoveCommentFromComment(Guid commentId, Guid commentParentId, string entityId, string seasonId, string episodeId, Guid criticId)
        {
            var series = this.Container.Resolve<ISeriesProvider>().GetSeriesId(entityId);
            if (series == null)
            {
                throw new SeriesNotExistException(entityId);
            }

            var season = series.Seasons?.FirstOrDefault(a => a.Id == seasonId);
            if (season == null)
            {
                throw new SeasonNotExistException(entityId, seasonId);
            }

            var episode = season.Episodes?.FirstOrDefault(a => a.Id == episodeId);
            if (episode == null)
            {
                throw new EpisodeNotExistException(entityId, seasonId, episodeId);
            }

            var critic = episode.Critics?.FirstOrDefault(a => a.Id == criticId);
            if (critic == null)
            {
                throw new SeriesCriticNotExistException(criticId.ToString(), entityId);
            }

            var commentFind = this.Container.Resolve<ICommentRecursiveFinder>().Find(critic, commentParentId);
            if (commentFind == null)
            {
                throw new CommentSeriesCriticNotExistException(criticId.ToString(), entityId, commentParentId.ToString());
            }

            var comment = commentFind.Comments.FirstOrDefault(a => a.Id == commentId);
            if (comment == null)
            {
                throw new Exception(string.Format("comment with {0} does longer contain comment with {1}", commentParentId, commentId));
            }

            var elementCommentBuilder = this.Container.Resolve<IElementCommentBuilder>();
            var userProvider = this.Container.Resolve<IUserProvider>();

            // The series copy is changed and saved before the commentator is looked up. If that
            // user no longer exists, the exception below is thrown with the series change already
            // saved.
            elementCommentBuilder.RemoveComment(commentFind, commentId);
            this.Container.Resolve<ISeriesUpdater>(EntityUpdaterType.Normal.ToString()).Update(series);

            var user = userProvider.GetUserByIdentifier(comment.Commentator);
            if (user == null)
            {
                throw new Exception(string.Format("user with {0} does longer exist", comment.Commentator));
            }

            // Unlike Remove, this walks the user-side chain through the adder providers. The reply
            // is then removed from the critic entry itself, matching where AddCommentToComment put
            // it.
            var seriesLiked = this.Container.Resolve<ISeriesLikedAdderProvider>(GetUserParameter(user)).GetSeries(series);
            var seasonLiked = this.Container.Resolve<ISeasonAdderProvider>().GetSeason(seriesLiked, season);
            var episodeLiked = this.Container.Resolve<IEpisodeAdderProvider>().GetEpisode(seasonLiked, episode);
            var elementBaseLiked = this.Container.Resolve<ICriticAdderProvider>().GetCritic(episodeLiked, criticId);
            elementCommentBuilder.RemoveComment(elementBaseLiked, commentId);

            this.Container.Resolve<IUserUpdater>().UpdateUser(user);
        }

        /// <summary>
        /// Applies a like state to a comment at any depth under the episode critic, first in the
        /// series copy and then in the liker's mirror. tolike is passed unchanged to both BuildLike
        /// calls, so the two copies receive the same liker and flag.
        /// </summary>
        public void LikeComment(string liker, string filmId, string seasonId, string episodeId, Guid criticId, Guid commentId, bool tolike)
        {
            if (!Utility.IsObjectId(liker))
            {
                throw new NotSupportedException("liker");
            }

            var series = this.Container.Resolve<ISeriesProvider>().GetSeriesId(filmId);
            if (series == null)
            {
                throw new SeriesNotExistException(filmId);
            }

            var season = series.Seasons?.FirstOrDefault(a => a.Id == seasonId);
            if (season == null)
            {
                throw new SeasonNotExistException(filmId, seasonId);
            }

            var episode = season.Episodes?.FirstOrDefault(a => a.Id == episodeId);
            if (episode == null)
            {
                throw new EpisodeNotExistException(filmId, seasonId, episodeId);
            }

            var critic = episode.Critics?.FirstOrDefault(a => a.Id == criticId);
            if (critic == null)
            {
                throw new SeriesCriticNotExistException(criticId.ToString(), filmId);
            }

            var user = this.Container.Resolve<IUserProvider>().GetUserByIdentifier(liker);
            if (user == null)
            {
                throw new UserNotExistException(liker);
            }

            // The comment is searched recursively; if it is not found,
            // CommentSeriesNotExistException is thrown before any change.
            var commentFind = this.Container.Resolve<ICommentRecursiveFinder>().Find(critic, commentId);
            if (commentFind == null)
            {
                throw new CommentSeriesNotExistException(filmId, commentId.ToString());
            }

            var elementLikeBuilder = this.Container.Resolve<IElementLikeBuilder>();
            elementLikeBuilder.BuildLike(commentFind, liker, tolike);

            // The series is saved before the user-side chain is resolved. A failure while
            // resolving the liker's entries therefore leaves the series copy already updated.
            this.Container.Resolve<ISeriesUpdater>(EntityUpdaterType.Normal.ToString()).Update(series);

            var seriesLiked = this.Container.Resolve<ISeriesLikedAdderProvider>(GetUserParameter(user)).GetSeries(series);
            var seasonLiked = this.Container.Resolve<ISeasonAdderProvider>().GetSeason(seriesLiked, season);
            var episodeLiked = this.Container.Resolve<IEpisodeAdderProvider>().GetEpisode(seasonLiked, episode);
            var elementBaseLiked = this.Container.Resolve<ICriticAdderProvider>().GetCritic(episodeLiked, criticId);

            // Fetches the liker's counterpart of commentFind under the liker's critic entry, so
            // the like is recorded in the liker's own record. That entry need not be a comment the
            // liker wrote.
            var commentLiked = this.Container.Resolve<IItemLikedCommentAdderProvider>().GetComment(elementBaseLiked, commentFind);
            elementLikeBuilder.BuildLike(commentLiked, liker, tolike);
            this.Container.Resolve<IUserUpdater>().UpdateUser(user);
        }
    }
}
