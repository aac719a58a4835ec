using System.Security.Claims;
using InterfaceService.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.SignalR.Client;
using YGOVN2.Shared;

namespace Client.Services
{
    // IDromeService over the in-memory store. The drome tournament loaded is the last unfinished one whose day has come
    // (the current one), else the next one (open for registration). Its rounds are placed by TournamentService; a duelist
    // registered without a team (CompetitorId 0) waits until a mod puts it in one.
    public class DromeService : IDromeService, IDisposable
    {
        // The tournaments type of the drome: teams of up to four duelists.
        public const int DromeTypeId = 30;
        private const string ReRenderPage = "ReRenderPage", RegisterDuelistWithoutTeam = "RegisterDuelistWithoutTeam",
            RefreshTournament = "RefreshTournament", UpdateRankVote = "UpdateRankVote";

        private readonly TournamentStore _store;
        private readonly ITournamentService _tournamentService;
        private readonly AuthenticationStateProvider _authenticationStateProvider;
        private readonly NavigationManager _navigationManager;
        private readonly IConfiguration _configuration;
        private Tournaments _tournament;
        private ClaimsPrincipal _user = new ClaimsPrincipal();
        private HubConnection _hub;

        public DromeService(TournamentStore store, ITournamentService tournamentService, AuthenticationStateProvider authenticationStateProvider,
            NavigationManager navigationManager, IConfiguration configuration)
        {
            _store = store;
            _tournamentService = tournamentService;
            _authenticationStateProvider = authenticationStateProvider;
            _navigationManager = navigationManager;
            _configuration = configuration;
        }

        /// <summary>
        /// A loaded tournament dated after today is open for registration only and is not current.
        /// </summary>
        public Tournaments CurrentTournament => _tournament?.Date <= DateTime.Today ? _tournament : null;
        public Rank CurrentRankForJson { get; private set; }
        public Rank CurrentRankForAdmin { get; private set; }
        public DromeTeamData TournamentTeamData { get; private set; } = new DromeTeamData(new List<Competitor>());
        public Competitor CompetitorEdit { get; set; }
        public List<Duelist> RegisteredDuelists { get; private set; }
        public List<Duelist> RegisterDuelistsOfCurrentRank { get; private set; } = new List<Duelist>();
        public Action<IDromeService> ValidateStatus { get; set; }
        public event Func<Task> Changed;
        public event Action<string, Competitor> Opened;

        private string UserId => _user.FindFirstValue(ClaimTypes.NameIdentifier);

        public async Task InitAllTournamentData()
        {
            _user = (await _authenticationStateProvider.GetAuthenticationStateAsync()).User;
            int? id;
            // The store is shared by every circuit, so it is read under its lock.
            lock (_store)
            {
                var dromes = _store.Tournaments.Where(t => t.TournamentsTypeId == DromeTypeId && !t.IsFinished).OrderBy(t => t.Date).ToList();
                // For example, with unfinished dromes on the 1st, 5th and 20th and today the 10th,
                // the 5th is loaded. If all of them are still ahead, the earliest is loaded.
                id = (dromes.LastOrDefault(t => t.Date <= DateTime.Today) ?? dromes.FirstOrDefault())?.Id;
            }
            _tournament = id == null ? null : await _tournamentService.GetTournament(id.Value);
            var data = id == null ? new TournamentTeamAndDuelistModel { Competitor = [], Duelist = [] } : await _tournamentService.GetTournamentTeamAndDuelistModel(id.Value);
            // Date then id is the same order as TournamentService.RoundTeams, so the teams are
            // shown in the order the draw placed them.
            var competitors = data.Competitor.OrderBy(c => c.DateCreated).ThenBy(c => c.Id).ToList();
            foreach (var team in competitors)
            {
                // Sorted by MatchID, so a team's Last() is its newest duelist;
                // RemoveDuelistFromTeam and ChangeTeamDuelist rely on this.
                team.Duelist = team.Duelist.OrderBy(d => d.MatchID).ToList();
                foreach (var duelist in team.Duelist)
                {
                    // The copies from the tournament service come without the back-link to their
                    // team.
                    duelist.Competitor = team;
                }
            }
            // Rank 0 holds the registered teams. They are numbered 1, 2, 3… in the order they
            // joined.
            var teams = competitors.Where(c => c.Rank == 0).ToList();
            teams.ForEach(team => team.DisplayOrder = teams.IndexOf(team) + 1);
            TournamentTeamData = new DromeTeamData(teams);
            RegisteredDuelists = data.Duelist.Where(d => d.CompetitorId == 0).ToList();
            // Includes both the registered teams' duelists and the waiting ones, but not the
            // copies placed in rounds.
            RegisterDuelistsOfCurrentRank = teams.SelectMany(t => t.Duelist).Concat(RegisteredDuelists).ToList();
            Rank rank = null;
            foreach (var round in competitors.Where(c => c.Rank > 0).GroupBy(c => c.Rank).OrderBy(g => g.Key))
            {
                // Each round links to the one before it. The loop ends holding the last round, or
                // null when nothing has been drawn yet.
                rank = new Rank { Round = round.Key, Competitors = round.ToList(), Previous = rank };
                // DisplayOrder is the side within a match: indexes 0,1,2,3 give 0,1,0,1.
                rank.Competitors.ForEach(team => (team.Parent, team.DisplayOrder) = (rank, rank.Competitors.IndexOf(team) % 2));
            }
            CurrentRankForJson = CurrentRankForAdmin = rank;
            // The edited team is looked up again by id among the fresh copies. If it is gone, the
            // old object is kept.
            CompetitorEdit = competitors.Find(c => c.Id == CompetitorEdit?.Id) ?? CompetitorEdit;
        }

