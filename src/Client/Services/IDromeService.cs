using YGOVN2.Shared;

namespace Client.Services
{
    // The drome tournament page: the tournament being played, its tree and teams, and the live updates between browsers.
    public interface IDromeService
    {
        Tournaments CurrentTournament { get; }
        /// <summary>
        /// The last drawn round, linked to the earlier ones by Previous; null before the first
        /// draw.
        /// </summary>
        Rank CurrentRankForJson { get; }
        Rank CurrentRankForAdmin { get; }
        DromeTeamData TournamentTeamData { get; }
        /// <summary>
        /// The team the dialogs act on. The open calls keep it when they are given null.
        /// </summary>
        Competitor CompetitorEdit { get; set; }
        List<Duelist> RegisteredDuelists { get; }
        List<Duelist> RegisterDuelistsOfCurrentRank { get; }
        /// <summary>
        /// Register calls this after an accepted code, so the page can decide what the user does
        /// next.
        /// </summary>
        Action<IDromeService> ValidateStatus { get; set; }
        // The data changed: the page renders again.
        event Func<Task> Changed;
        // A dialog opens for a team: the name of the call that opens it.
        event Action<string, Competitor> Opened;

        IEnumerable<Duelist> RegisterDuelistsInRank(Competitor team);
        void OpenAddDuelistToTeamModal(Competitor team);
        void OpenChangeTeamDuelistModal(Competitor team);
        void OpenEditCurrentTeam(Competitor team);
        void OpenEditBracket(Competitor team);
        Task IncreaseDuelistPoint(Duelist duelist);
        Task DecreaseDuelistPoint(Duelist duelist);
        Task InitAllTournamentData();
        Task RunAutoTournament();
        Task InitAutoReRenderPageSignalR();
        Task InitRegisterDuelistWithoutTeamSignalR();
        Task InitBackUpAfterUIUpdate();
        Task InitRefreshTournamentSignalR();
        Task InitAutoUpdateRankVoteSignalR();
        CompetitorStatus GetStatus();
        void WaitForOpponent();
        Task OpenJoinDuel();
        Task CreateTournament(string name, DateTime date, bool auto);
        Task<bool> Register(Competitor team, int duelistId, string organizerCode);
        Task AddDuelistToTeam(Competitor team, Duelist duelist);
        Task ChangeTeamDuelist(Competitor team, Duelist duelist);
        Task RemoveDuelistFromTeam(Competitor team);
        Task RemoveRank(Rank rank);
        Task RemoveRegisterDuelists(IEnumerable<int> duelistIds);
        List<Duelist> GetFinalRanking();
        Task ConvertFinalRanking();
    }

    // The registered teams of the tournament, from 1 in the order they joined.
    public record DromeTeamData(List<Competitor> Teams);

    // The site's API client as the drome page injects it: the page calls none of it.
    public class ApiService
    {
    }
}
