/*
 * Holds a user's stored vote for a team in a tournament's top N, and the request and view shapes
 * for voting and registration.
 */
using System;
using System.Collections.Generic;

namespace YGOVN2.Shared
{
    // A user's vote for a team in the top N of a tournament.
    public class Vote
    {
        public int TournamentId { get; set; }
        public int CompetitorId { get; set; }
        public string CustomUserId { get; set; }
        public int TopId { get; set; }
    }

    /// <summary>
    /// Groups the competitor ids under one TopVote value.
    /// </summary>
    public class VoteView
    {
        public int TopVote { get; set; }
        public List<int> CompetitorIds { get; set; }
    }

    public class VoteViewRequest
    {
        public int TournamentId { get; set; }
        /// <summary>
        /// Unlike Vote.CustomUserId, which is a string, the user here is identified by a Guid.
        /// </summary>
        public Guid UserId { get; set; }
    }

    public class VoteRequest
    {
        public int CompetitorId { get; set; }
        public int TopVote { get; set; }
        public int TournamentId { get; set; }
        public Guid UserId { get; set; }
    }

    public class RegisterTournamentModel
    {
        public string CustomUserId { get; set; }
        public int TournamentId { get; set; }
    }

    /// <summary>
    /// Carries teams and duelists, the two collections GetDuelistDataGrids takes.
    /// </summary>
    public class TournamentTeamAndDuelistModel
    {
        public IEnumerable<Competitor> Competitor { get; set; }
        public IEnumerable<Duelist> Duelist { get; set; }
    }
}
