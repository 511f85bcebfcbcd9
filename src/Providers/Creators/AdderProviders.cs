/*
 * Walks down a user's own document and finds or creates the copy needed at each level: a series or
 * movie, then a season and an episode, then a review, then a comment. Every lookup goes through
 * GetOrAdd, so repeating a call with the same Id returns the entry already made instead of adding
 * a second. The series and movie adders work on the user given to their constructor; the others
 * work on the parent passed in. Nothing here is saved; the changes stay in the objects until the
 * user document is written.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Providers._Series;
using Common.Providers.Movies;
using Common.Providers.Users;
using Common.SharedObject;
using Common.SharedObject.Cinemas;
using Common.SharedObject.Conversations;
using Common.SharedObject.ESeries;

namespace Common.Core.Providers.Creators
{
    /// <summary>
    /// Each adder returns the entry that is already there, or creates, adds and returns it.
    /// </summary>
    internal static class EntryList
    {
        /// <summary>
        /// Searches the list in order for the first match, and create runs only when there is none.
        /// For example, two GetCritic calls with one Guid on an empty list add one Critic and
        /// return it both times.
        /// </summary>
        public static T GetOrAdd<T>(this List<T> entries, Func<T, bool> match, Func<T> create)
        {
            var entry = entries.FirstOrDefault(match);
            if (entry == null)
            {
                entry = create();
                entries.Add(entry);
            }

            return entry;
        }
    }

    public class SeriesLikedAdderProvider : ISeriesLikedAdderProvider
    {
        private readonly UserConversations user;

        public SeriesLikedAdderProvider(UserConversations user)
        {
            this.user = user;
        }

        public SeriesLiked GetSeries(Series series)
        {
            // The ?. makes an entry without a Series count as no match rather than throw. A new
            // copy keeps only the series Id, with empty season and critic lists.
            return user.Series.Elements.GetOrAdd(a => a.Series?.Id == series.Id, () => new SeriesLiked { Series = new Series { Id = series.Id } });
        }
    }

    public class MovieLikedAdderProvider : IMovieLikedAdderProvider
    {
        private readonly UserConversations user;

        public MovieLikedAdderProvider(UserConversations user)
        {
            this.user = user;
        }

        public MovieLiked GetMovie(Movie movie)
        {
            return user.Movies.Elements.GetOrAdd(a => a.Movie?.Id == movie.Id, () => new MovieLiked { Movie = new Movie { Id = movie.Id } });
        }
    }

    public class SeasonAdderProvider : ISeasonAdderProvider
    {
        public SeasonLiked GetSeason(SeriesLiked seriesLiked, Season season)
        {
            return seriesLiked.SeasonLikeds.GetOrAdd(a => a.Season?.Id == season.Id, () => new SeasonLiked { Season = new Season { Id = season.Id } });
        }
    }

    public class EpisodeAdderProvider : IEpisodeAdderProvider
    {
        public EpisodeLiked GetEpisode(SeasonLiked seasonLiked, Episode episode)
        {
            return seasonLiked.EpisodeLikeds.GetOrAdd(a => a.Episode?.Id == episode.Id, () => new EpisodeLiked { Episode = new Episode { Id = episode.Id } });
        }
    }

    public class CriticAdderProvider : ICriticAdderProvider
    {
        public Critic GetCritic(ItemLiked itemLiked, Guid criticId)
        {
            return itemLiked.Critics.GetOrAdd(a => a.Id == criticId, () => new Critic { Id = criticId });
        }
    }

    /// <summary>
    /// The liker's own copy of a comment holds its Id, Commentator and Text.
    /// </summary>
    public class ItemLikedCommentAdderProvider : IItemLikedCommentAdderProvider
    {
        public LocalComment GetComment(ElementBase element, LocalComment comment)
        {
            // Replies and likes of the source comment are not carried into a newly made copy.
            return element.Comments.GetOrAdd(a => a.Id == comment.Id, () => new LocalComment { Id = comment.Id, Commentator = comment.Commentator, Text = comment.Text });
        }
    }
}
