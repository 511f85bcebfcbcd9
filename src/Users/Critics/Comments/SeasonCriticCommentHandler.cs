/*
 * Adds, removes and likes comments on a critic's review of a season of a series, keeping two
 * copies of each change: one inside the series document and one in the acting user's own record
 * for that series, season and critic. Each operation finds the series, season and critic through
 * providers resolved from Container and throws when one is missing. It then changes the tree with
 * IElementCommentBuilder or IElementLikeBuilder and saves it with ISeriesUpdater. The user's side
 * is reached through ISeriesLikedAdderProvider, ISeasonAdderProvider and ICriticAdderProvider in
 * that order, each taking the previous result, and is saved with IUserUpdater.
 */
#region using

using System;
using System.Linq;
using System.Threading.Tasks;
using Common.Containers;
using Common.Core.Providers.Creators;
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
using Unity;

#endregion

namespace Common.Core.Users.Critics.Comments
{
	/// <summary>
	/// Container and GetUserParameter come from CriticCommentHandler; GetUserParameter turns a user
	/// into the resolution argument for the providers and activity updaters that act on that user's
	/// data.
	/// </summary>
	public class SeasonCriticCommentHandler : CriticCommentHandler, ISeasonCriticCommentHandler
	{
		/// <summary>
		/// The commentator's copy is changed and saved before the series copy, so if the series
		/// update fails the comment stays saved on the user only.
		/// </summary>
		public LocalComment AddComment(string ownerCritic, string filmId, string seasonId, Guid criticId, string commentatorId, string comment)
		{
			// ownerCritic is only checked for format here; its single use is in the activity
			// record.
			if (!ownerCritic.IsObjectId()) throw new NotSupportedException(nameof(ownerCritic));
			if (!commentatorId.IsObjectId()) throw new NotSupportedException(nameof(commentatorId));
			var series = Container.Resolve<ISeriesProvider>().GetSeriesId(filmId);
			if (series == null) throw new Exception($"series {filmId} does longer exist");
			var season = series.Seasons?.FirstOrDefault(a => a.Id == seasonId);
			if (season == null) throw new Exception($"season with {seasonId} for {filmId} movie's does longer exist");
			var commentator = Container.Resolve<IUserProvider>().GetUserByIdentifier(commentatorId);
			if (commentator == null) throw new Exception($"user with {commentatorId} does longer exist");
			// The commentator's series, season and critic entries are fetched before the task and
			// before the critic check inside it, so these provider calls run even when the critic
			// turns out to be missing.
			var likerSeries = Container.Resolve<ISeriesLikedAdderProvider>(GetUserParameter(commentator)).GetSeries(series);
			var likerSeason = Container.Resolve<ISeasonAdderProvider>().GetSeason(likerSeries, season);
			var likerCritic = Container.Resolve<ICriticAdderProvider>().GetCritic(likerSeason, criticId);
			// A single comment object is created and added to both copies, so they share one id,
			// which is the id Remove later matches in the series, the user record and the
			// activity.
			var localComment = Container.Resolve<ICommentFactory>().CreateComment(commentatorId, comment);
			// The work runs on a pool thread and is waited for, so the caller gets the comment once
			// it is saved, and an exception thrown inside, including the missing-critic check,
			// reaches the caller.
			Task.Run(async () =>
			{
				await Task.Yield();
				// The critic is looked up before the commentator's copy is written, so a missing
				// critic leaves both copies unsaved.
				var seasonCritic = season.Critics?.FirstOrDefault(a => a.Id == criticId);
				if (seasonCritic == null) throw new Exception($"critic {criticId} for movie {series.Id} does longer exist");
				Container.Resolve<IElementCommentBuilder>().AddComment(likerCritic, localComment);
				Container.Resolve<IUserUpdater>().UpdateUser(commentator);
				Container.Resolve<IElementCommentBuilder>().AddComment(seasonCritic, localComment);
				Container.Resolve<ISeriesUpdater>(EntityUpdaterType.Normal.ToString()).Update(series);
				// The activity is stored under the comment id, which lets Remove delete it with
				// that id alone.
				Container.Resolve<ICommentOnCritricSeasonActivityUpdater>(GetUserParameter(commentator)).Add(filmId, ownerCritic, criticId, localComment.Id, localComment.Commentator, seasonId);
			}).GetAwaiter().GetResult();
			return localComment;
		}

