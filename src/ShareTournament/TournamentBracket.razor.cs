/*
 * Builds the administrator and voting toolbars of the tournament bracket page as render fragments
 * and is read alongside the component's markup and other partial code. Each fragment checks the
 * state of currentItem and TeamList and emits only the buttons that apply, using the
 * AddLoadingButton helper, plus an anchor to the submitted-deck page. The sequence numbers passed
 * to AddLoadingButton are spaced eight apart because the helper uses sequence through sequence +
 * 7. The predicates at the end match duelists against firstTeam or secondTeam.
 */
using System;
using System.Threading.Tasks;
using Majorsoft.Blazor.Components.Loading;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using YGOVN2.Shared;
using YGOVN2.Shared.Extension;

namespace SharedTournament
{
    public partial class TournamentBracket : ComponentBase
    {
        /// <summary>
        /// Markup that each loading button shows in place of its content while its click handler is
        /// still running.
        /// </summary>
        private const string LoadingButtonWaitContent = "<i class=\"fa fa-spinner fa-spin\"></i> Đợi tí xíu...";

        /// <summary>
        /// Each if/else branch passes its own sequence numbers, so the render diff treats the two
        /// alternatives as different frames rather than patching one into the other.
        /// </summary>
        private RenderFragment ManagerTournamentButton(AuthenticationState context) => (builder) =>
        {
            // Both branches call OpenCloseDeckSubmission and differ only in label, so the same
            // handler toggles submission whichever state currentItem is in.
            if (!currentItem.NotSubmitDeck)
            {
                AddLoadingButton(builder, 17, "btn btn-info m-1", () => OpenCloseDeckSubmission(),
                    "<i class=\"fas fa-inbox\"></i> Đóng nộp Deck");
            }
            else
            {
                AddLoadingButton(builder, 25, "btn btn-info m-1", () => OpenCloseDeckSubmission(),
                    "<i class=\"fas fa-inbox\"></i> Mở nộp Deck");
            }

            if (currentItem.IsRegister)
            {
                AddLoadingButton(builder, 33, "btn btn-dark", () => CloseRegisterTournament(),
                    "<i class=\"fas fa-lock\"></i> Đóng đăng kí");
            }
            else
            {
                AddLoadingButton(builder, 41, "btn btn-dark", () => OpenRegisterTournament(),
                    "<i class=\"fas fa-lock-open\"></i> Mở đăng kí");
            }

            // While every team still has Rank 0 the bracket is offered a random fill; once any
            // team has a nonzero Rank, only the remove-all button is shown.
            if (!TeamList.Exists(c => c.Rank != 0))
            {
                AddLoadingButton(builder, 49, "btn btn-secondary m-1", () => RandomFillDuelistToBracket(),
                    "<i class=\"fas fa-random\"></i> Random Fill Duelist Into Bracket");
            }
            else
            {
                AddLoadingButton(builder, 57, "btn btn-secondary m-1", () => RemoveAllDuelistFromBracket(),
                    "<i class=\"fas fa-trash-alt\"></i> Remove all Duelist Out Of Bracket");
            }

            // Both Swiss round-robin duel types get two round-advance buttons, one calling Up1Rank
            // and one calling Up1RankSwissRoundRobinRandom, with a newline between them.
            if (currentItem.TournamentDuelTypeId == EnumExtensions.GetIntValue(TournamentDuelType.SwissRoundRobinFirstRandom) ||
                            currentItem.TournamentDuelTypeId == EnumExtensions.GetIntValue(TournamentDuelType.SwissRoundRobinWinHigherFirst))
            {
                AddLoadingButton(builder, 65, "btn btn-secondary m-1", () => Up1Rank(),
                    "<i class=\"fas fa-arrow-up\"></i> Tăng thêm 1 vòng");

                builder.AddMarkupContent(73, "\n");

                AddLoadingButton(builder, 74, "btn btn-secondary m-1", () => Up1RankSwissRoundRobinRandom(),
                    "<i class=\"fas fa-arrow-up\"></i> Tăng thêm 1 vòng Random");
            }

            if (currentItem.TournamentDuelTypeId == EnumExtensions.GetIntValue(TournamentDuelType.SingleEliminationFirstRandom))
            {
                AddLoadingButton(builder, 82, "btn btn-secondary m-1", () => Up1RankEliminationRandom(),
                    "<i class=\"fas fa-arrow-up\"></i> Tăng thêm 1 vòng Random");
            }

            // For example, gameplay "x", id 5 and slug "cup" give
            // "/gameplay/x/tournament/deck/5/cup".
            var deckUrl = "/gameplay/" + gameplay + "/tournament/deck/" + id.ToString() + "/" + slug;
            if (NavigationManager.Uri.Contains("0.0.0.0"))
            {
                builder.OpenElement(90, "a");
                builder.AddAttribute(91, "class", "btn btn-success m-1");
                builder.AddAttribute(92, "href", deckUrl);
                builder.AddMarkupContent(93, "Xem Deck đã được nộp");
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(94, "a");
                builder.AddAttribute(95, "class", "btn btn-success m-1");
                builder.AddAttribute(96, "target", "_blank");
                builder.AddAttribute(97, "href", deckUrl);
                builder.AddMarkupContent(98, "Xem Deck đã được nộp");
                builder.CloseElement();
            }

            if (currentItem?.CanSubmitDeckFromQrCode == true)
            {
                AddLoadingButton(builder, 99, "btn btn-primary m-1", () => OpenQrCode(),
                    "<i class=\"fas fa-qrcode\"></i> Nộp Deck QR Code");
            }
        };

