/*
 * Connects the drome page to the shared IDromeService. On start it subscribes to the service's
 * Changed and Opened events and decides from the user's roles whether the page shows mod tools,
 * and Dispose removes both handlers. The select handlers record a team and duelist choice, which
 * OnValidateModalClicked hands to Register along with the organizer code. Most other handlers
 * forward to the service, which reloads its data and raises Changed, and the page then renders
 * again through InvokeAsync.
 */
using Client.Components;
using Client.Services;
using Majorsoft.Blazor.Components.Loading;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.JSInterop;
using YGOVN2.Shared;

namespace SharedTournament
{
    // The drome page's state, dialogs and handlers.
    public partial class TournamentBracket : IDisposable
    {
        // The roles of the users who run the drome.
        private static readonly string[] ModRoles = { "Administrator", "admin", "Moderator", "Tournament-Admin", "Tournament-Mod" };

        /// <summary>
        /// Starts as a non-mod user so the page can render before the authentication state arrives;
        /// OnInitializedAsync replaces it.
        /// </summary>
        private Auth auth = new Auth(new ApplicationContext(new ApplicationUser(false)));
        private ConvertFromFinalRankingToBeforeResponse ConvertFromFinalRankingToBeforeResponse;
        private Modal RegisterValidateModal, CreateTournamentModal, EditTeamModal, EditDuelistModal, EditBracketModal, DuelistUnregisterModal;
        private LoadingButton addTeamDuelistButton, changeDuelist1Button, removeTeamDuelistButton;
        private TournamentBracket<Competitor> CurrentTournamentTree;
        private string messageNoti;
        private string passwordMod;
        private string CreateTournamentNameParameter;
        /// <summary>
        /// A date on or before today lets the new tournament load as the current one, since
        /// CurrentTournament needs such a date; a later date leaves it open for registration.
        /// </summary>
        private DateTime CreateTournamentDateTimeParameter = DateTime.Today;
        private bool auto;
        private Competitor selectedTeam;
        /// <summary>
        /// Zero means no listed duelist: with a team chosen and no listed duelist of this id,
        /// Register adds the user to the team as a new duelist.
        /// </summary>
        private int selectedDuelistId;

        [CascadingParameter] private Task<AuthenticationState> AuthenticationState { get; set; }
        [Inject] private IJSRuntime JS { get; set; }

        /// <summary>
        /// Null when no team is being edited or the team is a registration, because the service
        /// sets Parent only on teams placed in a round.
        /// </summary>
        private Rank CurrentEditRank => dromeService.CompetitorEdit?.Parent;

        // The team whose duelists the Edit Duelist dialog shows.
        private Competitor firstTeamEdit => dromeService.CompetitorEdit;

        protected override async Task OnInitializedAsync()
        {
            // Both subscriptions are undone in Dispose; the scoped service lives for the whole
            // circuit, so a handler left behind would keep re-rendering a closed page.
            dromeService.Changed += Rerender;
            dromeService.Opened += OpenDialog;
            var user = (await AuthenticationState).User;
            auth = new Auth(new ApplicationContext(new ApplicationUser(ModRoles.Any(user.IsInRole))));
        }

        /// <summary>
        /// Changed can be raised from the hub connection's callbacks, off the renderer's context;
        /// InvokeAsync moves StateHasChanged back onto it.
        /// </summary>
        private Task Rerender() => InvokeAsync(StateHasChanged);

        // The service's open calls and the tree lead to the page's dialogs (the service's own dialogs open themselves).
        private void OpenDialog(string dialog, Competitor team)
        {
            // Matches on nameof of the interface's calls, so the names stay in step if a call is
            // renamed; any other dialog name gives null and is ignored.
            var modal = dialog == nameof(IDromeService.OpenEditCurrentTeam) ? EditTeamModal : dialog == nameof(IDromeService.OpenEditBracket) ? EditBracketModal : null;
            if (modal != null)
            {
                _ = InvokeAsync(modal.Open);
            }
        }

        // A one-round tree of the teams given.
        private Rank rank(Competitor[] competitors) => new Rank { Round = 1, Competitors = competitors.ToList() };

