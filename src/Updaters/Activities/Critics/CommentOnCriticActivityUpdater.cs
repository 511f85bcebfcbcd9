/*
 * Records who commented on a review as raw BSON documents, written without a class map. The three
 * public Add overloads, one per interface, all end in the private Add; the season and episode
 * overloads fix the type to Series and add the season and episode ids. The user given at
 * construction supplies UserId, and Remove deletes by the same comment id that Add used as _id.
 */
using System;
using Common.SharedObject.Conversations;
using MongoDB.Bson;
using MongoDB.Driver;

namespace Common.Updaters.Activities.Critics
{
    /// <summary>
    /// Keeps one activity document per comment in the collection "activities", with the comment's
    /// id as its Id; a season or episode comment counts as a comment on a series.
    /// </summary>
    public class CommentOnCriticActivityUpdater : ICommentOnCriticFilmActivityUpdater, ICommentOnCritricSeasonActivityUpdater, ICommentOnCritricEpisodeActivityUpdater
    {
        private readonly UserConversations user;
        private readonly IMongoCollection<BsonDocument> activities;

        public CommentOnCriticActivityUpdater(UserConversations user, IMongoDatabase database)
        {
            this.user = user;
            activities = database.GetCollection<BsonDocument>("activities");
        }

        /// <summary>
        /// The movie-and-series overload has no season or episode, so both fields are left out and
        /// the caller's type is stored.
        /// </summary>
        public void Add(Guid criticId, string filmId, string ownerCritic, Guid commentId, string commentator, CommentOnCriticFilmType type)
        {
            Add(filmId, ownerCritic, criticId, commentId, commentator, null, null, type);
        }

        public void Add(string filmId, string ownerCritic, Guid criticId, Guid commentId, string commentator, string seasonId)
        {
            Add(filmId, ownerCritic, criticId, commentId, commentator, seasonId, null, CommentOnCriticFilmType.Series);
        }

        public void Add(string filmId, string ownerCritic, Guid criticId, Guid commentId, string commentator, string seasonId, string episodeId)
        {
            Add(filmId, ownerCritic, criticId, commentId, commentator, seasonId, episodeId, CommentOnCriticFilmType.Series);
        }

        public void Remove(Guid commentId)
        {
            // The filter encodes the Guid exactly as Add did, so it matches; an id with no
            // activity deletes nothing and raises no error.
            activities.DeleteOne(new BsonDocument("_id", ToBson(commentId)));
        }

        private void Add(string filmId, string ownerCritic, Guid criticId, Guid commentId, string commentator, string seasonId, string episodeId, CommentOnCriticFilmType type)
        {
            // Using the comment id as _id makes a second Add for one comment fail with a
            // duplicate-key write error.
            activities.InsertOne(new BsonDocument
            {
                { "_id", ToBson(commentId) },
                { "UserId", user.Id },
                { "FilmId", filmId },
                { "SeasonId", seasonId, seasonId != null },
                { "EpisodeId", episodeId, episodeId != null },
                { "CriticId", ToBson(criticId) },
                { "OwnerCritic", ownerCritic },
                { "Commentator", commentator },
                { "Type", type.ToString() }
            });
        }

        /// <summary>
        /// The standard form matches the GuidSerializer the container registers, so a Guid is
        /// stored as the same binary value here as in typed documents.
        /// </summary>
        private static BsonBinaryData ToBson(Guid id)
        {
            return new BsonBinaryData(id, GuidRepresentation.Standard);
        }
    }
}
