/*
 * Handles comments, replies and likes on a movie's critics, keeping two copies in step: the critic
 * inside the movie, saved through the movie updater, and the matching critic inside the acting
 * user's own entry for that movie, saved through the user updater. Each method loads the movie by
 * id and finds the critic by its Guid. It checks the users involved, applies the change with the
 * comment or like builder to the movie side, and then repeats it on the user side. The two add
 * methods run their writes inside Task.Run and block on it with GetAwaiter().GetResult(), so they
 * return only after the writes finish and any exception thrown inside reaches the caller
 * unwrapped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Common.Containers;
using Common.Exceptions;
using Common.Factories;
using Common.Providers.Movies;
using Common.Providers.Users;
using Common.SharedObject;
using Common.SharedObject.Cinemas;
using Common.SharedObject.Conversations;
using Common.Updaters;
using Common.Updaters._Series;
using Common.Updaters.Activities.Critics;
using Common.Updaters.Movies;
using Common.Updaters.Notes;
using Common.Updaters.Users;
using Unity;

namespace Common.Core.Users.Critics.Comments
{
    public class MovieCriticCommentHandler : CriticCommentHandler, IFilmCriticCommentHandler
    {
        /// <summary>
        /// Adds a top-level comment to critic criticId of movie filmId and returns the created
        /// comment. The comment is stored on the movie's critic and on the commentator's copy of
        /// that critic, and a comment-on-critic activity is recorded.
        /// </summary>
        public LocalComment AddComment(string ownerCritic, string filmId, Guid criticId, string commentatorId, string comment)
        {
            // Both user ids must pass IsObjectId, checked before any lookup. A failing id throws
            // NotSupportedException whose message is the parameter name, so a caller can tell
            // which argument was rejected.
            if (!Evrifen.Service.Utilities.Utility.IsObjectId(commentatorId))
            {
                throw new NotSupportedException("commentatorId");
            }

            if (!Evrifen.Service.Utilities.Utility.IsObjectId(ownerCritic))
            {
                throw new NotSupportedException("ownerCritic");
            }


            // filmId is not format-checked. An unknown id only surfaces as a null movie below.
            var movie = Container.Resolve<IMoviesProvider>().GetMovieById(filmId);

            if (movie == null)
            {
                throw new Exception($"movie with {filmId} does longer exist");
            }

            var userOwerCritic = Container.Resolve<IUserProvider>().GetUserByIdentifier(ownerCritic);

            if (userOwerCritic == null)
            {
                throw new Exception($"user with {ownerCritic} does longer exist");
            }

            var commentator = Container.Resolve<IUserProvider>().GetUserByIdentifier(commentatorId);
            if (commentator == null)
            {
                throw new Exception($"user with {commentatorId} does longer exist");
            }

            // The registration is chosen by the commentator-specific name from GetUserParameter,
            // and it yields the commentator's own entry for this movie. That entry's critic
            // receives the second copy of the comment.
            var movieUser = Container.Resolve<IMovieLikedAdderProvider>(CriticCommentHandler.GetUserParameter(commentator)).GetMovie(movie);
            var localCritic = Container.Resolve<ICriticAdderProvider>().GetCritic(movieUser, criticId);
            // The comment is created once, and this one object is passed to both AddComment calls.
            // Its Id is therefore the same on the movie side, on the user side and in the
            // activity, which lets Remove later find all three by that single id.
            var localComment = Container.Resolve<ICommentFactory>().CreateComment(commentatorId, comment);
            //Builds comment and also adds to 
            Task.Run(async () =>
            {
                // await to dont create race condition, hande at: CriticCommentHandler for movieLiked classes
                await Task.Yield();

                // The critic is looked up inside the task. If it is missing, the exception is
                // thrown before any builder call, so no comment is written, and GetResult rethrows
                // it to the caller.
                var critic = movie.Critics?.FirstOrDefault(a => (a.Id == criticId));

                if (critic == null)
                {
                    throw new Exception($"critic {criticId} for movie {movie.Id} does longer exist");
                }

                Container.Resolve<IElementCommentBuilder>().AddComment(localCritic, localComment);
                Container.Resolve<IUserUpdater>().UpdateUser(commentator);


                Container.Resolve<IElementCommentBuilder>().AddComment(critic, localComment);
                Container.Resolve<IMovieUpdater>(EntityUpdaterType.Normal.ToString()).Update(movie);


                // fix for actrivity
                UnityContainerCommon.GetContainer().Resolve<ICommentOnCriticFilmActivityUpdater>(
                        CriticCommentHandler.GetUserParameter(commentator))
                        .Add(
                            criticId: criticId,
                            filmId: filmId,
                            ownerCritic: ownerCritic,
                            commentId: localComment.Id,
                            commentator: localComment.Commentator,
                            type: CommentOnCriticFilmType.Movie);
            }).GetAwaiter().GetResult();

            // This is reached only after the blocking wait above has completed every write.
            return localComment;
        }

        /// <summary>
        /// Removes a top-level comment by id. Only the critic's direct Comments list is searched,
        /// so a nested reply is not found here and belongs to RemoveCommentFromComment.
        /// </summary>
        public void Remove(Guid id, string filmId, Guid criticId)
        {
            var movie = Container.Resolve<IMoviesProvider>().GetMovieById(filmId);

            if (movie == null)
            {
                throw new Exception($"movie with {filmId} dose longer exist");
            }

            var movieCritic = movie.Critics?.FirstOrDefault(a => (a.Id == criticId));

            if (movieCritic == null)
            {
                throw new Exception($"critic {criticId} for movie {movie.Id} does longer exist");
            }


            var commentToRemove = movieCritic.Comments?.FirstOrDefault(a => (a.Id == id));

            // An unknown comment id returns silently. By contrast, a missing movie or critic
            // throws.
            if (commentToRemove == null)
            {
                return;
            }

            Container.Resolve<IElementCommentBuilder>().RemoveComment(movieCritic, id);
            Container.Resolve<IMovieUpdater>(EntityUpdaterType.Normal.ToString()).Update(movie);


            // The commentator is taken from the stored comment rather than from a parameter, so
            // the caller needs only the comment id.
            var commentator = Container.Resolve<IUserProvider>().GetUserByIdentifier(commentToRemove.Commentator);
            // The user's entry is matched by comparing GetLink of each element with the movie's
            // link. Plain lookups are used here instead of the adder providers, and the
            // null-conditionals mean a missing user, entry or critic just skips the user-side
            // removal.
            var movieUser = commentator?.Movies.Elements.FirstOrDefault(a => a.GetLink() == movie.GetLink());
            var userMovieCritic = movieUser?.Critics?.FirstOrDefault(a => (a.Id == criticId));

            if (userMovieCritic != null)
            {
                Container.Resolve<IElementCommentBuilder>().RemoveComment(userMovieCritic, id);
                Container.Resolve<IUserUpdater>().UpdateUser(commentator);
            }


            // The activity is removed whenever the commentator still exists, even when no
            // user-side copy of the critic was found.
            if (commentator != null)
            {
                // fix for actrivity
                UnityContainerCommon.GetContainer().Resolve<ICommentOnCriticFilmActivityUpdater>(
                        CriticCommentHandler.GetUserParameter(commentator))
                        .Remove(id);
            }
        }

        /// <summary>
        /// Adds a reply under comment commentParentId, which may sit at any depth in the critic's
        /// comment tree. Only the commentator id is format-checked, and no activity is recorded for
        /// replies.
        /// </summary>
        public LocalComment AddCommentToComment(string filmId, Guid criticId, Guid commentParentId, string commentator, string comment)
        {
            if (!Evrifen.Service.Utilities.Utility.IsObjectId(commentator))
            {
                throw new NotSupportedException("commentator");
            }

            var movie = Container.Resolve<IMoviesProvider>().GetMovieById(filmId);

            if (movie == null)
            {
                throw new MovieNotExistException(filmId);
            }

            var movieCritic = movie.Critics?.FirstOrDefault(a => (a.Id == criticId));

            if (movieCritic == null)
            {
                throw new MovieCriticNotExistException(criticId.ToString(), filmId);
            }


            var userCommentator = Container.Resolve<IUserProvider>().GetUserByIdentifier(commentator);

            if (userCommentator == null)
            {
                throw new UserNotExistException(commentator);
            }

            var localComment = Container.Resolve<ICommentFactory>().CreateComment(commentator, comment);

            Task.Run(async () =>
            {
                // await to dont create race condition
                await Task.Yield();


                var elementCommentBuilder = Container.Resolve<IElementCommentBuilder>();

                // The recursive finder searches nested comments, which is what allows replies to
                // replies. If it returns null, the exception below leaves the task and reaches the
                // caller before anything is written.
                var commentParent = Container.Resolve<ICommentRecursiveFinder>().Find(movieCritic, commentParentId);

                if (commentParent == null)
                {
                    throw new CommentMovieCriticNotExistException(criticId.ToString(), filmId,
                        commentParentId.ToString());
                }

                // add for movie critic
                elementCommentBuilder.AddComment(commentParent, localComment);
                // The movie side is saved before the user side is touched.
                Container.Resolve<IMovieUpdater>(EntityUpdaterType.Normal.ToString()).Update(movie);


                // got for user

                var userMovie = Container.Resolve<IMovieLikedAdderProvider>(CriticCommentHandler.GetUserParameter(userCommentator)).GetMovie(movie);
                var userMovieCritic = Container.Resolve<ICriticAdderProvider>().GetCritic(userMovie, criticId);

                // On the user side the reply is added directly to the user's critic, not under a
                // parent comment. The user copy therefore holds replies flat, and
                // RemoveCommentFromComment removes them from the critic in the same way.
                Container.Resolve<IElementCommentBuilder>().AddComment(userMovieCritic, localComment);

                Container.Resolve<IUserUpdater>().UpdateUser(userCommentator);
            }).GetAwaiter().GetResult();

            return localComment;
        }

        /// <summary>
        /// Removes reply commentId, which must be a direct child of commentParentId. The parent
        /// itself may be found at any depth.
        /// </summary>
        public void RemoveCommentFromComment(Guid commentId, Guid commentParentId, string entityId, Guid criticId)
        {
            var movie = Container.Resolve<IMoviesProvider>().GetMovieById(entityId);

            if (movie == null)
            {
                throw new MovieNotExistException(entityId);
            }

            var movieCritic = movie.Critics?.FirstOrDefault(a => (a.Id == criticId));

            if (movieCritic == null)
            {
                throw new MovieCriticNotExistException(criticId.ToString(), entityId);
            }

            var commentParent = Container.Resolve<ICommentRecursiveFinder>().Find(movieCritic, commentParentId);

            if (commentParent == null)
            {
                throw new CommentMovieCriticNotExistException(criticId.ToString(), entityId, commentParentId.ToString());
            }


            var commentFound = commentParent.Comments?.FirstOrDefault(a => (a.Id == commentId));

            // Unlike Remove, a missing child comment throws instead of returning.
            if (commentFound == null)
            {
                throw new Exception($"comment with {commentParentId} does longer contain comment with {commentId}");
            }

            var elementCommentBuilder = Container.Resolve<IElementCommentBuilder>();
            var userProvider = Container.Resolve<IUserProvider>();
            // The movie copy is removed and saved before the commentator is looked up. If the user
            // lookup then throws, the movie change is already stored.
            elementCommentBuilder.RemoveComment(commentParent, commentId);
            Container.Resolve<IMovieUpdater>(EntityUpdaterType.Normal.ToString()).Update(movie);

            // go for user stuff
            var commentator = userProvider.GetUserByIdentifier(commentFound.Commentator);
            if (commentator == null)
            {
                throw new Exception($"user with {commentFound.Commentator} does longer exist");
            }

            var userMovie = Container.Resolve<IMovieLikedAdderProvider>(CriticCommentHandler.GetUserParameter(commentator)).GetMovie(movie);
            var userCritic = Container.Resolve<ICriticAdderProvider>().GetCritic(userMovie, criticId);

            // The reply is removed from the user's critic itself, matching where
            // AddCommentToComment placed it.
            elementCommentBuilder.RemoveComment(userCritic, commentId);
            Container.Resolve<IUserUpdater>().UpdateUser(commentator);
        }


        /// <summary>
        /// Applies a like to a comment at any depth, for both the movie's critic and the liker's
        /// copy of it. The tolike value is passed unchanged to both BuildLike calls, so one call
        /// covers both liking and unliking.
        /// </summary>
        public void LikeComment(string liker, string filmId, Guid criticId, Guid commentId, bool tolike)
        {
            if (!Evrifen.Service.Utilities.Utility.IsObjectId(liker))
            {
                throw new NotSupportedException("liker");
            }

            var movie = Container.Resolve<IMoviesProvider>().GetMovieById(filmId);

            if (movie == null)
            {
                throw new MovieNotExistException(filmId);
            }

            var cinemaCommentCritic = movie.Critics?.FirstOrDefault(a => (a.Id == criticId));

            if (cinemaCommentCritic == null)
            {
                throw new MovieCriticNotExistException(criticId.ToString(), filmId);
            }


            var userLiker = Container.Resolve<IUserProvider>().GetUserByIdentifier(liker);
            if (userLiker == null)
            {
                throw new UserNotExistException(liker);
            }


            var commentFound = Container.Resolve<ICommentRecursiveFinder>().Find(cinemaCommentCritic, commentId);

            if (commentFound == null)
            {
                // If the comment is not found anywhere in the critic's tree, this exception is
                // thrown before any like is written.
                throw new CommentSeriesNotExistException(filmId, commentId.ToString());
            }

            // This one builder instance is used for both the movie-side and the user-side like.
            var elementLikeBuilder = Container.Resolve<IElementLikeBuilder>();

            elementLikeBuilder.BuildLike(commentFound, liker, tolike);
            Container.Resolve<IMovieUpdater>(EntityUpdaterType.Normal.ToString()).Update(movie);


            // go to user
            var userCinemaLiked = Container.Resolve<IMovieLikedAdderProvider>(CriticCommentHandler.GetUserParameter(userLiker)).GetMovie(movie);
            var userCritic = Container.Resolve<ICriticAdderProvider>().GetCritic(userCinemaLiked, criticId);

            // This obtains the liker's counterpart of the found comment under the liker's critic,
            // so the like is recorded against the liker's copy rather than the movie's comment
            // object.
            var likeAbleComment = Container.Resolve<IItemLikedCommentAdderProvider>().GetComment(userCritic, commentFound);
            elementLikeBuilder.BuildLike(likeAbleComment, liker, tolike);
            Container.Resolve<IUserUpdater>().UpdateUser(userLiker);
        }
    }
}
