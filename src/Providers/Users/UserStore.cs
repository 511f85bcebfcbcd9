/*
 * Serves the user provider and updater over one collection. UpdateUser replaces the whole stored
 * document by Id, so saving a copy read earlier drops any change written since.
 */
using Common.SharedObject.Conversations;
using Common.Updaters.Users;
using MongoDB.Driver;

namespace Common.Providers.Users
{
    /// <summary>
    /// The users' own documents, in the collection "users".
    /// </summary>
    public class UserStore : MongoDocumentStore<UserConversations>, IUserProvider, IUserUpdater
    {
        public UserStore(IMongoDatabase database) : base(database, "users")
        {
        }

        public UserConversations GetUserByIdentifier(string id)
        {
            return Get(id);
        }

        public void UpdateUser(UserConversations user)
        {
            Save(user.Id, user);
        }
    }
}
