using System.Collections.Generic;

namespace YGOVN2.Shared
{
    // One entry of a bracket grid: a duelist (DuelistId 0 is an empty slot) in a round, with the points of its match.
    public class TournamentBracketGrid
    {
        public int Id { get; set; }
        public int Round { get; set; }
        public int DuelistId { get; set; }
        public bool? Winner { get; set; }
        public int Point { get; set; }
        public List<TournamentBracketGridMatch> TournamentBracketGridMatchs { get; set; } = new List<TournamentBracketGridMatch>();
    }

    // The result of the grid entry's duelist against one rival (round-robin table).
    public class TournamentBracketGridMatch
    {
        public int RivalDuelistId { get; set; }
        public bool? Winner { get; set; }
    }
}
