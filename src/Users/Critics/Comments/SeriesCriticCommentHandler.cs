/*
 * Adds, removes and likes comments on the critics of a series, keeping two copies in step: the
 * comment tree on the series critic and the matching critic entry in the acting user's profile.
 * Each method loads the series by filmId and the user through container-resolved providers, and
 * checks what it needs up front. It then changes the series and saves it with the normal series
 * updater, mirrors the change in the user's liked-series critic entry, and saves the user.
 * Top-level comments also add or remove an entry through the critic-film activity updater; replies
 * and likes do not.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Common.Containers;
using Common.Exceptions;
using Common.Factories;
using Common.Providers._Series;
using Common.Providers.Users;
using Common.SharedObject;
using Common.SharedObject.Conversations;
using Common.SharedObject.ESeries;
using Common.Updaters;
using Common.Updaters._Series;
using Common.Updaters.Activities.Critics;
using Common.Updaters.Movies;
using Common.Updaters.Notes;
using Common.Updaters.Users;
using Evrifen.Service.Utilities;
using MongoDB.Driver;
using NLog;
using Unity;

namespace Common.Core.Users.Critics.Comments
{
    public class SeriesCriticCommentHandler : CriticCommentHandler,IFilmCriticCommentHandler
    {
        /// <summary>
        /// Validates both user ids, loads the series and the commentator, and resolves the
        /// commentator's liked-series and critic entries before building the comment. The comment
        /// is then added to the profile critic and to the series critic, both documents are saved,
        /// and an activity is recorded. The same LocalComment object is passed to both builders,
        /// and its Id is what the activity entry refers to.
        /// </summary>
        public LocalComment AddComment(string ownerCritic, string filmId,Guid criticId , string commentatorId, string comment)
        {
            // Both ids must look like object ids, and nothing is loaded before these checks pass;
            // the exception message is only the parameter name.
            if (!Utility.IsObjectId(commentatorId))
            {
                throw new NotSupportedException("commentatorId");
            }
            
            if (!Utility.IsObjectId(ownerCritic))
            {
                throw new NotSupportedException("ownerCritic");
            }
            
            // GetSeriesId returns the series document itself; null means no series matches filmId.
            var series = Container.Resolve<ISeriesProvider>().GetSeriesId(filmId);
            if (series == null)
            {
                throw new Exception($"series {filmId} does longer exist");
            }

            var commentator = Container.Resolve<IUserProvider>().GetUserByIdentifier(commentatorId);
            
            if (commentator == null)
            {
                throw new Exception($"user with {commentatorId} does longer exist");
            }
            
            // Resolved from the commentator's profile with a user-specific parameter; this runs
            // outside the task, ahead of the series-critic check.
            var seriesLiked = Container.Resolve<ISeriesLikedAdderProvider>(GetUserParameter(commentator)).GetSeries(series);
            var localCritic = Container.Resolve<ICriticAdderProvider>().GetCritic(seriesLiked, criticId);
            
            // The comment is built from the commentator id and the text only; nothing here checks
            // the text.
            var localComment = Container.Resolve<ICommentFactory>().CreateComment(commentatorId, comment);
            // Everything after here runs on a pool thread and is waited for, so the new comment is
            // returned once it is saved, and an exception thrown inside, such as a missing critic,
            // reaches the caller.
            Task.Run(async () =>
            {
                // Yield makes the rest run as a continuation. Because the caller blocks with
                // GetAwaiter().GetResult(), any exception below is rethrown as itself rather than
                // wrapped in an AggregateException.
                await Task.Yield();
                
                // The critic is looked up on the series before the profile is saved, so a missing
                // critic leaves both unchanged.
                var seriesCritic = series.Critics?.FirstOrDefault(a => a.Id == criticId);
                if (seriesCritic == null)
                {
                    throw new Exception($"critic {criticId} for series {series.Id} does longer exist");
                }

                // The profile copy is saved before the series is touched, so if the series update
                // fails, the profile still holds the comment.
                Container.Resolve<IElementCommentBuilder>().AddComment(localCritic, localComment);
                Container.Resolve<IUserUpdater>().UpdateUser(commentator);

                Container.Resolve<IElementCommentBuilder>().AddComment(seriesCritic, localComment);
                Container.Resolve<ISeriesUpdater>(EntityUpdaterType.Normal.ToString()).Update(series);
                
                // Resolved from the shared static container rather than Container, keyed by the
                // commentator. It records the critic, series, ownerCritic, comment id and
                // commentator, tagged as Series.
                UnityContainerCommon.GetContainer()
                                    .Resolve<ICommentOnCriticFilmActivityUpdater>(GetUserParameter(commentator))
                                    .Add(criticId, filmId, ownerCritic, localComment.Id, localComment.Commentator,CommentOnCriticFilmType.Series);
            }).GetAwaiter().GetResult();

            // Reached only after both saves and the activity entry have completed.
            return localComment;
        }

        /// <summary>
        /// Removes a top-level comment from the series critic, then from the commentator's profile
        /// copy if present, then its activity entry. An unknown comment id returns silently, while
        /// a missing series or critic throws.
        /// </summary>
        public void Remove(Guid id, string filmId, Guid criticId)
        {
            var series = Container.Resolve<ISeriesProvider>().GetSeriesId(filmId);
            if (series == null)
            {
                throw new Exception($"series with {filmId} dose longer exist");
            }

            var seriesCritic = series.Critics?.FirstOrDefault(a => a.Id == criticId);
            if (seriesCritic == null)
            {
                throw new Exception($"critic {criticId} for series {series.Id} does longer exist");
            }

            // Only the critic's direct comments are searched, so a reply id takes the early
            // return.
            var localComment = seriesCritic.Comments?.FirstOrDefault(a => a.Id == id);
            if (localComment == null)
            {
                return;
            }
            
            // The series side is removed and saved first. The commentator comes from the stored
            // comment's Commentator field, not from an argument.
            Container.Resolve<IElementCommentBuilder>().RemoveComment(seriesCritic, id);
            Container.Resolve<ISeriesUpdater>(EntityUpdaterType.Normal.ToString()).Update(series);
            
            var commentator = Container.Resolve<IUserProvider>().GetUserByIdentifier(localComment.Commentator);
            // A deleted user, a series absent from their list, or a missing critic entry each make
            // this chain yield null, which skips the profile update.
            var seriesLiked = commentator?.Series.Elements.FirstOrDefault(a => a.Series.Id == series.Id);

            var critic = seriesLiked?.Critics?.FirstOrDefault(a => a.Id == criticId);
            if (critic != null)
            {
                Container.Resolve<IElementCommentBuilder>().RemoveComment(critic, id);
                Container.Resolve<IUserUpdater>().UpdateUser(commentator);
            }

            // A deleted commentator leaves the activity entry in place, because the activity
            // updater is resolved per user.
            if (commentator == null)
            {
                return;
            }
            
            // The activity entry is removed by comment id alone.
            UnityContainerCommon.GetContainer()
                                .Resolve<ICommentOnCriticFilmActivityUpdater>(GetUserParameter(commentator))
                                .Remove(id);

        }

        /// <summary>
        /// Adds a reply under any comment in the critic's tree. Unlike AddComment, it checks the
        /// series critic before creating the reply, throws typed not-exist exceptions, and records
        /// no activity.
        /// </summary>
        public LocalComment AddCommentToComment(string filmId, Guid criticId, Guid commentParentId, string commentator,
                                                 string comment)
        {
            if (!Utility.IsObjectId(commentator))
            {
                throw new NotSupportedException("commentator");
            }

            var series = Container.Resolve<ISeriesProvider>().GetSeriesId(filmId);
            if (series == null)
            {
                throw new SeriesNotExistException(filmId);
            }

            var seriesCritic = series.Critics?.FirstOrDefault(a => a.Id == criticId);
            if (seriesCritic == null)
            {
                throw new SeriesCriticNotExistException(criticId.ToString(),filmId);
            }

            var userCommentator = Container.Resolve<IUserProvider>().GetUserByIdentifier(commentator);
            if (userCommentator == null)
            {
                throw new UserNotExistException(commentator);
            }
            
            LocalComment localComment = Container.Resolve<ICommentFactory>().CreateComment(commentator, comment);
            // Runs on a pool thread and is waited for, so a parent comment that has vanished throws
            // to the caller.
            Task.Run(async () =>
            {
                await Task.Yield();
                
                IElementCommentBuilder commentBuilder = Container.Resolve<IElementCommentBuilder>();
                // The parent is searched recursively under the series critic, so replies to
                // replies are allowed. This lookup runs inside the task, after the reply object
                // already exists.
                var localCommentParent = Container.Resolve<ICommentRecursiveFinder>().Find(seriesCritic,commentParentId);
                if (localCommentParent == null)
                {
                    throw new CommentSeriesCriticNotExistException(criticId.ToString(),filmId,commentParentId.ToString());
                }

                // The series is saved before the commentator's profile is touched.
                commentBuilder.AddComment(localCommentParent,localComment);
                Container.Resolve<ISeriesUpdater>(EntityUpdaterType.Normal.ToString()).Update(series);
                
                var seriesLiked = Container.Resolve<ISeriesLikedAdderProvider>(GetUserParameter(userCommentator))
                                           .GetSeries(series);
                var seriesCriticLiked = Container.Resolve<ICriticAdderProvider>()
                                                 .GetCritic(seriesLiked, criticId);
                
                // In the profile the reply is added straight onto the critic entry, not under a
                // parent, so it sits at the critic's top level there.
                Container.Resolve<IElementCommentBuilder>().AddComment(seriesCriticLiked, localComment);
                Container.Resolve<IUserUpdater>().UpdateUser(userCommentator);
            }).GetAwaiter().GetResult();
            
            return localComment;
        }

        /// <summary>
        /// Removes a reply from its parent in the series tree and from the commentator's profile
        /// critic entry; entityId is the series id. Every series-side lookup throws when its target
        /// is missing, including a parent that no longer holds commentId.
        /// </summary>
        public void RemoveCommentFromComment(Guid commentId, Guid commentParentId, string entityId, Guid criticId)
        {
            var serie = Container.Resolve<ISeriesProvider>().GetSeriesId(entityId);
            if (serie  == null)
            {
                throw new SeriesNotExistException(entityId);
            }

            var critic = serie.Critics?.FirstOrDefault(a =>a.Id == criticId);
            if (critic == null)
            {
                throw new SeriesCriticNotExistException(criticId.ToString(),entityId);
            }

            var localCommentParent = Container.Resolve<ICommentRecursiveFinder>().Find(critic,commentParentId);
            if (localCommentParent  == null)
            {
                throw new CommentSeriesCriticNotExistException(criticId.ToString(),entityId,commentParentId.ToString());
            }
            // Only the parent's direct children are checked for commentId.
            var comment = localCommentParent.Comments.FirstOrDefault(a => a.Id == commentId);
            if (comment == null)
            {
                throw new Exception($"comment with {commentParentId} does longer contain comment with {commentId}");
            }
            
            IElementCommentBuilder                 commentBuilder = Container.Resolve<IElementCommentBuilder>();
            IUserProvider userProvider    = Container.Resolve<IUserProvider>();
            
            // The series is updated and saved before the commentator is loaded, so a deleted
            // commentator throws after the reply is already gone from the series.
            commentBuilder.RemoveComment(localCommentParent, commentId);
            Container.Resolve<ISeriesUpdater>(EntityUpdaterType.Normal.ToString()).Update(serie);
            
            UserConversations commentatorUser             = userProvider.GetUserByIdentifier(comment.Commentator);
            if (commentatorUser == null)
            {
                throw new Exception($"user with {comment.Commentator} does longer exist");
            }
            
            // The same providers used by AddCommentToComment fetch these entries, so RemoveComment
            // targets the critic entry that the reply was written to.
            var                         commentatorSeries = Container.Resolve<ISeriesLikedAdderProvider>(GetUserParameter(commentatorUser)).GetSeries(serie);
            var                         commentatorCritic = Container.Resolve<ICriticAdderProvider>().GetCritic(commentatorSeries,criticId);

            commentBuilder.RemoveComment(commentatorCritic, commentId);
            Container.Resolve<IUserUpdater>().UpdateUser(commentatorUser);
        }

        /// <summary>
        /// Sets or clears liker's like on a comment anywhere in the critic's tree, depending on
        /// tolike, first on the series and then on the liker's profile copy. No activity is
        /// recorded.
        /// </summary>
        public void LikeComment(string liker, string filmId, Guid criticId, Guid commentId,bool tolike)
        {
            if (!Utility.IsObjectId(liker))
            {
                throw new NotSupportedException("liker");
            }
            
            var serie = Container.Resolve<ISeriesProvider>().GetSeriesId(filmId);
            if (serie == null)
            {
                throw new SeriesNotExistException(filmId);
            }

            var critic = serie.Critics?.FirstOrDefault(a => a.Id == criticId);
            if (critic == null)
            {
                throw new SeriesCriticNotExistException(criticId.ToString(),filmId);
            }
            IUserProvider userProvider = Container.Resolve<IUserProvider>();

            var likeCommentator = userProvider.GetUserByIdentifier(liker);
            if (likeCommentator == null)
            {
                throw new UserNotExistException(liker);
            }

            // Searched recursively, so replies can be liked too. A missing comment throws
            // CommentSeriesNotExistException with the series and comment ids.
            var localComment = Container.Resolve<ICommentRecursiveFinder>().Find(critic, commentId);
            if (localComment == null)
            {
                throw new CommentSeriesNotExistException(filmId,commentId.ToString());
            }

            IElementLikeBuilder  commentLikeBuilder = Container.Resolve<IElementLikeBuilder>();
            
            // The same builder and tolike flag are applied to both copies, so each receives the
            // same like change.
            commentLikeBuilder.BuildLike(localComment, liker,tolike);
            Container.Resolve<ISeriesUpdater>(EntityUpdaterType.Normal.ToString()).Update(serie);
            
            var serieCommentatorLiked    = Container.Resolve<ISeriesLikedAdderProvider>(GetUserParameter(likeCommentator)).GetSeries(serie);
            var criticLiked         = Container.Resolve<ICriticAdderProvider>().GetCritic(serieCommentatorLiked, criticId);
            // The liker's profile entry for this comment is obtained from their critic entry by
            // the series comment, so a like on someone else's comment is mirrored into the liker's
            // own profile.
            var localCommentLiked   = Container.Resolve<IItemLikedCommentAdderProvider>().GetComment(criticLiked, localComment);

            commentLikeBuilder.BuildLike(localCommentLiked, liker, tolike);
            Container.Resolve<IUserUpdater>().UpdateUser(likeCommentator);
        }
    }
}
