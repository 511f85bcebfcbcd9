using Common.Containers;
using Common.SharedObject.Conversations;
using Unity;
using Unity.Resolution;

namespace Common.Core.Users.Critics.Comments
{
    /// <summary>
    /// The base of the comment handlers: they resolve everything from the common container.
    /// </summary>
    public abstract class CriticCommentHandler
    {
        protected IUnityContainer Container => UnityContainerCommon.GetContainer();

        /// <summary>
        /// Hands the acting user to the constructor parameter named user.
        /// </summary>
        public static ResolverOverride GetUserParameter(UserConversations user)
        {
            return new ParameterOverride("user", user);
        }
    }
}
