/*
 * Saves a comment holding a liked reply on the episode review and in the commenter's series entry,
 * then reads both back through the providers. It checks that ids, text, commentators and likes
 * survive two levels of nesting, and that an unknown series id reads back as null.
 */
using System;
using System.Linq;
using Common.Providers._Series;
using Common.SharedObject;
using Common.SharedObject.Conversations;
using Common.SharedObject.ESeries;
using Common.Updaters._Series;
using Common.Updaters.Movies;
using Common.Updaters.Users;
using MongoDB.Bson;
using Unity;
using Xunit;

namespace Common.Core.Tests
{
    public class StorageTests
    {
        [Fact]
        public void SeriesAndUserComeBackWhole()
        {
            var data = new Stored();
            var reply = new LocalComment { Id = Guid.NewGuid(), Commentator = data.Owner, Text = "agreed", Likes = { data.Commenter } };
            var comment = new LocalComment { Id = Guid.NewGuid(), Commentator = data.Commenter, Text = "well put", Comments = { reply } };
            var series = data.Series;
            series.Seasons[0].Episodes[0].Critics[0].Comments.Add(comment);
            // The series updater is resolved by the name of EntityUpdaterType.Normal and writes
            // the whole series, comment included.
            Stored.Container.Resolve<ISeriesUpdater>(EntityUpdaterType.Normal.ToString()).Update(series);
            var user = new UserConversations { Id = data.Commenter };
            // The user's entry points at the series only by its Id.
            user.Series.Elements.Add(new SeriesLiked { Series = new Series { Id = data.SeriesId }, Critics = { new Critic { Id = data.SeriesCritic, Comments = { comment } } } });
            Stored.Container.Resolve<IUserUpdater>().UpdateUser(user);

            var read = data.Series.Seasons.Single().Episodes.Single().Critics.Single();
            var readUser = data.User(data.Commenter).Series.Elements.Single();

            Assert.Equal(data.EpisodeCritic, read.Id);
            Assert.Equal((comment.Id, "well put"), (read.Comments.Single().Id, read.Comments.Single().Text));
            var readReply = read.Comments.Single().Comments.Single();
            Assert.Equal((reply.Id, data.Owner, data.Commenter), (readReply.Id, readReply.Commentator, readReply.Likes.Single()));
            Assert.Equal(data.SeriesId, readUser.Series.Id);
            Assert.Equal(reply.Id, readUser.Critics.Single().Comments.Single().Comments.Single().Id);
            // A fresh ObjectId was never saved, so the provider must return null for it rather
            // than throw.
            Assert.Null(Stored.Container.Resolve<ISeriesProvider>().GetSeriesId(ObjectId.GenerateNewId().ToString()));
        }
    }
}