        // The team's duelists that no user has confirmed yet.
        public IEnumerable<Duelist> RegisterDuelistsInRank(Competitor team) => team.Duelist.Where(d => d.CustomUserId == null);

        // The page hands no team where a team has no other: the team being edited is meant.
        public void OpenAddDuelistToTeamModal(Competitor team) => Opened?.Invoke(nameof(OpenAddDuelistToTeamModal), team ?? CompetitorEdit);

        public void OpenChangeTeamDuelistModal(Competitor team) => Opened?.Invoke(nameof(OpenChangeTeamDuelistModal), team ?? CompetitorEdit);

        public void OpenEditCurrentTeam(Competitor team) => Open(nameof(OpenEditCurrentTeam), team);

        public void OpenEditBracket(Competitor team) => Open(nameof(OpenEditBracket), team);

        private void Open(string dialog, Competitor team)
        {
            // A null team reopens the dialog for the team already being edited.
            CompetitorEdit = team ?? CompetitorEdit;
            Opened?.Invoke(dialog, CompetitorEdit);
        }

        public Task IncreaseDuelistPoint(Duelist duelist) => ChangePoint(duelist, 1);

        public Task DecreaseDuelistPoint(Duelist duelist) => ChangePoint(duelist, -1);

        private async Task ChangePoint(Duelist duelist, int point)
        {
            // The bracket offers points to a team's third and fourth duelists, which it may not have.
            if (duelist == null)
            {
                return;
            }
            // The change is kept only once EditDuelist writes it back to the store.
            duelist.Score += point;
            await _tournamentService.EditDuelist(duelist);
            await Notify(UpdateRankVote);
        }

        // Automatic play: the registered teams are drawn into the first round; once every match of the last round has a
        // winner on points, the winners are drawn into the next one, until the final has its winner.
        public async Task RunAutoTournament()
        {
            var round = CurrentRankForAdmin?.Competitors;
            // With no round yet, the draw waits only while no team has registered. With a round,
            // it waits on any tied match (equal summed scores). It also waits on a final of fewer
            // than three teams that already has a winner (&& binds before ||).
            var waits = round == null ? TournamentTeamData.Teams.Count == 0
                : round.Any(c => c.GetOpponent() != null && Points(c) == Points(c.GetOpponent())) || round.Count < 3 && round.Any(c => c.IsWin);
            if (CurrentTournament?.IsAuto != true || waits)
            {
                return;
            }
            if (round == null)
            {
                await _tournamentService.RandomFillDuelistToBracket(new RegisterTournamentModel { TournamentId = CurrentTournament.Id });
            }
            else
            {
                foreach (var team in round)
                {
                    // A team without an opponent wins. Otherwise strictly more points wins, so no
                    // tie reaches here.
                    team.IsWin = team.GetOpponent() == null || Points(team) > Points(team.GetOpponent());
                    await _tournamentService.EditCompetitor(team);
                }
                // Draws the winners into the next round. If one winner or fewer is left, nothing
                // is placed.
                await _tournamentService.Up1RankEliminationRandom(CurrentTournament);
            }
            await Notify(RefreshTournament);
        }

