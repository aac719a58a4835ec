/*
 * Builds the contents of three dialogs in hand-written render-tree code: editing a team's result,
 * removing a team from the bracket, and removing a registered team. Each content method passes a
 * body renderer, a cancel label and a cancel handler to RenderDialogFrame. RenderDialogFrame wraps
 * that body in a scrollable container with an optional loading indicator and a cancel button. Each
 * body renderer reads the component's selected-team state and draws nothing when it is null.
 * Shared helpers draw duelist avatars, two-option select bars and single-button columns inside
 * their own render regions, so their sequence numbers stay apart from the caller's.
 */
using InterfaceService.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using YGOVN2.Shared;
using Majorsoft.Blazor.Components.Modal;
using Radzen.Blazor;
using ShareLoading;

namespace SharedTournament
{
    public partial class TournamentBracket : ComponentBase
    {
        

        /// <summary>
        /// This and the next two methods match the RenderFragment signature, so each can be handed
        /// to a modal as content; they differ only in body, cancel label and cancel handler.
        /// </summary>
        private void EditTeamDialogContent(RenderTreeBuilder builder)
        {
            RenderDialogFrame(builder, EditTeamBody, "Hủy bỏ", CancelEditDialog);
        }

        private void DeleteTeamDialogContent(RenderTreeBuilder builder)
        {
            RenderDialogFrame(builder, DeleteTeamBody, "Không, hủy bỏ", CancelDeleteDialog);
        }

        private void DeleteRegisteredTeamDialogContent(RenderTreeBuilder builder)
        {
            RenderDialogFrame(builder, DeleteRegisteredTeamBody, "Không, hủy bỏ", CloseRemoveRegisterTeam);
        }

