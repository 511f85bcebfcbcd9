using MongoDB.Bson;

namespace Evrifen.Service.Utilities
{
    public static class Utility
    {
        /// <summary>
        /// True for a 24-hex ObjectId.
        /// </summary>
        public static bool IsObjectId(this string value)
        {
            return ObjectId.TryParse(value, out _);
        }
    }
}
