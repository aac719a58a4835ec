using System.Collections.Generic;

namespace YGOVN2.Shared
{
    // Drome: one round of a tournament's tree, its teams in match order, and the round before it.
    public class Rank
    {
        public int Round { get; set; }
        public List<Competitor> Competitors { get; set; } = new List<Competitor>();
        /// <summary>
        /// Links each round to the one before it: in a two-round tree, the round with Round 2 has
        /// Previous with Round 1.
        /// </summary>
        public Rank Previous { get; set; }

        // The round's place in the tree, from 0.
        public int GetCurrentRound() => Round - 1;

        /// <summary>
        /// Gives the list itself, so later changes to Competitors show through.
        /// </summary>
        public IEnumerable<Competitor> GetCurrentCompetitors() => Competitors;
    }

    // A team's status (CompetitorStatusID: registered, or placed in a round), and on the drome page where a duelist stands in the tournament being played.
    public enum CompetitorStatus
    {
        Registered = 1,
        /// <summary>
        /// Lost and Loss below have no explicit value, so they are 3 and 4; a member inserted above
        /// them shifts both.
        /// </summary>
        Placed = 2,
        // Its team lost its match of the current round.
        Lost,
        // Its team lost in an earlier round.
        Loss
    }
}
