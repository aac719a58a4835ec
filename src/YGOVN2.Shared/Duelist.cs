/*
 * One duelist's entry in a tournament, tied by ids and navigation properties to its team,
 * tournament, user and deck. The JsonIgnore-marked properties are left out when it is serialized.
 * DuelistId and Name are second names that read and write Id and CustomUserName.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace YGOVN2.Shared
{
    public class Duelist
    {
        public int Id { get; set; }
        [JsonIgnore]
        public int DuelistId { get => Id; set => Id = value; }
        public int TournamentId { get; set; }
        public int CompetitorId { get; set; }
        public string CustomUserId { get; set; }
        // The order in which the duelist joined the team: the smallest is the team's leader.
        public int? MatchID { get; set; }
        public int NumberOfWinMatch { get; set; }
        public int Ranking { get; set; }
        public string CustomUserName { get; set; }
        public string SecondTribalStats { get; set; }
        public bool? IsWinner { get; set; }
        public WinLose WinnerString { get; set; }
        public int Draw { get; set; }
        [JsonIgnore]
        public CustomUser CustomUser { get; set; }
        [JsonIgnore]
        public Competitor Competitor { get; set; }
        [JsonIgnore]
        public Tournaments Tournaments { get; set; }
        [JsonIgnore]
        public Deck Deck { get; set; }
        /// <summary>
        /// Starts as an empty list, so reading it before votes are loaded yields nothing rather
        /// than null.
        /// </summary>
        [JsonIgnore]
        public IEnumerable<Vote> VoteList { get; set; } = new List<Vote>();
        // Drome: the duelist's points in its round.
        public int Score { get; set; }
        [JsonIgnore]
        public string Name { get => CustomUserName; set => CustomUserName = value; }
    }

    public class Deck
    {
    }
}
