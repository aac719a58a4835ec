namespace YGOVN2.Shared
{
    // The standings of the registered duelists over the rounds played: 3 points a won (or free) match, 1 a tie; ties are
    // broken by Buchholz (the points of the teams met), then by the games won less the games lost. Consecutive teams of a round meet.
    public static class CalculateSwissTournamentPoint
    {
        public static List<DuelistDataGrid> GetDuelistDataGrids(List<Duelist> duelists, List<Competitor> competitors)
        {
            var placed = competitors.Where(c => c.Rank != 0).ToList();
            int Point(Competitor team) => team.IsWin || team.IsFreeWin ? 3 : team.IsTie ? 1 : 0;
            int Games(Competitor team) => team == null ? 0 : duelists.Where(d => d.CompetitorId == team.Id).Sum(d => d.NumberOfWinMatch);
            Competitor Opponent(Competitor team)
            {
                var round = placed.Where(c => c.Rank == team.Rank).OrderBy(c => c.DateCreated).ThenBy(c => c.Id).ToList();
                var index = round.IndexOf(team) ^ 1;
                return index < round.Count ? round[index] : null;
            }
            return duelists.Where(d => d.Ranking == 0).Select(d =>
            {
                var teams = placed.Where(c => duelists.Exists(x => x.CompetitorId == c.Id && x.CustomUserId == d.CustomUserId)).ToList();
                return new DuelistDataGrid
                {
                    CustomUserName = d.CustomUser?.ShowName ?? d.CustomUserName,
                    Point = teams.Sum(Point),
                    TotalWinMatch = teams.Sum(Games),
                    Buchholz = teams.Select(Opponent).Where(o => o != null).Sum(o => placed.Where(c => c.DefaultOpponent == o.DefaultOpponent).Sum(Point)),
                    PointDifferent = teams.Sum(c => Games(c) - Games(Opponent(c))),
                };
            }).OrderByDescending(g => g.Point).ThenByDescending(g => g.Buchholz).ThenByDescending(g => g.PointDifferent)
                .Select((g, i) => { g.Rank = i + 1; return g; }).ToList();
        }
    }
}
