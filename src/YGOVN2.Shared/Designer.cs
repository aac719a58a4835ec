using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace YGOVN2.Shared
{
    // The stage of a tournament: teams join, then the rounds follow in order (2 is past round 1, and so on).
    public enum StateTournament
    {
        CompetitorJoin,
        CompetitorRound1
    }

    // A designed area (block) of a tournament's bracket: its label, each round's guideline, the matches that are a bye.
    public class BracketArea
    {
        public int Id { get; set; }
        public string RoundBlock { get; set; }
        public Dictionary<int, string> Guidelines { get; set; } = new Dictionary<int, string>();
        public List<int> ByeSeedIds { get; set; } = new List<int>();
    }

    // A match of a bracket round; TopVote is the number of matches of its round (its winners are the top N).
    public class Seed
    {
        public int Id { get; set; }
        public int TopVote { get; set; }
        public Competitor TopCompetitor1 { get; set; }
        public Competitor TopCompetitor2 { get; set; }
    }

    // A team waiting to join the bracket (Competitor null: an empty slot's placeholder), taken once per slot.
    public class CompetitorEntryForm
    {
        public string Name { get; set; }
        [JsonIgnore]
        public Competitor Competitor { get; set; }
        public bool IsTaken { get; set; }
    }

    public class CompetitorMember
    {
        public Duelist Player { get; set; }
    }

    public static class SD
    {
        // Users who manage tournaments (Client registers the policy).
        public const string Policy_AdminManagement = "AdminManagement";
    }
}