        private static int Points(Competitor team) => team.Duelist.Sum(d => d.Score);

        public Task InitAutoReRenderPageSignalR() => Listen(ReRenderPage);

        public Task InitRegisterDuelistWithoutTeamSignalR() => Listen(RegisterDuelistWithoutTeam);

        // When the connection comes back, the page loads what changed meanwhile.
        public async Task InitBackUpAfterUIUpdate()
        {
            var hub = await Connect();
            if (hub != null)
            {
                hub.Reconnected += _ => Reload();
            }
        }

        public Task InitRefreshTournamentSignalR() => Listen(RefreshTournament);

        public Task InitAutoUpdateRankVoteSignalR() => Listen(UpdateRankVote);

        private async Task Listen(string method)
        {
            var hub = await Connect();
            // The old handler is removed first so repeated Init calls do not add a second handler.
            hub?.Remove(method);
            hub?.On(method, Reload);
        }

        // The hub's address comes from the configuration; without one (as in tests) the page works alone.
        private async Task<HubConnection> Connect()
        {
            if (_hub == null && _configuration["Drome:HubUrl"] is string url)
            {
                // One connection per service. A relative hub setting is resolved against the
                // site's base address.
                _hub = new HubConnectionBuilder().WithUrl(_navigationManager.ToAbsoluteUri(url)).WithAutomaticReconnect().Build();
                await _hub.StartAsync();
            }
            return _hub;
        }

        private async Task Reload()
        {
            await InitAllTournamentData();
            // Changed is null when no page is subscribed.
            if (Changed != null)
            {
                await Changed();
            }
        }

        // The page reloads, and so do the others through the hub.
        private async Task Notify(string method)
        {
            await Reload();
            // When the hub is not connected, only this page reloads and the other browsers are not
            // told.
            if (_hub?.State == HubConnectionState.Connected)
            {
                await _hub.SendAsync(nameof(DromeHub.Send), method);
            }
        }

        // The signed-in user's place in the tournament being played.
        public CompetitorStatus GetStatus()
        {
            // The user's team in the last round. It has Lost only when its opponent has more
            // points; a tie or a free win counts as Placed.
            var team = CurrentRankForAdmin?.Competitors.Find(c => c.Duelist.Any(d => d.CustomUserId == UserId));
            if (team != null)
            {
                return team.GetOpponent() != null && Points(team.GetOpponent()) > Points(team) ? CompetitorStatus.Lost : CompetitorStatus.Placed;
            }
            // Found only in an earlier round, not the last, means the user was eliminated.
            for (var rank = CurrentRankForAdmin?.Previous; rank != null; rank = rank.Previous)
            {
                if (rank.Competitors.Any(c => c.Duelist.Any(d => d.CustomUserId == UserId)))
                {
                    return CompetitorStatus.Loss;
                }
            }
            // Also returned when the user is in no round at all.
            return CompetitorStatus.Registered;
        }

        // The user waits without a team until a mod puts them in one.
        public void WaitForOpponent()
        {
            // A user already waiting is not added a second time.
            if (!RegisteredDuelists.Exists(d => d.CustomUserId == UserId))
            {
                AddDuelist(new Duelist { TournamentId = _tournament.Id, CustomUserId = UserId });
            }
        }

        // The user's registration opens to the others: their pages load it.
        public Task OpenJoinDuel() => Notify(RegisterDuelistWithoutTeam);

        public async Task CreateTournament(string name, DateTime date, bool auto)
        {
            lock (_store)
            {
                // The new id is one above the highest, taken under the lock so two circuits cannot
                // take the same id.
                _store.Tournaments.Add(new Tournaments { Id = _store.Tournaments.Max(t => t.Id) + 1, Name = name, TournamentDuelTypeId = TournamentDuelType.SingleElimination.GetIntValue(),
                    TournamentsTypeId = DromeTypeId, CreatedBy = UserId, Date = date, IsAuto = auto });
            }
            await Notify(ReRenderPage);
        }

