using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace YGOVN2.Shared
{
    /// <summary>
    /// Duelist and Tournaments point at each other, so the navigation members here and in Duelist
    /// are JsonIgnore, which keeps serialization from looping.
    /// </summary>
    public class Tournaments
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int TournamentDuelTypeId { get; set; }
        public int TournamentsTypeId { get; set; }
        public string CreatedBy { get; set; }
        public bool IsFinished { get; set; }
        public bool NotSubmitDeck { get; set; }
        public bool IsRegister { get; set; }
        public bool CanSubmitDeckFromQrCode { get; set; }
        // The top N that users may vote for.
        public List<int> Votes { get; set; } = new List<int>();
        /// <summary>
        /// Not JsonIgnore, unlike the navigation lists below, so the grid entries travel with the
        /// tournament.
        /// </summary>
        public List<TournamentBracketGrid> TournamentBracketGrids { get; set; } = new List<TournamentBracketGrid>();
        [JsonIgnore]
        public List<Duelist> Duelist { get; set; }
        [JsonIgnore]
        public List<Competitor> Competitor { get; set; }
        [JsonIgnore]
        public CustomUser CustomUser { get; set; }
        [JsonIgnore]
        public TournamentsType TournamentsType { get; set; }
        [JsonIgnore]
        public List<TournamentCompetitor> CompetitorsList { get; set; } = new List<TournamentCompetitor>();
        public bool IsAllowVote { get; set; }
        // The designed areas (blocks) of the bracket.
        public List<BracketArea> BracketAreas { get; set; } = new List<BracketArea>();
        // Another name of Duelist (the designer's).
        [JsonIgnore]
        public List<Duelist> DuelList { get => Duelist; set => Duelist = value; }
        // Drome: the day it is played, and whether the page plays its rounds by itself.
        public DateTime Date { get; set; }
        /// <summary>
        /// An automatic tournament starts once Date is today and it has teams; the drome tests
        /// check that a tournament with no teams leaves no round.
        /// </summary>
        public bool IsAuto { get; set; }
    }

    public class TournamentsType
    {
        public int Id { get; set; }
        public int MaxTeam { get; set; }
        public int UserPerTeam { get; set; }
        public bool IsLockEdit { get; set; }
        public StateTournament State { get; set; }
        // The registered teams.
        public int ActiveCompetitor { get; set; }
        /// <summary>
        /// Nullable: null means no round count is set.
        /// </summary>
        public int? RoundPerBlock { get; set; }
    }

    // A user taking part in a tournament: Id is the user's id.
    public class TournamentCompetitor
    {
        public string Id { get; set; }
        public CustomUser CustomUser { get; set; }
    }
}