        /// <summary>
        /// Sequence numbers are fixed literals, which Blazor's diffing uses to match frames between
        /// renders. The loading branch owns 7–9 whether or not it renders, so later frames keep the
        /// same numbers when IsLoadingModal flips. The three divs opened first are closed by the
        /// last three CloseElement calls, so anything inserted between them must be closed before
        /// those.
        /// </summary>
        private void RenderDialogFrame(RenderTreeBuilder builder, RenderFragment body, string cancelText, Func<Task> onCancel)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "container");
            builder.AddAttribute(2, "style", "overflow: scroll;max-height: 80vh;");
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "row pb-2");
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "col");

            // The flag is read at render time, so the spinner shows or hides only when the
            // component re-renders after the flag changes.
            if (IsLoadingModal)
            {
                builder.OpenElement(7, "div");
                builder.AddAttribute(8, "class", "mt-4 mb-4");
                builder.OpenComponent<Loading>(9);
                builder.CloseComponent();
                builder.CloseElement();
            }

            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "row mt-4 mb-4");
            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "col");
            // Adding a RenderFragment as content gives it its own sequence scope, which is why
            // every body can start its numbering at 0.
            builder.AddContent(14, body);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "row");
            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "class", "col");
            builder.OpenElement(19, "button");
            builder.AddAttribute(20, "class", "btn btn-secondary btn-block");
            // Creating the callback with this as receiver makes the component re-render once
            // onCancel completes.
            builder.AddAttribute(21, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, onCancel));
            builder.AddContent(22, cancelText);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        private void EditTeamBody(RenderTreeBuilder builder)
        {
            // With no selected team the body is empty, so the dialog shows only the frame and the
            // cancel button.
            if (CurrentSelectedTeam == null)
            {
                return;
            }

            builder.AddMarkupContent(0, "<h4>Team</h4>");
            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "class", "row");
            if (CurrentSelectedTeam.Duelist != null)
            {
                // Every duelist reuses sequence numbers 3–5, the expected pattern for loops in
                // render-tree code; the avatar helper's region keeps its inner numbers separate.
                foreach (Duelist d in CurrentSelectedTeam.Duelist)
                {
                    builder.OpenElement(3, "div");
                    builder.AddAttribute(4, "class", "col-md-4");
                    RenderDuelistAvatar(builder, 5, d);
                    builder.CloseElement();
                }
            }
            builder.CloseElement();
            builder.AddMarkupContent(6, "<br>");

            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "row mt-2 mb-2");
            // The setter lambda writes the chosen value straight onto the selected team, and
            // EditCurrentSelectTeam is wired to the select bar's Change callback.
            RenderBoolSelectBar(builder, 9, "Thắng/Thua",
                CurrentSelectedTeam.IsWin, value => CurrentSelectedTeam.IsWin = value, () => CurrentSelectedTeam.IsWin,
                EditCurrentSelectTeam, "Thắng", "Thua");
            // Tie and free-win options are offered only for the KO and SwissRoundRobin duel types.
            // For any other type, the row holds just the win/loss bar and the two buttons.
            if (currentItem.TournamentDuelTypeId == TournamentDuelType.KO.GetIntValue() || currentItem.TournamentDuelTypeId == TournamentDuelType.SwissRoundRobin.GetIntValue())
            {
                RenderBoolSelectBar(builder, 10, "Hoà ?",
                    CurrentSelectedTeam.IsTie, value => CurrentSelectedTeam.IsTie = value, () => CurrentSelectedTeam.IsTie,
                    EditTie, "Có", "Không");
                RenderBoolSelectBar(builder, 11, "Free Win ?",
                    CurrentSelectedTeam.IsFreeWin, value => CurrentSelectedTeam.IsFreeWin = value, () => CurrentSelectedTeam.IsFreeWin,
                    EditFreeWin, "Có", "Không");
            }
            // Both buttons go into the same row div opened above, each in its own col-md column.
            RenderButtonColumn(builder, 12, "btn btn-primary", "Tăng 1 Rank cho Team", UpgradeRank);
            // This button opens the delete confirmation instead of removing anything; removal
            // happens from the button in DeleteTeamBody.
            RenderButtonColumn(builder, 13, "btn btn-danger", "Xoá Team khỏi Bracket này", OpenDeleteDialog);
            builder.CloseElement();
            builder.AddMarkupContent(14, "<br>");
        }

        private void DeleteTeamBody(RenderTreeBuilder builder)
        {
            if (CurrentSelectedTeam == null)
            {
                return;
            }

            builder.AddMarkupContent(0, "<h4>Team</h4>");
            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "class", "row");
            if (CurrentSelectedTeam.Duelist != null)
            {
                foreach (Duelist d in CurrentSelectedTeam.Duelist)
                {
                    builder.OpenElement(3, "div");
                    builder.AddAttribute(4, "class", "col-md-4");
                    RenderDuelistAvatar(builder, 5, d);
                    builder.CloseElement();
                }
            }
            builder.CloseElement();
            builder.AddMarkupContent(6, "<br>");
            builder.AddMarkupContent(7, "<div class=\"row\"><div class=\"col-md text-center\"><h2>Bạn có muốn xoá Team này ra khỏi Bracket không ????</h2></div></div>");

            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "row mt-4 mb-2");
            // RemoveTeam is reachable only through this confirmation button.
            RenderButtonColumn(builder, 10, "btn btn-danger btn-block", "Có, Tôi xoá Team khỏi Bracket này", RemoveTeam);
            builder.CloseElement();
        }

        private void DeleteRegisteredTeamBody(RenderTreeBuilder builder)
        {
            // This dialog uses CurrentSelectedTeam0, a selection separate from
            // CurrentSelectedTeam, and finds its duelists in DuelList rather than on the team
            // object.
            if (CurrentSelectedTeam0 == null)
            {
                return;
            }

            builder.AddMarkupContent(0, "<h4>Team</h4>");
            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "class", "row");
            // Example: if DuelList holds duelists with CompetitorId 5, 5 and 7 and the selected Id
            // is 5, two avatars render. They are placed directly in the row, without the col-md-4
            // wrapper used in the other bodies.
            foreach (Duelist d in DuelList.Where(c => c.CompetitorId == CurrentSelectedTeam0.Id).ToList())
            {
                RenderDuelistAvatar(builder, 3, d);
            }
            builder.CloseElement();
            builder.AddMarkupContent(4, "<br>");
            builder.AddMarkupContent(5, "<div class=\"row\"><div class=\"col-md text-center\"><h2>Bạn có muốn xoá Team này ra khỏi danh sách đăng kí không ????</h2></div></div>");

            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "row mt-4 mb-2");
            // RemoveRegisterTeam0 runs only from this confirmation button.
            RenderButtonColumn(builder, 8, "btn btn-danger btn-block", "Có, Tôi xoá Team khỏi Bracket này", RemoveRegisterTeam0);
            builder.CloseElement();
        }

        private void RenderDuelistAvatar(RenderTreeBuilder builder, int sequence, Duelist duelist)
        {
            // Null-conditional access lets a null duelist, or one without a user, still render:
            // imageLink stays null, and both the alt attribute and the shown name receive null.
            CustomUser user = duelist?.CustomUser;
            string imageLink = user == null ? null : ImageExtension.GetCDNLink(user.Image);

            // The region starts a fresh sequence space at 0, so a caller passes one sequence
            // number and can call this repeatedly inside a loop.
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "p");
            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "class", "blog-entry-author-ava");
            builder.OpenElement(3, "img");
            // The image source is whatever DecodeFileAvatarUrl returns for the CDN link, including
            // when that link is null.
            builder.AddAttribute(4, "src", _imageService.DecodeFileAvatarUrl(imageLink));
            builder.AddAttribute(5, "alt", user?.ShowName);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(6, " ");
            builder.AddContent(7, user?.ShowName);
            builder.CloseElement();
            builder.CloseRegion();
        }

        private void RenderBoolSelectBar(RenderTreeBuilder builder, int sequence, string label,
            bool value, Action<bool> setValue, Expression<Func<bool>> valueExpression, Func<Task> onChange,
            string trueText, string falseText)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "col-md");
            builder.OpenElement(2, "p");
            builder.AddContent(3, label);
            builder.CloseElement();
            builder.OpenComponent<RadzenSelectBar<bool>>(4);
            // onChange is wrapped with this as receiver, so the component re-renders after the
            // handler finishes.
            builder.AddAttribute(5, "Change", EventCallback.Factory.Create<bool>(this, onChange));
            builder.AddAttribute(6, "Value", value);
            builder.AddAttribute(7, "ValueChanged", EventCallback.Factory.Create<bool>(this, setValue));
            builder.AddAttribute(8, "ValueExpression", valueExpression);
            // The Items fragment builds exactly two options: true first, labelled trueText, then
            // false, labelled falseText.
            builder.AddAttribute(9, "Items", (RenderFragment)(items =>
            {
                items.OpenComponent<RadzenSelectBarItem>(0);
                items.AddAttribute(1, "Text", trueText);
                items.AddAttribute(2, "Value", true);
                items.CloseComponent();
                items.OpenComponent<RadzenSelectBarItem>(3);
                items.AddAttribute(4, "Text", falseText);
                items.AddAttribute(5, "Value", false);
                items.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Used for every action button in the bodies. The caller supplies the enclosing row that
        /// this col-md column sits in.
        /// </summary>
        private void RenderButtonColumn(RenderTreeBuilder builder, int sequence, string cssClass, string text, Func<Task> onClick)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "col-md");
            builder.OpenElement(2, "button");
            builder.AddAttribute(3, "class", cssClass);
            builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
            builder.AddContent(5, text);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }
    }
}
