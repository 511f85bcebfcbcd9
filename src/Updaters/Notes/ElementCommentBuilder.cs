using System;
using Common.SharedObject;

namespace Common.Updaters.Notes
{
    public interface IElementCommentBuilder
    {
        void AddComment(ElementBase element, LocalComment comment);

        void RemoveComment(ElementBase element, Guid commentId);
    }

    /// <summary>
    /// Adds and removes the element's own comments, not those of its replies.
    /// </summary>
    public class ElementCommentBuilder : IElementCommentBuilder
    {
        public void AddComment(ElementBase element, LocalComment comment)
        {
            element.Comments.Add(comment);
        }

        public void RemoveComment(ElementBase element, Guid commentId)
        {
            element.Comments.RemoveAll(a => a.Id == commentId);
        }
    }
}
