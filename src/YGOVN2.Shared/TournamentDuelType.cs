namespace YGOVN2.Shared
{
    // One kind of tournament per value; the names the screens use for the same kind share it:
    // 1 knockout tree (the tournament details draw it from Round/TotalPlayer), 2 Swiss round robin and 3 single elimination
    // (the details draw both round by round from ListRound and show their standings; the bracket grid draws 3 as its tree).
    public enum TournamentDuelType
    {
        KO = 1,
        /// <summary>
        /// Several names share each value, so ToString of a value gives one of its names, not
        /// necessarily the one that was assigned.
        /// </summary>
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
        /// <summary>
        /// W is 0, so a WinnerString that was never set reads as W.
        /// </summary>
        W,
        L
    }
}
