/*
 * Declares the tournament data operations that the drome service calls, all returning tasks, plus
 * one static helper that hands out the entries of a bracket draw one at a time.
 */
using YGOVN2.Shared;

namespace InterfaceService.Services
{
    public interface ITournamentService
    {
        Task<Tournaments> GetTournament(int id);
        Task<TournamentTeamAndDuelistModel> GetTournamentTeamAndDuelistModel(int id);
        Task EditTournaments(Tournaments tournament);
        Task EditTournamentBracketGrid(TournamentBracketGrid grid);
        Task EditCompetitor(Competitor competitor);
        Task EditDuelist(Duelist duelist);
        Task DeleteCompetitor(Competitor competitor);
        Task UpgradeRankCompetitor(Competitor competitor);
        Task RemoveRegisterTeam(Competitor competitor);
        Task RemoveRegisterDuelist(Duelist duelist);
        Task RemoveRound(Competitor competitor);
        Task RandomFillDuelistToBracket(RegisterTournamentModel model);
        Task RemoveAllDuelistFromBracket(RegisterTournamentModel model);
        Task Up1RankSwissRoundRobin(Tournaments tournament);
        Task Up1RankSwissRoundRobinRandom(Tournaments tournament);
        Task Up1RankEliminationRandom(Tournaments tournament);
        Task<List<VoteView>> GetVote(VoteViewRequest request);
        Task RegisterVote(VoteRequest request);
        Task CancelVote(VoteRequest request);
        Task<List<CustomUser>> GetUsers();
        Task RegisterTeam(int tournamentId, List<string> customUserIds);
        Task Up1RankSwissRoundRobinCross(Tournaments tournament);

        // Takes the next team waiting to join the bracket (placeholders are never taken); null when none is left.
        static CompetitorEntryForm TakeTeamJoin(List<CompetitorEntryForm> entries)
        {
            // List order decides which entry comes next; entries without a team are skipped.
            var entry = entries.Find(e => e.Competitor != null && !e.IsTaken);
            if (entry != null)
            {
                // Marking the entry inside the caller's list is what moves later calls on to the
                // next entry.
                entry.IsTaken = true;
            }
            return entry;
        }
    }
}
