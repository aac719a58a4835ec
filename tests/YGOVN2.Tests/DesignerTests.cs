/*
 * bUnit tests open the bracket designer page of tournament 20 or 21 as admin or a plain user.
 * After each click they check the store's teams, duelists, votes and bracket areas as well as the
 * markup. Admin rights come from the AdminManagement policy that Open sets, not from sign-in
 * alone.
 */
extern alias Designer;

using Bunit;
using YGOVN2.Shared;
using DesignerPage = Designer::TournamentManamentDesigner.Pages.DesignerPage;

namespace YGOVN2.Tests
{
    // Tournament 20 is in its join stage (yugi beat kaiba in round 1); tournament 21 is past round 1 (yugi and mai won, yugi is in round 2).
    public class DesignerTests : SiteTestContext
    {
        private IRenderedComponent<DesignerPage> Open(int id, string userName)
        {
            SignIn(userName);
            // Only the user named admin is given the policy; every other user gets none, so the
            // page treats them as plain users.
            Auth.SetPolicies(userName == "admin" ? new[] { SD.Policy_AdminManagement } : Array.Empty<string>());
            return Render<DesignerPage>(p => p.Add(x => x.id, id));
        }

        /// <summary>
        /// Null when the user leads no team at that rank, and throws if more than one matches. Find
        /// returns null for an unknown user name, and reading Id then throws, so the name must
        /// exist.
        /// </summary>
        private Competitor Placed(int tournamentId, int round, string userName) =>
            Store.Competitors.SingleOrDefault(c => c.TournamentId == tournamentId && c.Rank == round && c.DefaultOpponent == Store.Users.Find(u => u.UserName == userName).Id);

        /// <summary>
        /// Matches the trimmed text exactly, not by Contains, and First throws when no element has
        /// it.
        /// </summary>
        private static void Click(IRenderedComponent<DesignerPage> page, string selector, string text) =>
            page.FindAll(selector).First(e => e.TextContent.Trim() == text).Click();

        [Fact]
        public void ShowsTheRoundsAndSeedsAndCollapsesARound()
        {
            var page = Open(20, "joey");
            Assert.Contains("Top 4-vote", page.Markup);
            Assert.Contains("Top 2-vote", page.Markup);
            Assert.Contains("1-vote", page.Markup);
            // A prefix match on the id counts every seed of round 1; collapsing the round leaves
            // two of its eight shown, and a second click restores all eight.
            Assert.Equal(8, page.FindAll("[id^='tournament-round-1 seed-id-']").Count);

            page.FindAll("button.collapse-round-button")[0].Click();
            Assert.Equal(2, page.FindAll("[id^='tournament-round-1 seed-id-']").Count);
            page.FindAll("button.collapse-round-button")[0].Click();
            Assert.Equal(8, page.FindAll("[id^='tournament-round-1 seed-id-']").Count);
        }

        [Fact]
        public void AdminMarksASeedAsAByeAndBack()
        {
            var page = Open(21, "admin");
            // A function rather than a value, so each assertion reads the area as the store holds
            // it after the latest click.
            var area = () => Store.Tournaments.Find(t => t.Id == 21).BracketAreas[0];

            page.FindAll(".rz-chkbox-box")[0].Click();
            Assert.Equal(new[] { 1001 }, area().ByeSeedIds);
            Assert.Contains("<p>BYE</p>", page.Markup);

            page.FindAll(".rz-chkbox-box")[0].Click();
            Assert.Empty(area().ByeSeedIds);
        }

        [Fact]
        public void AdminPlacesAWaitingTeamInAJoinStageSlot()
        {
            var page = Open(20, "admin");
            // The first two names on cards are the teams already in round 1; the join buttons list
            // the teams still waiting, with placeholders Team 5 to 8 last.
            Assert.Equal(new[] { "Code: Yugi Muto", "Code: Seto Kaiba" }, page.FindAll("p.m-0").Select(p => p.TextContent.Trim()).Where(t => t.StartsWith("Code:")).Take(2));
            Assert.Equal(new[] { "Joey Wheeler", "Mai Valentine", "Team 5", "Team 6", "Team 7", "Team 8" },
                page.FindAll("button.btn-tournament-join").Select(b => b.TextContent.Trim()));

            // A placeholder picked leaves the slot empty.
            page.FindAll("button.btn-tournament-join")[0].Click();
            Click(page, ".dropdown-item", "Team 7");
            Assert.Null(Placed(20, 1, "mai"));

            page.FindAll("button.btn-tournament-join")[0].Click();
            Click(page, ".dropdown-item", "Mai Valentine");
            // Once Mai's team is placed, her duelist's Ranking is 1 and her name leaves the
            // waiting list, since each entry is taken once.
            Assert.Equal(1, Store.Duelists.Single(d => d.CompetitorId == Placed(20, 1, "mai").Id).Ranking);
            Assert.Equal(new[] { "Joey Wheeler", "Team 5", "Team 6", "Team 7", "Team 8" },
                page.FindAll("button.btn-tournament-join").Select(b => b.TextContent.Trim()));
        }

