/*
 * Models a series as a tree, from series to seasons to episodes, with reviews at every level, all
 * stored inside one series document. The liked types mirror that path in a user's document, from
 * SeriesLiked to SeasonLiked to EpisodeLiked, each inheriting a Critics list from ItemLiked.
 */
using System.Collections.Generic;

namespace Common.SharedObject.ESeries
{
    public class Series
    {
        /// <summary>
        /// Lists start empty rather than null, which lets object initializers such as Critics = {
        /// ... } add to them directly.
        /// </summary>
        public Series()
        {
            Seasons = new List<Season>();
            Critics = new List<Critic>();
        }

        public string Id { get; set; }

        public List<Season> Seasons { get; set; }

        public List<Critic> Critics { get; set; }
    }

    public class Season
    {
        public Season()
        {
            Episodes = new List<Episode>();
            Critics = new List<Critic>();
        }

        public string Id { get; set; }

        public List<Episode> Episodes { get; set; }

        public List<Critic> Critics { get; set; }
    }

    public class Episode
    {
        public Episode()
        {
            Critics = new List<Critic>();
        }

        public string Id { get; set; }

        public List<Critic> Critics { get; set; }
    }

    /// <summary>
    /// A user's copy of a series; Series holds just the series' Id.
    /// </summary>
    public class SeriesLiked : ItemLiked
    {
        public SeriesLiked()
        {
            SeasonLikeds = new List<SeasonLiked>();
        }

        public Series Series { get; set; }

        public List<SeasonLiked> SeasonLikeds { get; set; }
    }

    public class SeasonLiked : ItemLiked
    {
        public SeasonLiked()
        {
            EpisodeLikeds = new List<EpisodeLiked>();
        }

        public Season Season { get; set; }

        public List<EpisodeLiked> EpisodeLikeds { get; set; }
    }

    /// <summary>
    /// The lowest level of a user's copy, with nothing nested below its critics.
    /// </summary>
    public class EpisodeLiked : ItemLiked
    {
        public Episode Episode { get; set; }
    }
}