        private Task OpenCreateTournamentModal() => CreateTournamentModal.Open();

        private async Task OnCreateTournamentModalClicked(string name)
        {
            await dromeService.CreateTournament(name, CreateTournamentDateTimeParameter, auto);
            await CreateTournamentModal.Close();
        }

        private Task ShowRegisterValidateModal(string message)
        {
            messageNoti = string.IsNullOrEmpty(message) ? "Chọn đội và đấu thủ của bạn, hoặc Xem Giải, rồi nhập mã số ban tổ chức." : message;
            return RegisterValidateModal.Open();
        }

        /// <summary>
        /// Choosing a team clears the duelist choice, so Register adds the user to this team
        /// instead of confirming a listed duelist.
        /// </summary>
        private void OnTeamSelectChanged(ChangeEventArgs e, Competitor team) => (selectedTeam, selectedDuelistId) = (team, 0);

        private void OnDuelistSelectChanged(ChangeEventArgs e, int duelistId, Competitor team) => (selectedTeam, selectedDuelistId) = (team, duelistId);

        private void OnLookMatchesSelectChanged(ChangeEventArgs e) => (selectedTeam, selectedDuelistId) = (null, 0);

        private async Task OnValidateModalClicked()
        {
            // Register returns false only when the organizer code does not match, so this message
            // covers that one case, and the dialog stays open for another try.
            if (await dromeService.Register(selectedTeam, selectedDuelistId, passwordMod))
            {
                await RegisterValidateModal.Close();
            }
            else
            {
                messageNoti = "Mã số ban tổ chức không đúng.";
            }
        }

        private Task ReloadTournamentTable() => dromeService.InitAllTournamentData();

        private Task ChangeStatusModal() => ReloadTournamentTable();

        private Task RemoveDuelistFromTeam(Competitor team) => dromeService.RemoveDuelistFromTeam(team);

        // Closes a dialog; its loading buttons end their loading by themselves when their click returns.
        private Task CloseModalOfImport(Modal modal, LoadingButton addButton, LoadingButton changeButton, LoadingButton removeButton) => modal.Close();

        /// <summary>
        /// The store removes every team of the round that the rank's first team belongs to; a rank
        /// whose first team is a registration (round 0) is left unchanged.
        /// </summary>
        private async Task RemoveRank(Rank rank)
        {
            await dromeService.RemoveRank(rank);
            await EditBracketModal.Close();
        }

        private Task IncreaseDuelistPoint(Duelist duelist) => dromeService.IncreaseDuelistPoint(duelist);

        private Task DecreaseDuelistPoint(Duelist duelist) => dromeService.DecreaseDuelistPoint(duelist);

        // A duelist's Edit in the bracket: the dialog of its team's duelists and their points.
        private Task OpenEditCurrentTeam(Competitor team)
        {
            dromeService.CompetitorEdit = team ?? dromeService.CompetitorEdit;
            return EditDuelistModal.Open();
        }

        private Task OpenDuelistUnregisterModal() => DuelistUnregisterModal.Open();

        // The duelists ticked in the list of those who have not played leave the tournament.
        private async Task RemoveRegisterDuelistFromCheckBoxAsync()
        {
            // Reads the data-id of each checked box of class player-check-box as a number; the
            // service ignores ids outside the tournament's duelists, and with none checked the
            // pages still reload.
            var ids = await JS.InvokeAsync<int[]>("eval", "[...document.querySelectorAll('.player-check-box:checked')].map(c => +c.dataset.id)");
            await dromeService.RemoveRegisterDuelists(ids);
            await DuelistUnregisterModal.Close();
        }

        private void RedirectToLogin() => NavigationManager.NavigateTo($"/signin?returnUrl={Uri.EscapeDataString(new Uri(NavigationManager.Uri).PathAndQuery)}");

        public void Dispose()
        {
            dromeService.Changed -= Rerender;
            dromeService.Opened -= OpenDialog;
        }
    }

    // The signed-in user as the page reads it: auth.ApplicationContext.User.IsMod.
    public record Auth(ApplicationContext ApplicationContext);

    public record ApplicationContext(ApplicationUser User);

    public record ApplicationUser(bool IsMod);
}
