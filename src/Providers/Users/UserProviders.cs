/*
 * Contracts to read a user's document and, inside it, to find or add a copy of a review under a
 * liked item and a copy of a comment under a review or comment.
 */
using System;
using Common.SharedObject;
using Common.SharedObject.Conversations;

namespace Common.Providers.Users
{
    public interface IUserProvider
    {
        UserConversations GetUserByIdentifier(string id);
    }

    public interface ICriticAdderProvider
    {
        Critic GetCritic(ItemLiked itemLiked, Guid criticId);
    }

    public interface IItemLikedCommentAdderProvider
    {
        LocalComment GetComment(ElementBase element, LocalComment comment);
    }
}
