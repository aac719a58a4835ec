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
        // A CompetitorStatus: registered, or placed in a round.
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
        // Drome: the team's duelists in join order, its place in what shows it (0 or 1 in its match,
        // from 1 among the registered teams) and the round it is in.
        [JsonIgnore]
        public int DuelistAmount => Duelist?.Count() ?? 0;
        /// <summary>
        /// Null past the team's last duelist.
        /// </summary>
        [JsonIgnore]
        public Duelist Duelist1 => Duelist?.ElementAtOrDefault(0);
        [JsonIgnore]
        public Duelist Duelist2 => Duelist?.ElementAtOrDefault(1);
        [JsonIgnore]
        public Duelist Duelist3 => Duelist?.ElementAtOrDefault(2);
        [JsonIgnore]
        public Duelist Duelist4 => Duelist?.ElementAtOrDefault(3);
        [JsonIgnore]
        public int DisplayOrder { get; set; }
        [JsonIgnore]
        public Rank Parent { get; set; }

        // The other team of its match: consecutive teams of a round meet (none for a team left without an opponent).
        public Competitor GetOpponent() => Parent?.Competitors.ElementAtOrDefault(Parent.Competitors.IndexOf(this) ^ 1);
    }

    public static class CompetitorExtensions
    {
        // The team's name and duelists; empty for no team (the page prints the team of one that has none).
        public static string Print(this Competitor competitor) =>
            competitor == null ? string.Empty : $"{competitor.Name} ({string.Join(", ", competitor.Duelist?.Select(d => d.Name) ?? [])})";
    }
}
