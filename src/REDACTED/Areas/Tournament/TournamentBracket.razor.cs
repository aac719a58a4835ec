/*
 * Code-behind for a Blazor component that displays and administers one tournament's bracket.
 * GetData loads the tournament's competitors and duelists by id from the tournament service. It
 * then derives the bracket size and round count, and rebuilds the standings grid for Swiss or
 * Elimination formats. Most handlers that change data first clear the entity's navigation
 * properties, send it to the service, and then call GetData, which replaces the lists instead of
 * patching them. The vote and duelist-point handlers are the exception: they update the objects
 * already in memory. The team handlers keep their target in CurrentSelectedTeam or
 * CurrentSelectedTeam0 between opening a modal dialog and confirming, and every dialog field must
 * be set before its open or close handler runs.
 */
#pragma warning disable 1591

namespace SharedTournament
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    using Majorsoft.Blazor.Components.Loading;
    using Majorsoft.Blazor.Components.Modal;
    using Microsoft.AspNetCore.Components;
    using Microsoft.AspNetCore.Components.Web;
    using Radzen;
    using Radzen.Blazor;


    using YGOVN2.Shared;

    using InterfaceService.Services;
    using Microsoft.AspNetCore.Components.Forms;

    using InterfaceService;
    public partial class TournamentBracket : ComponentBase
    {
        [Inject]
        private NavigationManager NavigationManager { get; set; }

        [Inject]
        private ITournamentService _tournamentService { get; set; }

        [Inject]
        private IImageService _imageService { get; set; }

        public Competitor firstTeam = new Competitor();
        public Competitor secondTeam = new Competitor();

        public List<Competitor> TeamList = new List<Competitor>();
        public List<Competitor> registeredTeams = new List<Competitor>();
        public List<Duelist> DuelList = new List<Duelist>();
        public List<DuelistDataGrid> DuelistDataGridList = new List<DuelistDataGrid>();
        public List<VoteView> VoteViews = new List<VoteView>();

        /// <summary>
        /// The knockout bracket size. GetData sets it to the smallest power of two that is at least
        /// the number of Rank 0 competitors, and never less than 2.
        /// </summary>
        public int TotalPlayer = 0;

        /// <summary>
        /// For KO this is the number of rounds in a bracket of TotalPlayer slots; for Swiss and
        /// Elimination it is the count of distinct nonzero ranks. Other duel types keep whatever
        /// value GetData last set.
        /// </summary>
        public int Round;
        public RegisterTournamentModel RegisterModel = new RegisterTournamentModel();
        [Parameter]
        public string gameplay { get; set; }
        [Parameter]
        public string slug { get; set; }
        [Parameter]
        public int id { get; set; }
        [Parameter]
        public Tournaments currentItem { get; set; } = new Tournaments();
        [Parameter]
        public TournamentsType TournamentType { get; set; } = new TournamentsType();
        [Parameter]
        public CustomUser User { get; set; } = new CustomUser();
        public Competitor CurrentSelectedTeam = new Competitor();
        public Competitor CurrentSelectedTeam0 = new Competitor();
        /// <summary>
        /// Display settings shared by the modal dialogs; none of them changes in this code.
        /// </summary>
        private double _overlayOpacity = 0.3;
        private double _modalWidth = 800d;
        private bool _modalCloseOnClick = true;
        private bool _modalCloseOnEsc = true;
        private bool _modalFocus = true;
        private bool _modalCentered = true;
        private bool _modalShowClose = true;

        private ModalDialog _dialogEdit;
        private ModalDialog _dialogDelete;
        private ModalDialog _dialogDeleteTeam0;
        private ModalDialog _dialogEditTeam0;
        private ModalDialog _dialogVoteModal;
        private ModalDialog _dialogQrCode;
        /// <summary>
        /// True only when every loaded competitor still has Rank 0, which also includes an empty
        /// TeamList.
        /// </summary>
        public bool IsAllowRemoveRank0 {
            get
            {
                return !TeamList.Exists(c => c.Rank != 0);
            }
        }

        public bool IsLoading;
        public bool IsLoadingModal;
        [Parameter]
        public bool IsMetaDuelist { get; set; }
        /// <summary>
        /// Recomputed by GetData only for Swiss and Elimination tournaments; for other types it
        /// keeps its previous value.
        /// </summary>
        public bool HasRank;
        public string QrCodeText;
        /// <summary>
        /// The QR text is rebuilt before the dialog opens, so it reflects the current
        /// CanSubmitDeckFromQrCode flag. The first render makes the dialog show the new text.
        /// </summary>
        public async Task OpenQrCode()
        {
            GetQrCode();
            this.StateHasChanged();
            await _dialogQrCode.Open();
            this.StateHasChanged();
        }
        public void GetQrCode() {
            // Turns the current page address into the submit-deck address by swapping the path
            // segment; for example, .../tournament/details/5 becomes
            // .../tournament/submit-deck/5?FromQrCode=true when QR submission is allowed. If the
            // segment is absent, only the query is appended.
            var uri = new Uri(NavigationManager.Uri.Replace("/tournament/details/", "/tournament/submit-deck/") + (currentItem.CanSubmitDeckFromQrCode ? "?FromQrCode=true" : string.Empty));
            Console.WriteLine(uri);
            // When the host fails the IsNotMobile check, every occurrence of the host string in
            // the absolute URI is replaced with the fixed main-portal host.
            if (!uri.Host.IsNotMobile()) {
                uri = new Uri(uri.AbsoluteUri.Replace(uri.Host, "main-portal.example"));
            }
            // This swap only changes something if the URI contains the main-portal host, for
            // example after the rewrite above.
            QrCodeText = IsMetaDuelist ? uri.AbsoluteUri.Replace("main-portal.example", "partner-portal.example") : uri.AbsoluteUri;
            Console.WriteLine(QrCodeText);
        }
        public async Task CloseQrCode()
        {
            await _dialogQrCode.Close();
            this.StateHasChanged();
        }
        /// <summary>
        /// The dialog opens before the competitor is stored, and RemoveRegisterTeam0 acts on
        /// whichever competitor was stored last.
        /// </summary>
        public async Task RemoveRegisterTeam(Competitor competitor)
        {
            await _dialogDeleteTeam0.Open();
            CurrentSelectedTeam0 = competitor;
        }
        public async Task CloseRemoveRegisterTeam()
        {
            await _dialogDeleteTeam0.Close();
        }
        /// <summary>
        /// Clearing the navigation references sends the service only the competitor's own fields.
        /// The object is shared with TeamList, but GetData replaces that list afterwards.
        /// </summary>
        public async Task RemoveRegisterTeam0()
        {
            CurrentSelectedTeam0.Tournaments = null;
            CurrentSelectedTeam0.Duelist = null;
            await _tournamentService.RemoveRegisterTeam(CurrentSelectedTeam0);
            await CloseRemoveRegisterTeam();
            await GetData();
        }
        public async Task EditRegisterTeam(Competitor competitor)
        {
            await _dialogEditTeam0.Open();
            CurrentSelectedTeam0 = competitor;
        }
        public async Task CloseEditRegisterTeam()
        {
            await _dialogEditTeam0.Close();
        }


        /// <summary>
        /// Invoked from the edit dialog; it strips the duelist's related objects, removes the
        /// duelist, closes that dialog, and reloads.
        /// </summary>
        public async Task RemoveRegisterDuelist(Duelist duelist)
        {
            duelist.Tournaments = null;
            duelist.Deck = null;
            duelist.Competitor = null;
            duelist.CustomUser = null;
            await _tournamentService.RemoveRegisterDuelist(duelist);
            await CloseEditRegisterTeam();
            await GetData();
        }
        /// <summary>
        /// Task.Delay yields so the render queued by StateHasChanged can happen before the service
        /// call. Find takes the first competitor with the given rank, and only that competitor is
        /// passed to RemoveRound. If no competitor has that rank, nothing is sent and nothing is
        /// reloaded.
        /// </summary>
        public async Task RemoveRank(int rank)
        {
            await Task.Delay(1);
            this.StateHasChanged();
            var roundTeam = TeamList.Find(c => c.Rank == rank);
            if (roundTeam != null)
            {
                await _tournamentService.RemoveRound(roundTeam);
                await GetData();
            }
        }
        /// <summary>
        /// Asks the service to advance the tournament by one rank using the tournament's own fields
        /// only. The two methods below follow the same steps and differ only in the service method
        /// they call.
        /// </summary>
        public async Task Up1Rank()
        {
            await Task.Delay(1);
            this.StateHasChanged();
            currentItem.Duelist = null;
            currentItem.Competitor = null;
            currentItem.CustomUser = null;
            currentItem.TournamentsType = null;
            await _tournamentService.Up1RankSwissRoundRobin(currentItem);
            await GetData();

        }
        public async Task Up1RankSwissRoundRobinRandom()
        {
            await Task.Delay(1);
            this.StateHasChanged();
            currentItem.Duelist = null;
            currentItem.Competitor = null;
            currentItem.CustomUser = null;
            currentItem.TournamentsType = null;
            await _tournamentService.Up1RankSwissRoundRobinRandom(currentItem);
            await GetData();

        }
        public async Task Up1RankEliminationRandom()
        {
            await Task.Delay(1);
            this.StateHasChanged();
            currentItem.Duelist = null;
            currentItem.Competitor = null;
            currentItem.CustomUser = null;
            currentItem.TournamentsType = null;
            await _tournamentService.Up1RankEliminationRandom(currentItem);
            await GetData();

        }
        public async Task OpenVoteModal()
        {
            await _dialogVoteModal.Open();
            await GetVoteData();
        }
        public async Task CloseVoteModal()
        {
            await _dialogVoteModal.Close();
        }
        /// <summary>
        /// Guid.Parse throws when User or its Id is null, or when the Id is not a GUID. This method
        /// queries by the id parameter, while the vote calls below use currentItem.Id.
        /// </summary>
        public async Task GetVoteData()
        {
            IsLoadingModal = true;
            this.StateHasChanged();
            VoteViews = await _tournamentService.GetVote(new VoteViewRequest
            {
                TournamentId = id,
                UserId = Guid.Parse(User?.Id),
            });
            IsLoadingModal = false;
            this.StateHasChanged();

        }
        /// <summary>
        /// After the service records the vote, the local VoteViews list is updated instead of
        /// reloaded. A missing tier gets a new VoteView holding just this competitor; otherwise the
        /// id is appended. No local duplicate check is made, so the same id can appear twice in a
        /// tier.
        /// </summary>
        public async Task RegisterVote(int topVote, int competitorId)
        {
            await Task.Delay(0);
            this.StateHasChanged();
            await _tournamentService.RegisterVote(new VoteRequest
            {
                CompetitorId = competitorId,
                TopVote = topVote,
                TournamentId = currentItem.Id,
                UserId = Guid.Parse(User?.Id)
            });
            var temp = VoteViews.Find(c => c.TopVote == topVote);

            if (temp == null)
            {
                VoteViews.Add(new VoteView
                {
                    TopVote = topVote,
                    CompetitorIds = new List<int>
                    {
                        competitorId
                    }
                });
            }
            else {
                if (temp.CompetitorIds == null)
                {
                    temp.CompetitorIds = new List<int>();
                }
                temp.CompetitorIds.Add(competitorId);
            }

            await Task.Delay(0);
            this.StateHasChanged();

        }
        /// <summary>
        /// Mirrors the cancellation locally. List.Remove drops only the first matching id and does
        /// nothing if the id is absent; a tier with no VoteView is ignored.
        /// </summary>
        public async Task CancelVote(int topVote, int competitorId)
        {
            await Task.Delay(0);
            this.StateHasChanged();
            await _tournamentService.CancelVote(new VoteRequest
            {
                CompetitorId = competitorId,
                TopVote = topVote,
                TournamentId = currentItem.Id,
                UserId = Guid.Parse(User?.Id)
            });
            var temp = VoteViews.Find(c => c.TopVote == topVote);

            if (temp != null)
            {
                if (temp.CompetitorIds == null)
                {
                    temp.CompetitorIds = new List<int>();
                }
                temp.CompetitorIds.Remove(competitorId);
            }

            await Task.Delay(0);
            this.StateHasChanged();
        }
        /// <summary>
        /// Distinct nonzero ranks in descending order, for example ranks 0,0,1,1,2,2 give [2,1].
        /// GetData fills it only for Swiss and Elimination.
        /// </summary>
        public List<int> ListRound = new List<int>();

        /// <summary>
        /// Stores the initial parameter values in the underscore properties, which
        /// OnParametersSetAsync compares against the current parameters.
        /// </summary>
        protected override async Task OnInitializedAsync() 
        {
            _currentItem = currentItem;
            _TournamentType = TournamentType;
            _gameplay = gameplay;
            _User = User;
            _slug = slug;
            _id = id;
            await GetData();
        }

        [Parameter]
        public Tournaments _currentItem { get; set; } = new Tournaments();
        [Parameter]
        public TournamentsType _TournamentType { get; set; } = new TournamentsType();
        [Parameter]
        public string _gameplay { get; set; }
        [Parameter]
        public CustomUser _User { get; set; } = new CustomUser();
        [Parameter]
        public string _slug { get; set; }
        [Parameter]
        public int _id { get; set; }
        protected override async Task OnParametersSetAsync()
        {

            // On the first pass after initialization every snapshot equals its parameter, so there
            // is no second load. A later change to any compared parameter triggers a reload. If
            // User or a snapshot is null, the Id access throws.
            if (_currentItem.Id != currentItem.Id || _TournamentType.Id != TournamentType.Id || _gameplay != gameplay || _User.Id != User.Id || _slug != slug || _id != id)
            {
                await GetData();
            }
        }
        /// <summary>
        /// Flips NotSubmitDeck and saves the tournament without its related objects. GetData also
        /// sets IsLoading to false, so the final assignment only confirms that state.
        /// </summary>
        public async Task OpenCloseDeckSubmission()
        {
            IsLoading = true;
            await Task.Delay(1);
            if (currentItem.NotSubmitDeck)
            {
                currentItem.NotSubmitDeck = false;
            }
            else
            {
                currentItem.NotSubmitDeck = true;
            }
            currentItem.Competitor = null;
            currentItem.CustomUser = null;
            currentItem.Duelist = null;
            currentItem.TournamentsType = null;
            await _tournamentService.EditTournaments(currentItem);
            await GetData();
            IsLoading = false;
            await Task.Delay(1);
        }
        /// <summary>
        /// RegisterModel is a shared field, refilled with the current user and tournament ids
        /// before each bracket-wide fill or clear.
        /// </summary>
        public async Task RandomFillDuelistToBracket()
        {
            await Task.Delay(1);
            this.StateHasChanged();
            RegisterModel.CustomUserId = User.Id;
            RegisterModel.TournamentId = currentItem.Id;
            await _tournamentService.RandomFillDuelistToBracket(RegisterModel);
            await GetData();
            this.StateHasChanged();

        }
        public async Task RemoveAllDuelistFromBracket()
        {
            await Task.Delay(1);
            this.StateHasChanged();
            RegisterModel.CustomUserId = User.Id;
            RegisterModel.TournamentId = currentItem.Id;
            await _tournamentService.RemoveAllDuelistFromBracket(RegisterModel);
            await GetData();
            this.StateHasChanged();

        }
        /// <summary>
        /// Opens registration by saving IsRegister as true; CloseRegisterTournament below is
        /// identical except that it sets false.
        /// </summary>
        public async Task OpenRegisterTournament()
        {
            await Task.Delay(1);
            this.StateHasChanged();

            currentItem.IsRegister = true;
            currentItem.Competitor = null;
            currentItem.CustomUser = null;
            currentItem.Duelist = null;
            currentItem.TournamentsType = null;
            await _tournamentService.EditTournaments(currentItem);
            await GetData();
            this.StateHasChanged();

        }
        public async Task CloseRegisterTournament()
        {
            await Task.Delay(1);
            this.StateHasChanged();

            currentItem.IsRegister = false;
            currentItem.Competitor = null;
            currentItem.CustomUser = null;
            currentItem.Duelist = null;
            currentItem.TournamentsType = null;
            await _tournamentService.EditTournaments(currentItem);
            await GetData();
            this.StateHasChanged();

        }
        /// <summary>
        /// The central reload that nearly every changing handler ends with. IsLoading brackets the
        /// service call so the markup can show progress.
        /// </summary>
        public async Task GetData()
        {
            IsLoading = true;
            this.StateHasChanged();
            var tempData = await _tournamentService.GetTournamentTeamAndDuelistModel(id);
            this.TeamList = tempData.Competitor.ToList();
            this.DuelList = tempData.Duelist.ToList();
            // Example: five Rank 0 competitors give GetMaxTeam(5) = 8. For KO, CalculateRound(8)
            // then gives 3 rounds.
            TotalPlayer = this.GetMaxTeam(this.TeamList.Count(c => c.Rank == 0));
            if (currentItem.TournamentDuelTypeId == TournamentDuelType.KO.GetIntValue())
            {
                Round = CalculateRound(TotalPlayer);
            }
            if (currentItem.TournamentDuelTypeId == TournamentDuelType.SwissRoundRobin.GetIntValue() || currentItem.TournamentDuelTypeId == TournamentDuelType.Elimination.GetIntValue())
            {
                // Rank 0 is excluded, so Round counts only the ranks that have been reached.
                // HasRank below is false when every competitor is still at Rank 0.
                ListRound = TeamList.Where(c => c.Rank != 0).Select(c => c.Rank).Distinct().OrderByDescending(c => c).ToList();
                Round = this.ListRound.Count;
                DuelistDataGridList = CalculateSwissTournamentPoint.GetDuelistDataGrids(DuelList, TeamList);
                HasRank = TeamList.Exists(c => c.Rank != 0);
            }
            // Runs on every load so the QR text stays current even if the dialog is never opened.
            GetQrCode();
            IsLoading = false;
            this.StateHasChanged();
        }
        /// <summary>
        /// The service call must come before CancelEditDialog, because that call replaces
        /// CurrentSelectedTeam with a new empty Competitor. Both dialogs are closed so the method
        /// can be confirmed from either one.
        /// </summary>
        public async Task UpgradeRank()
        {
            IsLoadingModal = true;
            await Task.Delay(1);
            this.StateHasChanged();
            CurrentSelectedTeam.Duelist = null;
            CurrentSelectedTeam.Tournaments = null;
            await _tournamentService.UpgradeRankCompetitor(CurrentSelectedTeam);
            await CancelEditDialog();
            await CancelDeleteDialog();
            await GetData();
            IsLoadingModal = false;
            this.StateHasChanged();

        }
        /// <summary>
        /// Same order as UpgradeRank: delete, close both dialogs (which resets the selection), then
        /// reload.
        /// </summary>
        public async Task RemoveTeam()
        {
            IsLoadingModal = true;
            await Task.Delay(1);
            this.StateHasChanged();
            CurrentSelectedTeam.Duelist = null;
            CurrentSelectedTeam.Tournaments = null;
            await _tournamentService.DeleteCompetitor(CurrentSelectedTeam);
            await CancelEditDialog();
            await CancelDeleteDialog();
            await GetData();
            IsLoadingModal = false;
            this.StateHasChanged();
        }
        /// <summary>
        /// Clears IsFreeWin and IsTie. EditFreeWin and EditTie each clear the other two flags, so
        /// at most one of the win, free-win and tie flags is left set. None of the three closes the
        /// edit dialog.
        /// </summary>
        public async Task EditCurrentSelectTeam()
        {
            IsLoadingModal = true;
            await Task.Delay(1);
            this.StateHasChanged();
            CurrentSelectedTeam.IsFreeWin = false;
            CurrentSelectedTeam.IsTie = false;
            CurrentSelectedTeam.Duelist = null;
            CurrentSelectedTeam.Tournaments = null;
            await _tournamentService.EditCompetitor(CurrentSelectedTeam);
            await GetData();
            IsLoadingModal = false;
            this.StateHasChanged();
        }
        public async Task EditFreeWin()
        {
            IsLoadingModal = true;
            await Task.Delay(1);
            this.StateHasChanged();
            CurrentSelectedTeam.IsWin = false;
            CurrentSelectedTeam.IsTie = false;
            CurrentSelectedTeam.Duelist = null;
            CurrentSelectedTeam.Tournaments = null;
            await _tournamentService.EditCompetitor(CurrentSelectedTeam);
            await GetData();
            IsLoadingModal = false;
            this.StateHasChanged();
        }
        public async Task EditTie()
        {
            IsLoadingModal = true;
            await Task.Delay(1);
            this.StateHasChanged();
            CurrentSelectedTeam.IsWin = false;
            CurrentSelectedTeam.IsFreeWin = false;
            CurrentSelectedTeam.Duelist = null;
            CurrentSelectedTeam.Tournaments = null;
            await _tournamentService.EditCompetitor(CurrentSelectedTeam);
            await GetData();
            IsLoadingModal = false;
            this.StateHasChanged();
        }
        /// <summary>
        /// Stores the TeamList instance itself, not a copy, so edits made in the dialog change the
        /// loaded competitor until GetData replaces it.
        /// </summary>
        public async Task OpenEditCurrentTeam(Competitor Team)
        {
            CurrentSelectedTeam = Team;
            this.StateHasChanged();
            await _dialogEdit.Open();
        }
        /// <summary>
        /// Resetting to a new Competitor keeps later handlers from acting on the previously
        /// selected team.
        /// </summary>
        public async Task CancelEditDialog()
        {
            CurrentSelectedTeam = new Competitor();
            await _dialogEdit.Close();
        }
        public async Task CancelDeleteDialog()
        {
            await _dialogDelete.Close();
        }
        public async Task OpenDeleteDialog()
        {
            await _dialogDelete.Open();
        }
        /// <summary>
        /// Detaches the related objects only for the service call and restores them afterwards, so
        /// the rendered duelist keeps its links without a GetData reload. If EditDuelist throws,
        /// the win count is already incremented and the references stay null.
        /// </summary>
        public async Task IncreaseDuelistPoint(Duelist Duelist)
        {
            var tempCompetitor = Duelist.Competitor;
            var tempCustomUser = Duelist.CustomUser;
            var tempDeck = Duelist.Deck;
            var tempTournaments = Duelist.Tournaments;

            Duelist.Competitor = null;
            Duelist.CustomUser = null;
            Duelist.Deck = null;
            Duelist.Tournaments = null;

            Duelist.NumberOfWinMatch++;
            await _tournamentService.EditDuelist(Duelist);

            Duelist.Competitor = tempCompetitor;
            Duelist.CustomUser = tempCustomUser;
            Duelist.Deck = tempDeck;
            Duelist.Tournaments = tempTournaments;
            this.StateHasChanged();
        }
        /// <summary>
        /// Same steps as IncreaseDuelistPoint with a decrement. Nothing stops NumberOfWinMatch from
        /// going below zero.
        /// </summary>
        public async Task DecreaseDuelistPoint(Duelist Duelist)
        {
            var tempCompetitor = Duelist.Competitor;
            var tempCustomUser = Duelist.CustomUser;
            var tempDeck = Duelist.Deck;
            var tempTournaments = Duelist.Tournaments;

            Duelist.Competitor = null;
            Duelist.CustomUser = null;
            Duelist.Deck = null;
            Duelist.Tournaments = null;

            Duelist.NumberOfWinMatch--;
            await _tournamentService.EditDuelist(Duelist);

            Duelist.Competitor = tempCompetitor;
            Duelist.CustomUser = tempCustomUser;
            Duelist.Deck = tempDeck;
            Duelist.Tournaments = tempTournaments;
            this.StateHasChanged();
        }
        /// <summary>
        /// Returns the smallest power of two that is at least MaxTeam, with a minimum of 2. Tracing
        /// 5: 2 becomes 4, then 8, which exceeds 5, so the result is 8. For 8 the loop reaches 8
        /// and the equality check returns it. For 0, 1 or 2 the result is 2.
        /// </summary>
        public int GetMaxTeam(int MaxTeam)
        {
            var TeamNumber = 2;
            while (TeamNumber <= MaxTeam)
            {
                if (TeamNumber == MaxTeam)
                {
                    return TeamNumber;
                }
                else
                {
                    TeamNumber = TeamNumber * 2;
                    if (TeamNumber > MaxTeam)
                    {
                        return TeamNumber;
                    }
                }

            }
            return 2;
        }
        /// <summary>
        /// Counts how many halvings bring Team down to 1, which is log2 for the powers of two that
        /// GetMaxTeam produces; 16 gives 4. Any Team of 2 or less returns 1. For a value that is
        /// not a power of two the result is floored, since integer division makes 6 go to 3, then
        /// 1, giving 2.
        /// </summary>
        public int CalculateRound(int Team)
        {
            var calculatedRound = 0;
            if (Team <= 2)
            {
                return 1;
            }
            else
            {
                do
                {
                    Team = Team / 2;
                    calculatedRound++;
                } while (Team != 1);
                return calculatedRound;
            }
        }
    }
}
