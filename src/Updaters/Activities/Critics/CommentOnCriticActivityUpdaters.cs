/*
 * Three contracts that CommentOnCriticActivityUpdater implements at once. Their Add methods order
 * arguments differently: the film one takes the critic Id first, and the season and episode ones
 * take the film Id first. The Remove methods are identical, so one method serves all three.
 */
using System;

namespace Common.Updaters.Activities.Critics
{
    public enum CommentOnCriticFilmType
    {
        Movie,
        Series
    }

    public interface ICommentOnCriticFilmActivityUpdater
    {
        void Add(Guid criticId, string filmId, string ownerCritic, Guid commentId, string commentator, CommentOnCriticFilmType type);

        void Remove(Guid commentId);
    }

    public interface ICommentOnCritricSeasonActivityUpdater
    {
        void Add(string filmId, string ownerCritic, Guid criticId, Guid commentId, string commentator, string seasonId);

        void Remove(Guid commentId);
    }

    public interface ICommentOnCritricEpisodeActivityUpdater
    {
        void Add(string filmId, string ownerCritic, Guid criticId, Guid commentId, string commentator, string seasonId, string episodeId);

        void Remove(Guid commentId);
    }
}