		/// <summary>
		/// Removing a top-level comment that is already gone returns quietly, so a repeated call
		/// with the same id does nothing, while a missing series, season or critic still throws.
		/// </summary>
		public void Remove(Guid id, string filmId, string seasonId, Guid criticId)
		{
			var series = Container.Resolve<ISeriesProvider>().GetSeriesId(filmId);
			if (series == null) throw new Exception($"series with {filmId} dose longer exist");
			var season = series.Seasons?.FirstOrDefault(a => a.Id == seasonId);
			if (season == null) throw new Exception($"season with {seasonId} for {filmId} movie's does longer exist");
			var critic = season.Critics?.FirstOrDefault(a => a.Id == criticId);
			if (critic == null) throw new Exception($"critic {criticId} for movie {series.Id} does longer exist");
			var comment = critic.Comments?.FirstOrDefault(a => a.Id == id);
			if (comment == null) return;
			Container.Resolve<IElementCommentBuilder>().RemoveComment(critic, id);
			Container.Resolve<ISeriesUpdater>(EntityUpdaterType.Normal.ToString()).Update(series);
			// The commentator's copy is found by reading the user's data directly rather than
			// through the adder providers, so nothing is fetched or added for a user who has no
			// matching series, season or critic entry.
			var userCommentator = Container.Resolve<IUserProvider>().GetUserByIdentifier(comment.Commentator);
			var likeSeason = userCommentator?.Series.Elements.FirstOrDefault(a => a.Series.Id == series.Id)?.SeasonLikeds?.FirstOrDefault(a => a.Season?.Id == seasonId);
			var likerCritic = likeSeason?.Critics?.FirstOrDefault(a => a.Id == criticId);
			if (likerCritic != null)
			{
				Container.Resolve<IElementCommentBuilder>().RemoveComment(likerCritic, id);
				Container.Resolve<IUserUpdater>().UpdateUser(userCommentator);
			}
			// The activity is removed whenever the user still exists, even if no critic copy was
			// found to remove.
			if (userCommentator == null) return;
			UnityContainerCommon.GetContainer().Resolve<ICommentOnCritricSeasonActivityUpdater>(GetUserParameter(userCommentator)).Remove(id);
		}

		/// <summary>
		/// Unlike AddComment, every existence check except the parent lookup runs before the task
		/// and throws typed exceptions, and the series is saved before the user.
		/// </summary>
		public LocalComment AddCommentToComment(string filmId, string seasonId, Guid criticId, Guid commentParentId, string commentator, string comment)
		{
			if (!commentator.IsObjectId()) throw new NotSupportedException(nameof(commentator));
			var series = Container.Resolve<ISeriesProvider>().GetSeriesId(filmId);
			if (series == null) throw new SeriesNotExistException(filmId);
			var season = series.Seasons?.FirstOrDefault(a => a.Id == seasonId);
			if (season == null) throw new SeasonNotExistException(filmId, seasonId);
			var seasonCritic = season.Critics?.FirstOrDefault(a => a.Id == criticId);
			if (seasonCritic == null) throw new SeriesCriticNotExistException(criticId.ToString(), filmId);
			var userCommentator = Container.Resolve<IUserProvider>().GetUserByIdentifier(commentator);
			if (userCommentator == null) throw new UserNotExistException(commentator);
			var localComment = Container.Resolve<ICommentFactory>().CreateComment(commentator, comment);
			Task.Run(async () =>
			{
				await Task.Yield();
				var creator = Container.Resolve<IElementCommentBuilder>();
				// The parent is searched for beneath the season critic by the recursive finder, so
				// a reply can target a comment below the top level.
				var commentCritic = Container.Resolve<ICommentRecursiveFinder>().Find(seasonCritic, commentParentId);
				// Thrown inside the task, this reaches the caller through GetResult, and nothing
				// has been saved yet at this point.
				if (commentCritic == null) throw new CommentSeriesCriticNotExistException(criticId.ToString(), filmId, commentParentId.ToString());
				creator.AddComment(commentCritic, localComment);
				Container.Resolve<ISeriesUpdater>(EntityUpdaterType.Normal.ToString()).Update(series);
				var commentatorSeries = Container.Resolve<ISeriesLikedAdderProvider>(GetUserParameter(userCommentator)).GetSeries(series);
				var commentatorSeason = Container.Resolve<ISeasonAdderProvider>().GetSeason(commentatorSeries, season);
				var commentatorItem = Container.Resolve<ICriticAdderProvider>().GetCritic(commentatorSeason, criticId);
				// In the commentator's record the reply is added straight to the critic entry, not
				// under a copy of its parent.
				Container.Resolve<IElementCommentBuilder>().AddComment(commentatorItem, localComment);
				Container.Resolve<IUserUpdater>().UpdateUser(userCommentator);
			}).GetAwaiter().GetResult();
			return localComment;
		}

