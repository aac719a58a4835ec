/*
 * Builds the bodies of three modal dialogs in code with RenderTreeBuilder: one for editing a
 * team's registered duelists, one for voting on which teams reach each top placement, and one for
 * showing a QR code. Each method returns a lambda, so the lambda reads the component's shared
 * state (IsLoadingModal, DuelList, TeamList, currentItem, User, QrCodeText, CurrentSelectedTeam0)
 * each time it renders, not when the method is called. A change to those fields therefore shows up
 * on the next render of the modal. Clicks are sent back to handlers on the same component:
 * RemoveRegisterDuelist, VoteButton and the three Close methods.
 */
using System.Linq;
using InterfaceService.Services;
using Majorsoft.Blazor.Components.Modal;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Web;
using Radzen;
using Radzen.Blazor;
using ShareLoading;
using YGOVN2.Shared;
using YGOVN2.Shared.Extension;

namespace SharedTournament
{
    public partial class TournamentBracket : ComponentBase
    {

        #region EditRegisterModal


        /// <summary>
        /// Lays out a container, then a row, then a column, with an optional loader, the selected
        /// team's duelist list and a cancel row inside. Every OpenElement here is matched by a
        /// CloseElement in reverse order, so adding markup means keeping that nesting balanced or
        /// the render tree throws.
        /// </summary>
        private RenderFragment bodyModalEditTeam() => builder =>
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "container");
            builder.AddAttribute(2, "style", "overflow: scroll;max-height: 80vh;");
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "row pb-2");
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "col");

            // The loader is drawn above the content rather than in its place, so the duelist list
            // is still rendered and clickable while IsLoadingModal is true.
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

            // With no selected team, the column stays empty and only the cancel button below is
            // shown.
            if (CurrentSelectedTeam0 != null)
            {
                builder.AddMarkupContent(14, "<h4>Team</h4>");
                builder.OpenElement(15, "div");
                builder.AddAttribute(16, "class", "row");
                // A team's members are the duelists whose CompetitorId equals the team's Id.
                // ToList takes a snapshot, so the loop is not affected if DuelList is replaced
                // while the tree is being built.
                foreach (var item in DuelList
                             .Where(c => c.CompetitorId == CurrentSelectedTeam0.Id).ToList())
                {
                    builder.OpenElement(17, "div");
                    builder.AddAttribute(18, "class", "col-6");
                    builder.OpenElement(19, "p");
                    builder.OpenElement(20, "div");
                    builder.AddAttribute(21, "class", "blog-entry-author-ava");
                    builder.OpenElement(22, "img");
                    // If item or CustomUser is null, the null-conditional chain stops before
                    // GetCDNLink, so DecodeFileAvatarUrl receives null.
                    builder.AddAttribute(23, "src", _imageService.DecodeFileAvatarUrl(item?.CustomUser?.Image.GetCDNLink()));
                    builder.AddAttribute(24, "alt", item?.CustomUser?.ShowName);
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddContent(25, item?.CustomUser?.ShowName);
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.OpenElement(26, "div");
                    builder.AddAttribute(27, "class", "col-3");
                    builder.OpenElement(28, "button");
                    builder.AddAttribute(29, "class", "btn btn-danger");
                    // The lambda captures the foreach variable, which is new on each iteration, so
                    // each trash button removes its own duelist.
                    builder.AddAttribute(30, "onclick",
                        EventCallback.Factory.Create<MouseEventArgs>(this, () => RemoveRegisterDuelist(item)));
                    builder.AddMarkupContent(31, "<i class=\"fas fa-trash-alt\"></i>");
                    builder.CloseElement();
                    builder.CloseElement();
                }

                // Closes the inner row that holds the duelist cards, then adds a line break that
                // belongs to the selected-team branch only.
                builder.CloseElement();
                builder.AddMarkupContent(32, "<br>");
            }

            // These two closes end the inner column and the "row mt-4 mb-4" block, whether or not
            // a team was selected.
            builder.CloseElement();
            builder.CloseElement();

            // The cancel row is outside every condition, so the modal can always be closed, even
            // while loading or when no team is selected.
            builder.OpenElement(33, "div");
            builder.AddAttribute(34, "class", "row");
            builder.OpenElement(35, "div");
            builder.AddAttribute(36, "class", "col");
            builder.OpenElement(37, "button");
            builder.AddAttribute(38, "class", "btn btn-secondary btn-block");
            builder.AddAttribute(39, "onclick",
                EventCallback.Factory.Create<MouseEventArgs>(this, CloseEditRegisterTeam));
            builder.AddMarkupContent(40, "Không, hủy bỏ");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // Ends the column, the "row pb-2" and the scrollable container opened at the start, in
            // that order.
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        };

        #endregion

        #region Vote Modal


        /// <summary>
        /// The left column (col-md-3) summarises, for each top value in currentItem.Votes, which
        /// teams the current user has voted for. The right column (col-md-9) has one tab per top
        /// value with a vote toggle beside each candidate team.
        /// </summary>
        private RenderFragment bodyVoteModal() => builder =>
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "container-fluid");
            builder.AddAttribute(2, "style", "overflow: scroll;max-height: 80vh;");
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "row pb-2");
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "col");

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

            // When TeamList is null or empty, the whole two-column area is skipped and only the
            // close button is rendered.
            if (TeamList != null && TeamList.Any())
            {
                builder.OpenElement(14, "div");
                builder.AddAttribute(15, "class", "row");

                builder.OpenElement(16, "div");
                builder.AddAttribute(17, "class", "col-md-3");
                builder.AddMarkupContent(18, "<h5>Đã bình chọn</h5><hr>");
                foreach (var topVote in currentItem.Votes)
                {
                    // Keeps the teams that have at least one duelist whose VoteList holds a vote
                    // by the current user with TopId equal to this top value. For example, with
                    // Votes [4, 8] and one vote for team A at top 4, the "Top 4" block lists A's
                    // duelists and "Top 8" shows the "no vote yet" text. This summary reads
                    // duelists' VoteList, while the tab buttons read team.Votes, so the two views
                    // agree only when both collections hold the same votes.
                    var votedList = TeamList.Where(team =>
                        (DuelList.Any(duel =>
                            (duel.CompetitorId == team.Id)
                            && (duel.VoteList.Any(voted => voted.CustomUserId == User?.Id
                                                           && voted.TopId == topVote))))).ToList();

                    builder.OpenElement(19, "div");
                    builder.AddAttribute(20, "class", "row");
                    builder.OpenElement(21, "div");
                    builder.AddAttribute(22, "class", "col");
                    builder.OpenElement(23, "h6");
                    builder.AddAttribute(24, "class", "mt-2 mb-2");
                    builder.AddContent(25, "Top ");
                    // The top value is added as separate content after the literal "Top ", so it
                    // is rendered as text next to it.
                    builder.AddContent(26, topVote);
                    builder.CloseElement();

                    if (votedList.Any())
                    {
                        foreach (var team in votedList)
                        {
                            // Prints every duelist of a voted team, one paragraph each, and puts a
                            // rule after each team.
                            foreach (var item in DuelList.Where(c => c.CompetitorId == team.Id))
                            {
                                builder.OpenElement(27, "p");
                                builder.AddAttribute(28, "class", "mt-2 mb-2");
                                builder.AddContent(29, item.CustomUser.ShowName);
                                builder.CloseElement();
                            }

                            builder.AddMarkupContent(30, "<hr>");
                        }
                    }
                    else
                    {
                        builder.AddMarkupContent(31, "<p>Chưa bình chọn ai</p><hr>");
                    }

                    builder.CloseElement();
                    builder.CloseElement();

                    // A rule follows every top block, so a block with votes ends with two rules:
                    // the team's and this one.
                    builder.AddMarkupContent(32, "<hr>");
                }

                builder.CloseElement();

                builder.OpenElement(33, "div");
                builder.AddAttribute(34, "class", "col-md-9");
                builder.AddMarkupContent(35, "<h6 class=\"mt-2 mb-2\">* Bấm nút hình vuông (<i class=\"far fa-square\"></i>) để bình chọn</h6>");
                builder.AddMarkupContent(36, "<h6 class=\"mt-2 mb-2\">* Bấm nút đánh dấu xanh (<i class=\"text-success fas fa-check-square\"></i>) để bỏ bình chọn</h6>");
                builder.AddMarkupContent(37, "<h6 class=\"mt-2 mb-3\">* Kí hiệu <i class=\"text-success fas fa-check-square\"></i> nghĩa là bạn đã bình chọn.</h6>");
                // The tab component is configured through attributes, and its Tabs parameter is a
                // nested RenderFragment built with its own builder (tabs), not with the outer
                // builder.
                builder.OpenComponent<RadzenTabs>(38);
                builder.AddAttribute(39, "TabPosition", TabPosition.Top);
                builder.AddAttribute(40, "RenderMode", TabRenderMode.Client);
                builder.AddAttribute(41, "Tabs", (RenderFragment)(tabs =>
                {
                    // One tab per top value, in the same order as the summary column, and each
                    // tab's button passes that tab's topVote.
                    foreach (var topVote in currentItem.Votes)
                    {
                        tabs.OpenComponent<RadzenTabsItem>(42);
                        tabs.AddAttribute(43, "Text", $"Dự đoán Top {topVote}");
                        tabs.AddAttribute(44, "Style", "overflow-x: hidden;");
                        tabs.AddAttribute(45, "ChildContent", (RenderFragment)(content =>
                        {
                            // Only teams whose Rank is 0 are offered as candidates in each tab.
                            // The summary column lists any team in TeamList that has the user's
                            // vote.
                            foreach (var team in TeamList.Where(c => c.Rank == 0))
                            {
                                content.OpenElement(46, "div");
                                content.AddAttribute(47, "class", "row");

                                content.OpenElement(48, "div");
                                content.AddAttribute(49, "class", "col-6");
                                // Each candidate team shows its duelists' display names as the
                                // label, one list per duelist.
                                foreach (var item in DuelList.Where(c => c.CompetitorId == team.Id))
                                {
                                    content.OpenElement(50, "ul");
                                    content.AddAttribute(51, "class", "list-group");
                                    content.OpenElement(52, "li");
                                    content.AddAttribute(53, "class", "list-group-item");
                                    content.AddContent(54, item.CustomUser.ShowName);
                                    content.CloseElement();
                                    content.CloseElement();
                                }
                                content.CloseElement();

                                content.OpenElement(55, "div");
                                content.AddAttribute(56, "class", "col-4");
                                // When the current-profile lookup returns null, a red sign-in
                                // message replaces the toggle, so an anonymous visitor sees no
                                // vote button.
                                if (CustomAuthenticationStateProvider
                                        .GetCurrentProfile() != null)
                                {
                                    // The checked or empty icon depends on whether team.Votes
                                    // already holds a vote from this user for this top value. Both
                                    // branches bind the same VoteButton(team, topVote) callback,
                                    // so the same handler is called either way.
                                    if (team.Votes.Any(vote => vote.CustomUserId == User?.Id
                                                               && vote.TopId == topVote))
                                    {
                                        content.OpenElement(57, "button");
                                        content.AddAttribute(58, "class", "btn btn-md btn-outline-success");
                                        content.AddAttribute(59, "onclick",
                                            EventCallback.Factory.Create<MouseEventArgs>(this, () => VoteButton(team, topVote)));
                                        // IsLoadingVote is a single flag for the whole modal, so
                                        // while it is set every vote button in every tab shows the
                                        // spinner, not just the one that was clicked.
                                        if (IsLoadingVote)
                                        {
                                            content.AddMarkupContent(60, "<i class=\"fa fa-spinner fa-spin\"></i>");
                                        }
                                        else
                                        {
                                            content.AddMarkupContent(61, "<i class=\"fas fa-check-square\"></i>");
                                        }
                                        content.CloseElement();
                                    }
                                    else
                                    {
                                        content.OpenElement(62, "button");
                                        content.AddAttribute(63, "class", "btn btn-md btn-outline-success");
                                        content.AddAttribute(64, "onclick",
                                            EventCallback.Factory.Create<MouseEventArgs>(this, () => VoteButton(team, topVote)));
                                        if (IsLoadingVote)
                                        {
                                            content.AddMarkupContent(65, "<i class=\"fa fa-spinner fa-spin\"></i>");
                                        }
                                        else
                                        {
                                            content.AddMarkupContent(66, "<i class=\"far fa-square\"></i>");
                                        }
                                        content.CloseElement();
                                    }
                                }
                                else
                                {
                                    content.AddMarkupContent(67, "<p class=\"text-danger\">Vui lòng đăng nhập trước khi bình chọn</p>");
                                }
                                // These closes end the col-4 button cell and the team's row, then
                                // a rule separates it from the next candidate.
                                content.CloseElement();

                                content.CloseElement();
                                content.AddMarkupContent(68, "<hr>");
                            }
                        }));
                        tabs.CloseComponent();
                    }
                }));
                // Closes the tabs component and the col-md-9 column, and the close after that ends
                // the two-column row opened inside the TeamList check.
                builder.CloseComponent();
                builder.CloseElement();

                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();

            // Like the edit modal, the close row sits outside the conditional content, so the
            // dialog can always be dismissed.
            builder.OpenElement(69, "div");
            builder.AddAttribute(70, "class", "row");
            builder.OpenElement(71, "div");
            builder.AddAttribute(72, "class", "col");
            builder.OpenElement(73, "button");
            builder.AddAttribute(74, "class", "btn btn-secondary btn-block");
            builder.AddAttribute(75, "onclick",
                EventCallback.Factory.Create<MouseEventArgs>(this, CloseVoteModal));
            builder.AddMarkupContent(76, "Đóng");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        };

        #endregion


        #region Helper Modal

        /// <summary>
        /// When QrCodeText has visible text, shows a QR image of it followed by the same text as a
        /// link that opens in a new tab. Otherwise only the close button is shown.
        /// </summary>
        private RenderFragment bodyQrModal() => builder =>
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "container");
            builder.AddAttribute(2, "style", "overflow: scroll;max-height: 80vh;");
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "row pb-2");
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "col");

            // Null, empty and whitespace-only text all skip the QR block.
            if (!string.IsNullOrWhiteSpace(QrCodeText))
            {
                builder.OpenElement(7, "div");
                builder.AddAttribute(8, "class", "row");
                builder.OpenElement(9, "div");
                builder.AddAttribute(10, "class", "col-12 text-center");
                builder.OpenComponent<ShareComponent.Shared.QrCode>(11);
                builder.AddAttribute(12, "Content", QrCodeText);
                builder.CloseComponent();
                builder.AddMarkupContent(13, "<br>");
                builder.OpenElement(14, "a");
                // The same string is used as the QR content, the link target and the visible link
                // text, so all three stay in step.
                builder.AddAttribute(15, "href", QrCodeText);
                builder.AddAttribute(16, "target", "_blank");
                builder.AddContent(17, QrCodeText);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.OpenElement(18, "div");
            builder.AddAttribute(19, "class", "row mt-3");
            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "class", "col");
            // The close button is always rendered and calls CloseQrCode.
            builder.OpenElement(22, "button");
            builder.AddAttribute(23, "class", "btn btn-secondary btn-block");
            builder.AddAttribute(24, "onclick",
                EventCallback.Factory.Create<MouseEventArgs>(this, CloseQrCode));
            builder.AddMarkupContent(25, "Đóng");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // Ends the column, the "row pb-2" and the scrollable container opened at the start of
            // this modal.
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        };

        #endregion
    }
}
