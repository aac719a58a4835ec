namespace YGOVN2.Shared
{
    // One kind of tournament per value; the names the screens use for the same kind share it:
    // 1 knockout tree (A draws it from Round/TotalPlayer), 2 Swiss round robin and 3 single elimination
    // (A draws both round by round from ListRound and shows their standings; B draws 3 as its bracket tree).
    public enum TournamentDuelType
    {
        KO = 1,
        SwissDuel = KO,
        SwissRoundRobin = 2,
        SwissRoundRobinFirstRandom = SwissRoundRobin,
        SwissRoundRobinWinHigherFirst = SwissRoundRobin,
        Round1k = SwissRoundRobin,
        LongName = SwissRoundRobin,
        SingleElimination = 3,
        SingleEliminationFirstRandom = SingleElimination,
        Elimination = SingleElimination,
        ArchGodSwiss = SingleElimination,
    }

    public enum WinLose
    {
        W,
        L
    }
}