        private RenderFragment UserPredictButton(AuthenticationState context) => (builder) =>
        {
            // Votes is checked for null first so that Any is only called on an existing
            // collection.
            if (currentItem.Votes != null && CollectionExtension.Any(currentItem.Votes))
            {
                AddLoadingButton(builder, 110, "btn btn-warning", () => OpenVoteModal(),
                    "<i class=\"fas fa-signal\"></i> Dự đoán bài thủ");
            }
        };

        /// <summary>
        /// Uses sequence through sequence + 7, so callers must leave a gap of at least eight
        /// between numbers; the nested Content and LoadingContent fragments build into their own
        /// builders.
        /// </summary>
        private void AddLoadingButton(RenderTreeBuilder builder, int sequence, string cssClass, Func<Task> onClicked, string content)
        {
            builder.OpenComponent<LoadingButton>(sequence);
            builder.AddAttribute(sequence + 1, "class", cssClass);
            builder.AddAttribute(sequence + 2, "Type", ButtonTypes.Button);
            // Passing this as the receiver makes Blazor re-render this component once the
            // handler's task completes.
            builder.AddAttribute(sequence + 3, "OnClicked", EventCallback.Factory.Create(this, onClicked));
            builder.AddAttribute(sequence + 4, "Content",
                (RenderFragment)(contentBuilder => contentBuilder.AddMarkupContent(sequence + 5, content)));
            builder.AddAttribute(sequence + 6, "LoadingContent",
                (RenderFragment)(loadingBuilder => loadingBuilder.AddMarkupContent(sequence + 7, LoadingButtonWaitContent)));
            builder.CloseComponent();
        }

        /// <summary>
        /// Predicates without a suffix match a duelist whose CompetitorId equals firstTeam.Id, and
        /// _1 predicates match secondTeam.Id; the Draw, Playoff and Targeted variants have
        /// identical bodies.
        /// </summary>
        bool IsDrawTargetedDuelist(Duelist c) => c.CompetitorId == firstTeam.Id;
        bool IsDrawTargetedDuelist_1(Duelist c) => c.CompetitorId == secondTeam.Id;
        bool IsDrawDuelist(Duelist c) => c.CompetitorId == firstTeam.Id;
        bool IsDrawDuelist_1(Duelist c) => c.CompetitorId == secondTeam.Id;
        bool IsPlayoffDuelist(Duelist c) => c.CompetitorId == firstTeam.Id;
        bool IsPlayoffDuelist_1(Duelist c) => c.CompetitorId == secondTeam.Id;
        bool IsPlayoffTargetedDuelist(Duelist c) => c.CompetitorId == firstTeam.Id;
        bool IsPlayoffTargetedDuelist_1(Duelist c) => c.CompetitorId == secondTeam.Id;
    }
}
