using MongoDB.Driver;

namespace Common.Providers
{
    /// <summary>
    /// Reads documents of one collection by Id, and saves them whole: replaced by Id, inserted when new.
    /// </summary>
    public abstract class MongoDocumentStore<T>
    {
        private readonly IMongoCollection<T> collection;

        protected MongoDocumentStore(IMongoDatabase database, string collectionName)
        {
            collection = database.GetCollection<T>(collectionName);
        }

        protected T Get(string id)
        {
            return collection.Find(Builders<T>.Filter.Eq("_id", id)).FirstOrDefault();
        }

        protected void Save(string id, T document)
        {
            collection.ReplaceOne(Builders<T>.Filter.Eq("_id", id), document, new ReplaceOptions { IsUpsert = true });
        }
    }
}
