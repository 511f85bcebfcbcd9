using System;
using Common.SharedObject;

namespace Common.Core.Users.Critics.Comments
{
    /// <summary>
    /// Comments, replies and likes on the review of a movie or a series.
    /// </summary>
    public interface IFilmCriticCommentHandler
    {
        LocalComment AddComment(string ownerCritic, string filmId, Guid criticId, string commentatorId, string comment);

        void Remove(Guid id, string filmId, Guid criticId);

        LocalComment AddCommentToComment(string filmId, Guid criticId, Guid commentParentId, string commentator, string comment);

        void RemoveCommentFromComment(Guid commentId, Guid commentParentId, string entityId, Guid criticId);

        void LikeComment(string liker, string filmId, Guid criticId, Guid commentId, bool tolike);
    }
}
