/*
 * Searches an element's comment tree depth-first, through replies of replies, for the comment with
 * a given Id.
 */
using System;
using Common.SharedObject;

namespace Common.Updaters.Notes
{
    public interface ICommentRecursiveFinder
    {
        LocalComment Find(ElementBase element, Guid commentId);
    }

    /// <summary>
    /// Finds a comment at any depth under the element, or returns null.
    /// </summary>
    public class CommentRecursiveFinder : ICommentRecursiveFinder
    {
        public LocalComment Find(ElementBase element, Guid commentId)
        {
            foreach (var comment in element.Comments)
            {
                // Each comment is tested before its replies, and earlier siblings' subtrees are
                // searched before later siblings, so the first match in that order is returned.
                var found = comment.Id == commentId ? comment : Find(comment, commentId);
                if (found != null)
                {
                    return found;
                }
            }

            // Reached when the element has no comments or no branch holds the Id.
            return null;
        }
    }
}
