using Common.SharedObject;

namespace Common.Updaters.Notes
{
    public interface IElementLikeBuilder
    {
        void BuildLike(ElementBase element, string liker, bool tolike);
    }

    /// <summary>
    /// Adds the liker once when tolike is set, else takes the like back.
    /// </summary>
    public class ElementLikeBuilder : IElementLikeBuilder
    {
        public void BuildLike(ElementBase element, string liker, bool tolike)
        {
            if (!tolike)
            {
                element.Likes.Remove(liker);
            }
            else if (!element.Likes.Contains(liker))
            {
                element.Likes.Add(liker);
            }
        }
    }
}