        [Fact]
        public void TheJoinStagesSecondSlotIsScoredAgainstTheFirst()
        {
            var page = Open(20, "admin");

            // Both slots show 2 - 1, and the second slot's report names Kaiba first, so each
            // slot's score is read from its own side.
            Assert.Equal(new[] { "2 - 1", "2 - 1" }, page.FindAll("span.btn-team-player-change-when-admin").Select(s => s.TextContent.Trim()).Take(2));
            page.FindAll(".report-entry")[1].Click();
            Assert.Contains("Seto Kaiba - Yugi Muto", page.Markup);
        }

        [Fact]
        public void AdminMovesAWinnerUpARoundAndTheFinalsWinnerStays()
        {
            var page = Open(21, "admin");

            // The fourth top-vote button moves Mai's team into round 2 and marks team 217 as a
            // winner; the fifth, on Yugi in round 2, adds no round 3 team and only sets IsWin.
            page.FindAll("button.btn-tournament-top-vote")[3].Click();
            Assert.NotNull(Placed(21, 2, "mai"));
            Assert.True(Store.Competitors.Single(c => c.Id == 217).IsWin);

            page.FindAll("button.btn-tournament-top-vote")[4].Click();
            Assert.Null(Placed(21, 3, "yugi"));
            Assert.True(Placed(21, 2, "yugi").IsWin);
        }

        [Fact]
        public void AdminLoadsTheRoundsWinnerIntoAPlaceholderMatch()
        {
            var page = Open(21, "admin");

            // The last selector showing Team 2 is the placeholder; its first dropdown item fills
            // it with Mai's team, which gives round 2 exactly two teams.
            page.FindAll(".competitor-selector > div").Last(d => d.TextContent.Contains("Code: Team 2")).Click();
            page.FindAll(".dropdown-item")[0].Click();

            Assert.NotNull(Placed(21, 2, "mai"));
            Assert.Equal(2, Store.Competitors.Count(c => c.TournamentId == 21 && c.Rank == 2));
        }

        [Fact]
        public void CompletionFillsAPlaceholderMatchWithWinnersOnly()
        {
            var page = Open(20, "admin");

            Click(page, "button.btn-tournament-top-vote", "Completion");

            // Completion carries only the round 1 winner, Yugi, into round 2; Kaiba, who lost,
            // stays out.
            Assert.NotNull(Placed(20, 2, "yugi"));
            Assert.Null(Placed(20, 2, "kaiba"));
        }

        [Fact]
        public void AdminChangesPointsAndTheComparisonFollows()
        {
            var page = Open(21, "admin");
            Assert.Contains("2 - 1", page.Markup);

            page.FindAll("button.btn-tournament-add-point")[0].Click();
            // Points belong to the duelist, here 214's NumberOfWinMatch, and may drop below zero:
            // 3 lowered four times shows -1 - 1.
            Assert.Equal(3, Store.Duelists.Single(d => d.Id == 214).NumberOfWinMatch);
            Assert.Contains("3 - 1", page.Markup);

            for (var i = 0; i < 4; i++)
            {
                page.FindAll("button.btn-tournament-minus-point")[0].Click();
            }
            Assert.Contains("-1 - 1", page.Markup);
            // Seen by a plain user, the side now at -1 gets the L badge and the other side gets
            // the W badge.
            var results = Open(21, "joey").FindAll("span.badge-status").Select(s => s.TextContent.Trim()).Where(t => t is "W" or "L" or "D");
            Assert.Equal(new[] { "L", "W" }, results.Take(2));
        }

        [Fact]
        public void AdminEditsATeamInTheTeamDialog()
        {
            var page = Open(21, "admin");

            page.FindAll("button.btn-tournament-edit")[1].Click();
            Click(page, "button.btn-primary", "Tăng 1 Rank cho Team");
            // WaitForAssertion retries until the dialog's change reaches the store.
            page.WaitForAssertion(() => Assert.NotNull(Placed(21, 2, "kaiba")));

            page.FindAll("button.btn-tournament-edit")[2].Click();
            Click(page, "button.btn-danger", "Xoá Team khỏi Bracket này");
            Click(page, "button.btn-danger", "Có, Tôi xoá Team khỏi Bracket này");
            page.WaitForAssertion(() => Assert.Null(Placed(21, 1, "joey")));
        }

        [Fact]
        public void AdminEditsARoundsGuidelineButAPlainUserMayNot()
        {
            var page = Open(20, "admin");

            page.FindAll("button.btn-guideline-edit")[0].Click();
            page.Find("textarea").Change("Bo5");
            page.Find("button.btn-guideline-save").Click();
            // The saved text is kept in the first area's Guidelines under round 1.
            Assert.Equal("Bo5", Store.Tournaments.Find(t => t.Id == 20).BracketAreas[0].Guidelines[1]);

            Assert.Empty(Open(20, "joey").FindAll("button.btn-guideline-edit"));
        }

        [Fact]
        public void PlainUserVotesAndTakesTheVoteBack()
        {
            var page = Open(21, "joey");

            // Voting on competitor 210 stores one vote for the top 2; the button then shows as a
            // success button, and clicking it deletes the vote.
            page.FindAll("button.btn-secondary")[0].Click();
            var vote = Assert.Single(Store.Votes);
            Assert.Equal((210, 2), (vote.CompetitorId, vote.TopId));

            page.FindAll("button.btn-success")[0].Click();
            Assert.Empty(Store.Votes);
        }
    }
}
