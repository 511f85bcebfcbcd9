/*
 * Contracts to read a series by Id and to find or add a user's copy of a series, of one of its
 * seasons and of one of that season's episodes, each found under the copy above it.
 */
using Common.SharedObject.ESeries;

namespace Common.Providers._Series
{
    public interface ISeriesProvider
    {
        Series GetSeriesId(string id);
    }

    public interface ISeriesLikedAdderProvider
    {
        SeriesLiked GetSeries(Series series);
    }

    public interface ISeasonAdderProvider
    {
        SeasonLiked GetSeason(SeriesLiked seriesLiked, Season season);
    }

    public interface IEpisodeAdderProvider
    {
        EpisodeLiked GetEpisode(SeasonLiked seasonLiked, Episode episode);
    }
}