        // The organizer's code lets a user in: as a listed duelist of a team (confirming who they are), as a new duelist
        // of a team, or to watch. Then the page's ValidateStatus decides what the user does next.
        public async Task<bool> Register(Competitor team, int duelistId, string organizerCode)
        {
            if (organizerCode != _configuration["Drome:OrganizerCode"])
            {
                return false;
            }
            // A chosen listed duelist takes precedence over the team, and a team without a chosen
            // duelist gets a new one. With neither, the user only watches.
            var duelist = RegisterDuelistsOfCurrentRank.Find(d => d.Id == duelistId);
            if (duelist != null)
            {
                duelist.CustomUserId = UserId;
                await _tournamentService.EditDuelist(duelist);
            }
            else if (team != null)
            {
                // The new duelist goes after the team's highest MatchID, for example 1, 2, 3 → 4.
                AddDuelist(new Duelist { TournamentId = team.TournamentId, CompetitorId = team.Id, CustomUserId = UserId, MatchID = team.Duelist.Max(d => d.MatchID) + 1 });
            }
            ValidateStatus?.Invoke(this);
            await Reload();
            return true;
        }

        private void AddDuelist(Duelist duelist)
        {
            lock (_store)
            {
                // The id and the default name are set under the lock. Name falls back to the
                // user's ShowName.
                duelist.Id = _store.NextDuelistId();
                duelist.Name ??= _store.Users.Find(u => u.Id == duelist.CustomUserId)?.ShowName;
                _store.Duelists.Add(duelist);
            }
        }

        // A waiting duelist plays in the team as its last: a copy, as a placed team's duelists are; it stays waiting.
        public async Task AddDuelistToTeam(Competitor team, Duelist duelist)
        {
            // The copy carries the team's id and rank, and its MatchID follows the last one. The
            // original keeps CompetitorId 0 and goes on waiting.
            var copy = TournamentStore.Copy(duelist);
            (copy.CompetitorId, copy.Ranking, copy.MatchID) = (team.Id, team.Rank, team.Duelist.Max(d => d.MatchID) + 1);
            AddDuelist(copy);
            await Notify(ReRenderPage);
        }

        // A waiting duelist takes the place of the team's last duelist.
        public async Task ChangeTeamDuelist(Competitor team, Duelist duelist)
        {
            // Captured before the add, so the leaving duelist is the last one before the newcomer
            // joins.
            var leaving = team.Duelist.Last();
            await AddDuelistToTeam(team, duelist);
            await RemoveDuelist(leaving);
        }

        public Task RemoveDuelistFromTeam(Competitor team) => RemoveDuelist(team.Duelist.Last());

        private async Task RemoveDuelist(Duelist duelist)
        {
            await _tournamentService.RemoveRegisterDuelist(duelist);
            await Notify(ReRenderPage);
        }

        public async Task RemoveRank(Rank rank)
        {
            // The round's first team stands for the whole round: every team with that Rank is
            // removed. Rank 0 is never removed.
            await _tournamentService.RemoveRound(rank.Competitors[0]);
            await Notify(ReRenderPage);
        }

        public async Task RemoveRegisterDuelists(IEnumerable<int> duelistIds)
        {
            // Only registered duelists are matched, so the ids of round copies have no effect.
            foreach (var duelist in RegisterDuelistsOfCurrentRank.Where(d => duelistIds.Contains(d.Id)))
            {
                await _tournamentService.RemoveRegisterDuelist(duelist);
            }
            await Notify(RegisterDuelistWithoutTeam);
        }

        // Every duelist's points over all the rounds, the highest first.
        public List<Duelist> GetFinalRanking()
        {
            var played = new List<Duelist>();
            for (var rank = CurrentRankForAdmin; rank != null; rank = rank.Previous)
            {
                played.AddRange(rank.Competitors.SelectMany(c => c.Duelist));
            }
            // Grouped by Name, so a duelist's copies across the rounds add up: 2 in round 1 and 3
            // in round 2 give 5. Two duelists sharing a name are merged.
            return played.GroupBy(d => d.Name).Select(g => new Duelist { Name = g.Key, Score = g.Sum(d => d.Score) }).OrderByDescending(d => d.Score).ToList();
        }

        // The final tally: each registered duelist keeps its points over all the rounds, and the tournament ends.
        public async Task ConvertFinalRanking()
        {
            var ranking = GetFinalRanking();
            foreach (var duelist in RegisterDuelistsOfCurrentRank)
            {
                // A duelist whose name has no ranking entry gets 0.
                duelist.Score = ranking.Find(d => d.Name == duelist.Name)?.Score ?? 0;
                await _tournamentService.EditDuelist(duelist);
            }
            _tournament.IsFinished = true;
            await _tournamentService.EditTournaments(_tournament);
            await Notify(ReRenderPage);
        }

        public void Dispose() => _hub?.DisposeAsync();
    }
}
