/*
 * One standings row: a registered team's duelists, points, tie-breakers and final Rank.
 */
namespace YGOVN2.Shared
{
    public class DuelistDataGrid
    {
        public int Rank { get; set; }
        public string CustomUserName { get; set; }
        public int Point { get; set; }
        public int TotalWinMatch { get; set; }
        public int Buchholz { get; set; }
        public int PointDifferent { get; set; }
    }
}
