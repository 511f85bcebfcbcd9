/*
 * Keeps each series as one document with its seasons, episodes and their reviews nested inside, so
 * a change at any level is saved by replacing the whole series; an unknown Id reads as null.
 */
using Common.SharedObject.ESeries;
using Common.Updaters._Series;
using MongoDB.Driver;

namespace Common.Providers._Series
{
    /// <summary>
    /// The series documents, in the collection "series".
    /// </summary>
    public class SeriesStore : MongoDocumentStore<Series>, ISeriesProvider, ISeriesUpdater
    {
        public SeriesStore(IMongoDatabase database) : base(database, "series")
        {
        }

        public Series GetSeriesId(string id)
        {
            return Get(id);
        }

        public void Update(Series series)
        {
            Save(series.Id, series);
        }
    }
}