		/// <summary>
		/// The series copy is removed and saved before the commentator is looked up, so a missing
		/// commentator throws after the series change is already saved.
		/// </summary>
		public void RemoveCommentFromComment(Guid commentId, Guid commentParentId, string entityId, string seasonId, Guid criticId)
		{
			var series = Container.Resolve<ISeriesProvider>().GetSeriesId(entityId);
			if (series == null) throw new SeriesNotExistException(entityId);
			var season = series.Seasons?.FirstOrDefault(a => a.Id == seasonId);
			if (season == null) throw new SeasonNotExistException(entityId, seasonId);
			var seasonCritic = season.Critics?.FirstOrDefault(a => a.Id == criticId);
			if (seasonCritic == null) throw new SeriesCriticNotExistException(criticId.ToString(), entityId);
			var comment = Container.Resolve<ICommentRecursiveFinder>().Find(seasonCritic, commentParentId);
			if (comment == null) throw new CommentSeriesCriticNotExistException(criticId.ToString(), entityId, commentParentId.ToString());
			// Only the parent's direct replies are searched, so commentId has to be an immediate
			// child of commentParentId.
			var removeComment = comment.Comments.FirstOrDefault(a => a.Id == commentId);
			if (removeComment == null) throw new Exception($"comment with {commentParentId} does longer contain comment with {commentId}");
			var noteBuilder = Container.Resolve<IElementCommentBuilder>();
			var userProvider = Container.Resolve<IUserProvider>();
			noteBuilder.RemoveComment(comment, commentId);
			Container.Resolve<ISeriesUpdater>(EntityUpdaterType.Normal.ToString()).Update(series);
			var userCommentator = userProvider.GetUserByIdentifier(removeComment.Commentator);
			if (userCommentator == null) throw new Exception($"user with {removeComment.Commentator} does longer exist");
			// Here, unlike Remove, the commentator's entries are fetched through the adder
			// providers before the comment is removed from the critic entry.
			var commentatorSeries = Container.Resolve<ISeriesLikedAdderProvider>(GetUserParameter(userCommentator)).GetSeries(series);
			var commentatorSeason = Container.Resolve<ISeasonAdderProvider>().GetSeason(commentatorSeries, season);
			var commentatorItem = Container.Resolve<ICriticAdderProvider>().GetCritic(commentatorSeason, criticId);
			noteBuilder.RemoveComment(commentatorItem, commentId);
			Container.Resolve<IUserUpdater>().UpdateUser(userCommentator);
		}
		/// <summary>
		/// tolike is passed unchanged to both BuildLike calls, so a single flag both sets and
		/// clears the like on the series comment and on the liker's copy.
		/// </summary>
		public void LikeComment(string liker, string filmId, string seasonId, Guid criticId, Guid commentId, bool tolike)
		{
			if (!liker.IsObjectId()) throw new NotSupportedException(nameof(liker));
			var series = Container.Resolve<ISeriesProvider>().GetSeriesId(filmId);
			if (series == null) throw new SeriesNotExistException(filmId);
			var season = series.Seasons?.FirstOrDefault(a => a.Id == seasonId);
			if (season == null) throw new SeasonNotExistException(filmId, seasonId);
			var seasonCritic = season.Critics?.FirstOrDefault(a => a.Id == criticId);
			if (seasonCritic == null) throw new SeriesCriticNotExistException(criticId.ToString(), filmId);
			var userLiker = Container.Resolve<IUserProvider>().GetUserByIdentifier(liker);
			if (userLiker == null) throw new UserNotExistException(liker);
			// commentId is searched for recursively, so top-level comments and nested replies can
			// both be liked.
			var commentSeason = Container.Resolve<ICommentRecursiveFinder>().Find(seasonCritic, commentId);
			if (commentSeason == null) throw new CommentSeriesNotExistException(filmId, commentId.ToString());
			var noteLikerBuilder = Container.Resolve<IElementLikeBuilder>();
			noteLikerBuilder.BuildLike(commentSeason, liker, tolike);
			Container.Resolve<ISeriesUpdater>(EntityUpdaterType.Normal.ToString()).Update(series);
			var likerSeries = Container.Resolve<ISeriesLikedAdderProvider>(GetUserParameter(userLiker)).GetSeries(series);
			var likerSeason = Container.Resolve<ISeasonAdderProvider>().GetSeason(likerSeries, season);
			var likerSeasonCritic = Container.Resolve<ICriticAdderProvider>().GetCritic(likerSeason, criticId);
			// The liker's record holds its own entry for the comment, fetched under the liker's
			// critic entry and built from the series comment, and the like is recorded on that
			// entry as well.
			var commentLikerSeason = Container.Resolve<IItemLikedCommentAdderProvider>().GetComment(likerSeasonCritic, commentSeason);
			noteLikerBuilder.BuildLike(commentLikerSeason, liker, tolike);
			// Everything here runs on the calling thread; failures reach the caller, though the series
			// is already saved when the user update runs.
			Container.Resolve<IUserUpdater>().UpdateUser(userLiker);
		}
	}
}
