/*
 * Exceptions for ids that lead nowhere, one for each level of lookup: user, movie, series, season,
 * episode, the review on a movie or series, and a comment. Each one only formats its ids into the
 * message, from the most specific outward.
 */
using System;

namespace Common.Exceptions
{
    public class UserNotExistException : Exception
    {
        public UserNotExistException(string userId) : base($"user {userId} does not exist")
        {
        }
    }

    public class MovieNotExistException : Exception
    {
        public MovieNotExistException(string movieId) : base($"movie {movieId} does not exist")
        {
        }
    }

    /// <summary>
    /// The critic Id comes first, before the movie Id; the season and episode exceptions instead
    /// take the series Id first.
    /// </summary>
    public class MovieCriticNotExistException : Exception
    {
        public MovieCriticNotExistException(string criticId, string movieId) : base($"critic {criticId} for movie {movieId} does not exist")
        {
        }
    }

    public class CommentMovieCriticNotExistException : Exception
    {
        /// <summary>
        /// Arguments go critic, movie, then comment, though the message names the comment first.
        /// </summary>
        public CommentMovieCriticNotExistException(string criticId, string movieId, string commentId) : base($"comment {commentId} on critic {criticId} for movie {movieId} does not exist")
        {
        }
    }

    public class SeriesNotExistException : Exception
    {
        public SeriesNotExistException(string seriesId) : base($"series {seriesId} does not exist")
        {
        }
    }

    public class SeasonNotExistException : Exception
    {
        public SeasonNotExistException(string seriesId, string seasonId) : base($"season {seasonId} for series {seriesId} does not exist")
        {
        }
    }

    public class EpisodeNotExistException : Exception
    {
        public EpisodeNotExistException(string seriesId, string seasonId, string episodeId) : base($"episode {episodeId} for season {seasonId} for series {seriesId} does not exist")
        {
        }
    }

    public class SeriesCriticNotExistException : Exception
    {
        public SeriesCriticNotExistException(string criticId, string seriesId) : base($"critic {criticId} for series {seriesId} does not exist")
        {
        }
    }

    public class CommentSeriesNotExistException : Exception
    {
        /// <summary>
        /// Takes no critic Id, unlike CommentSeriesCriticNotExistException below.
        /// </summary>
        public CommentSeriesNotExistException(string seriesId, string commentId) : base($"comment {commentId} for series {seriesId} does not exist")
        {
        }
    }

    public class CommentSeriesCriticNotExistException : Exception
    {
        public CommentSeriesCriticNotExistException(string criticId, string seriesId, string commentId) : base($"comment {commentId} on critic {criticId} for series {seriesId} does not exist")
        {
        }
    }
}
