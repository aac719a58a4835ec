using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace YGOVN2.Shared
{
    // A team of a tournament in one round: Rank 0 is the registered team, Rank N its place in round N.
    public class Competitor
    {
        public int Id { get; set; }
        public int TournamentId { get; set; }
        public string Name { get; set; }
        public int Rank { get; set; }
        public bool IsWin { get; set; }
        public bool IsTie { get; set; }
        public bool IsFreeWin { get; set; }
        // 1: registered.
        public int CompetitorStatusID { get; set; }
        // The CustomUserId of the team's leader.
        public string DefaultOpponent { get; set; }
        public DateTime DateCreated { get; set; }
        [JsonIgnore]
        public IEnumerable<Duelist> Duelist { get; set; }
        [JsonIgnore]
        public Tournaments Tournaments { get; set; }
        [JsonIgnore]
        public IEnumerable<Vote> Votes { get; set; } = new List<Vote>();
        // Another name of Duelist (the designer's).
        [JsonIgnore]
        public IEnumerable<Duelist> DuelList { get => Duelist; set => Duelist = value; }
        // The team's members; null while the team's duelists are not loaded (a placeholder in a bracket).
        [JsonIgnore]
        public List<CompetitorMember> TeamList => Duelist?.Select(d => new CompetitorMember { Player = d }).ToList();
    }
}
