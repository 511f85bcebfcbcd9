/*
 * Makes a new comment with a random Guid Id and the given author and text; its replies and likes
 * start as empty lists.
 */
using System;
using Common.SharedObject;

namespace Common.Factories
{
    public interface ICommentFactory
    {
        LocalComment CreateComment(string commentator, string text);
    }

    public class CommentFactory : ICommentFactory
    {
        public LocalComment CreateComment(string commentator, string text)
        {
            return new LocalComment { Id = Guid.NewGuid(), Commentator = commentator, Text = text };
        }
    }
}
