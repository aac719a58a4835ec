using InterfaceService.Services;
using Majorsoft.Blazor.Components.Modal;
using YGOVN2.Shared;

namespace SharedTournament
{
    // The tournament details' dialogs (adding players, pairing, bye, challenge, withdrawing) and votes.
    public partial class TournamentBracket
    {
        private ModalDialog ModalAddPlayers;
        private ModalDialog ModalRandom;
        private ModalDialog ModalRandomRank0;
        private ModalDialog ModalRank0Duelist;
        private ModalDialog ModalChallenge;
        private ModalDialog ModalRemoveUser;
        private ModalDialog ModalFreeRemoveUser;

        private AutoComplete autoCompleteRef;
        public RegisterTournamentModel inviteData = new RegisterTournamentModel();
        public List<CustomUser> Users = new List<CustomUser>();
        public List<string> valueUserIds = new List<string>();

        public bool IsRandoming;
        public bool IsCompletedRandom;
        public bool IsManyAlgorithm;
        // The round the next one is paired from: the last one.
        public int RoundId;
        // The duelists the bye and the first turn are drawn from.
        public List<Duelist> Duelists = new List<Duelist>();

        public Duelist selectedPlayer;
        public Duelist selectedOpponent;
        // The registered duelist the bye is given to.
        public Duelist SelectedDuelist0;

        public bool IsLoadingVote;

        public int GetIntValue(TournamentDuelType type) => type.GetIntValue();

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                // The users load once, after the first render; StateHasChanged is needed because a
                // render does not follow OnAfterRenderAsync by itself.
                Users = await _tournamentService.GetUsers();
                StateHasChanged();
            }
        }

        // Picking players opens the dialog that adds them to the tournament.
        public async Task ChangeValue(List<string> userIds)
        {
            valueUserIds = userIds;
            await ModalAddPlayers.Open();
        }

        // The picked players join the tournament in teams of the tournament type's size, in the order picked.
        public async Task AddListUserToTeam()
        {
            // Chunk rejects a size below 1, hence the floor of 1. With 5 players and 2 per team:
            // teams of 2, 2 and 1, the last one short.
            foreach (var team in valueUserIds.Chunk(Math.Max(1, TournamentType.UserPerTeam)))
            {
                await _tournamentService.RegisterTeam(currentItem.Id, team.ToList());
            }
            // Cleared before closing, so the next pick starts from no players.
            valueUserIds = new List<string>();
            await ModalAddPlayers.Close();
            await GetData();
        }

        public async Task RegenForm()
        {
            IsCompletedRandom = false;
            await ModalRandomRank0.Open();
        }

        public async Task AutoGenerateBracket(bool isManyAlgorithm)
        {
            IsManyAlgorithm = isManyAlgorithm;
            IsCompletedRandom = false;
            // DefaultIfEmpty keeps Max from throwing when there are no rounds yet: then RoundId is
            // 0.
            RoundId = ListRound.DefaultIfEmpty(0).Max();
            await ModalRandom.Open();
        }

        public Task AutoGenerateFromRank() => AutoGenerateFromRank(RoundId);

        // The round after roundId (the last; the registered teams make the first), the teams ranked by their points.
        public Task AutoGenerateFromRank(int roundId) => Generate(Up1Rank);

        // The next round, the teams ranked by their duelists' wins, crossed between the halves.
        public Task AutoGenerateFromDuelistPerWin(int roundId) => Generate(async () =>
        {
            await _tournamentService.Up1RankSwissRoundRobinCross(currentItem);
            await GetData();
        });

        // The first round drawn at random, then who gets the bye and who starts.
        public async Task AutoGenerateRandomFromRank()
        {
            await Generate(Up1RankSwissRoundRobinRandom);
            // Taken after the pairing, so only the duelists whose team is still registered can get
            // the bye or start.
            Duelists = DuelList.Where(d => TeamList.Exists(c => c.Id == d.CompetitorId && c.CompetitorStatusID == (int)CompetitorStatus.Registered)).ToList();
            // The competitor Ids here are the duelists' user ids, not team ids.
            currentItem.CompetitorsList = Duelists.Select(d => new TournamentCompetitor { Id = d.CustomUserId, CustomUser = d.CustomUser }).ToList();
            await ModalRandomRank0.Close();
            await ModalRank0Duelist.Open();
        }

        private async Task Generate(Func<Task> pair)
        {
            IsRandoming = true;
            await pair();
            IsRandoming = false;
            // Set only once the pairing has finished.
            IsCompletedRandom = true;
        }

        // Marks the team the winner of its match and counts the win for the duelist.
        public async Task SetWinner(Competitor team, int round, Duelist duelist)
        {
            // The duelist's point is saved before the team is marked as the winner.
            await IncreaseDuelistPoint(duelist);
            CurrentSelectedTeam = team;
            CurrentSelectedTeam.IsWin = true;
            await EditCurrentSelectTeam();
        }

        public async Task RemoveUser0(Duelist duelist)
        {
            SelectedDuelist0 = duelist;
            await ModalFreeRemoveUser.Open();
        }

        // The challenge: the duelist against the opposing team's duelist at the same place in the match.
        public async Task OpenChallenge(Duelist duelist, List<Duelist> team, List<Duelist> opponents)
        {
            selectedPlayer = duelist;
            // Same index in both teams: the third duelist (index 2) meets opponents[2]. A duelist
            // not in the team (-1) or a shorter opposing team gives no opponent.
            selectedOpponent = opponents.ElementAtOrDefault(team.IndexOf(duelist));
            await ModalChallenge.Open();
        }

        // The bye: the duelist leaves the team.
        public async Task RemoveUserWin()
        {
            await RemoveRegisterDuelist(SelectedDuelist0);
            await ModalFreeRemoveUser.Close();
        }

        // The signed-in user withdraws from the tournament.
        public async Task RemoveUser()
        {
            // Only a duelist of the user's registered team (rank 0) withdraws; if there is none,
            // the dialog just closes.
            var duelist = DuelList.Find(d => d.CustomUserId == User.Id && TeamList.Exists(c => c.Id == d.CompetitorId && c.Rank == 0));
            if (duelist != null)
            {
                await RemoveRegisterDuelist(duelist);
            }
            await ModalRemoveUser.Close();
        }

        public async Task VoteButton(Competitor team, int topVote)
        {
            IsLoadingVote = true;
            // A vote by the user at this top already exists, so the click takes it back instead of
            // adding one.
            if (team.Votes.Any(vote => vote.CustomUserId == User?.Id && vote.TopId == topVote))
            {
                await CancelVote(topVote, team.Id);
            }
            else
            {
                await RegisterVote(topVote, team.Id);
            }
            await GetData();
            // The vote stays loading until the data has been reloaded.
            IsLoadingVote = false;
        }
    }
}
