/*
 * An episode's review is found by series, season and episode Id, then by the review's Guid, and
 * replies name their parent comment's Id. The remove methods take the comment ids before that
 * path, the other methods after it.
 */
using System;
using Common.SharedObject;

namespace Common.Core.Users.Critics.Comments
{
    /// <summary>
    /// Comments, replies and likes on the review of an episode.
    /// </summary>
    public interface IEpisodeCriticCommentHandler
    {
        LocalComment AddComment(string ownerCritic, string filmId, string seasonId, string episodeId, Guid criticId, string commentatorId, string comment);

        void Remove(Guid id, string filmId, string seasonId, string episodeid, Guid criticId);

        LocalComment AddCommentToComment(string filmId, string seasonId, string episodeId, Guid criticId, Guid commentParentId, string commentator, string comment);

        /// <summary>
        /// entityId stands where filmId does in the other methods; the example passes the series
        /// Id.
        /// </summary>
        void RemoveCommentFromComment(Guid commentId, Guid commentParentId, string entityId, string seasonId, string episodeId, Guid criticId);

        void LikeComment(string liker, string filmId, string seasonId, string episodeId, Guid criticId, Guid commentId, bool tolike);
    }
}
