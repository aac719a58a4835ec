/*
 * Ranks the registered teams of a round-based tournament from the copies placed in each round.
 * Each round's copies are paired, and their results are summed per registered team through the
 * shared DefaultOpponent key. Each Rank 0 team becomes one row, ordered by points, then by its
 * rivals' points, then by its won-match difference, and numbered from 1.
 */
using YGOVN2.Shared;

namespace InterfaceService
{
    // The standings of a tournament played in rounds: a team placed in round N is a copy of its registered team
    // (same DefaultOpponent) with Rank N; in a round, consecutive teams (by DateCreated) meet.
    public static class CalculateSwissTournamentPoint
    {
        public static List<DuelistDataGrid> GetDuelistDataGrids(List<Duelist> duelists, List<Competitor> competitors)
        {
            int Wins(Competitor team) => duelists.Where(d => d.CompetitorId == team.Id).Sum(d => d.NumberOfWinMatch);
            // Pairing is by position after sorting: in a round of five, teams 0 and 1 meet, teams
            // 2 and 3 meet, and team 4 gets a null rival, a bye.
            var matches = competitors.Where(c => c.Rank != 0).GroupBy(c => c.Rank)
                .SelectMany(round =>
                {
                    var teams = round.OrderBy(c => c.DateCreated).ThenBy(c => c.Id).ToList();
                    return teams.Select((team, i) => (team, rival: i % 2 == 0 ? teams.ElementAtOrDefault(i + 1) : teams[i - 1]));
                }).ToList();
            // A win or free win scores 3 and a tie 1, so two wins and a tie give 7. Teams with no
            // DefaultOpponent share one empty-string entry.
            var points = matches.GroupBy(m => m.team.DefaultOpponent ?? string.Empty)
                .ToDictionary(g => g.Key, g => g.Sum(m => m.team.IsWin || m.team.IsFreeWin ? 3 : m.team.IsTie ? 1 : 0));
            return competitors.Where(c => c.Rank == 0)
                .Select(team =>
                {
                    var played = matches.Where(m => m.team.DefaultOpponent == team.DefaultOpponent).ToList();
                    return new DuelistDataGrid
                    {
                        CustomUserName = string.Join(", ", duelists.Where(d => d.CompetitorId == team.Id).OrderBy(d => d.MatchID).Select(d => d.CustomUser?.ShowName ?? d.CustomUserName)),
                        Point = points.GetValueOrDefault(team.DefaultOpponent ?? string.Empty),
                        TotalWinMatch = played.Sum(m => Wins(m.team)),
                        // The points of the rivals met.
                        Buchholz = played.Where(m => m.rival != null).Sum(m => points.GetValueOrDefault(m.rival.DefaultOpponent ?? string.Empty)),
                        PointDifferent = played.Where(m => m.rival != null).Sum(m => Wins(m.team) - Wins(m.rival)),
                    };
                })
                .OrderByDescending(d => d.Point).ThenByDescending(d => d.Buchholz).ThenByDescending(d => d.PointDifferent)
                .Select((d, i) => { d.Rank = i + 1; return d; })
                .ToList();
        }
    }
}
