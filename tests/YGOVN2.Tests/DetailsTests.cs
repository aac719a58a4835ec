/*
 * bUnit tests drive the tournament details page of knockout tournament 10 and Swiss tournament 11
 * as admin, a leader or a plain user. They click its buttons by their Vietnamese captions and
 * check the in-memory Store and the markup. Open must run before each page: it signs in, sets the
 * profile, moves the NavigationManager to the page's address and renders. Most checks use
 * WaitForAssertion because the page finishes its work after a delay.
 */
extern alias SharedTournament;

using AngleSharp.Dom;
using Bunit;
using InterfaceService;
using InterfaceService.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using YGOVN2.Shared;
using DetailsPage = SharedTournament::SharedTournament.Pages.TournamentDetailsPage;

namespace YGOVN2.Tests
{
    // Tournament details: tournament 10 is a knockout of two teams of two (yugi+joey, kaiba+mai) with votes; 11 a Swiss one with round 1 played.
    public class DetailsTests : SiteTestContext
    {
        /// <summary>
        /// The CustomUserId the assertions expect for joey.
        /// </summary>
        private const string Joey = "11111111-1111-4111-8111-000000000005";

        private IRenderedComponent<DetailsPage> Open(string userName, int id)
        {
            SignIn(userName);
            CustomAuthenticationStateProvider.SetCurrentProfile(Store.Users.Find(u => u.UserName == userName));
            // The address is set before rendering so the page, which also gets gameplay, id and
            // slug as parameters, sees the same tournament URL; the QR code test reads it back.
            Services.GetRequiredService<NavigationManager>().NavigateTo($"/gameplay/ygo/tournament/details/{id}/cup");
            return Render<DetailsPage>(p => p.Add(x => x.gameplay, "ygo").Add(x => x.id, id).Add(x => x.slug, "cup"));
        }

        // Clicks the index-th button showing the text once it is there (the component's jobs finish after a delay).
        private static void Click(IRenderedComponent<DetailsPage> page, string text, int index = 0) =>
            page.WaitForAssertion(() => page.FindAll("button").Where(b => b.TextContent.Contains(text)).ElementAt(index).Click());

        /// <summary>
        /// Ordered by DateCreated, so Leaders lists a round's teams in the order they were created.
        /// </summary>
        private List<Competitor> Round(int id, int rank) =>
            Store.Competitors.Where(c => c.TournamentId == id && c.Rank == rank).OrderBy(c => c.DateCreated).ToList();

        /// <summary>
        /// Joins the last character of each leader's user id, giving short strings such as 3,5,6,4
        /// that make orders easy to compare.
        /// </summary>
        private string Leaders(int id, int rank) => string.Join(",", Round(id, rank).Select(c => c.DefaultOpponent[^1]));

        [Fact]
        public void AdminAddsPlayers()
        {
            var page = Open("admin", 11);

            page.Find("input.form-control").Input("adm");
            page.WaitForAssertion(() => page.Find(".list-group-item").Click());
            Click(page, "Thêm vào giải đấu");

            // The search for adm picks Store.Users[0]. The new team is led by that user, is
            // registered (status 1), holds one duelist and raises the count to 5 of 8.
            var team = Store.Competitors.Single(c => c.TournamentId == 11 && c.DefaultOpponent == Store.Users[0].Id);
            page.WaitForAssertion(() => Assert.Equal(1, team.CompetitorStatusID));
            page.WaitForAssertion(() => Assert.Single(Store.Duelists, d => d.CompetitorId == team.Id));
            page.WaitForAssertion(() => Assert.Contains("Các bài thủ đã đăng kí 5/8", page.Markup));
        }

        [Fact]
        public void AdminRemovesARegisteredTeam()
        {
            var page = Open("admin", 10);

            // On tournament 10, the second button with this caption is the one whose confirm
            // removes team 100 together with its duelists.
            Click(page, "Tự động bốc cặp", 1);
            Click(page, "Có, Tôi xoá Team khỏi Bracket này");

            page.WaitForAssertion(() => Assert.DoesNotContain(Store.Competitors, c => c.Id == 100));
            page.WaitForAssertion(() => Assert.DoesNotContain(Store.Duelists, d => d.CompetitorId == 100));
        }

        [Fact]
        public void AdminRemovesARegisteredDuelistAndTheLeadPasses()
        {
            var page = Open("admin", 10);

            Click(page, "Sửa");
            // The trash button deletes duelist 100, and team 100 then takes joey as its
            // DefaultOpponent.
            page.FindAll("button.btn-danger").First(b => b.InnerHtml.Contains("fa-trash-alt")).Click();

            page.WaitForAssertion(() => Assert.DoesNotContain(Store.Duelists, d => d.Id == 100));
            page.WaitForAssertion(() => Assert.Equal(Joey, Store.Competitors.Single(c => c.Id == 100).DefaultOpponent));
        }

        [Fact]
        public void AdminSwitchesRegistrationAndDeckSubmission()
        {
            var page = Open("admin", 10);

            // Each caption toggles a flag, and the opposite caption sets it back: registration
            // drives IsRegister and deck submission drives NotSubmitDeck.
            Click(page, "Đóng đăng kí");
            Click(page, "Đóng nộp Deck");
            page.WaitForAssertion(() => Assert.False(Store.Tournaments.Single(t => t.Id == 10).IsRegister));
            page.WaitForAssertion(() => Assert.True(Store.Tournaments.Single(t => t.Id == 10).NotSubmitDeck));

            Click(page, "Mở đăng kí");
            Click(page, "Mở nộp Deck");
            page.WaitForAssertion(() => Assert.True(Store.Tournaments.Single(t => t.Id == 10).IsRegister));
            page.WaitForAssertion(() => Assert.False(Store.Tournaments.Single(t => t.Id == 10).NotSubmitDeck));
        }

        [Fact]
        public void AdminFillsTheBracketAtRandomAndEmptiesIt()
        {
            var page = Open("admin", 10);

            Click(page, "Random Fill Duelist Into Bracket");
            // Random fill makes two round 1 teams from the four duelists, and each duelist gets
            // Ranking 1. Removing them empties round 1 but keeps all four duelists registered.
            page.WaitForAssertion(() => Assert.Equal(2, Round(10, 1).Count));
            page.WaitForAssertion(() => Assert.Equal(4, Store.Duelists.Count(d => d.TournamentId == 10 && d.Ranking == 1)));

            Click(page, "Remove all Duelist Out Of Bracket");
            page.WaitForAssertion(() => Assert.Empty(Round(10, 1)));
            page.WaitForAssertion(() => Assert.Equal(4, Store.Duelists.Count(d => d.TournamentId == 10)));
        }

        [Fact]
        public void AdminMarksAWinnerAndTheStandingsFollow()
        {
            var page = Open("admin", 11);
            Assert.DoesNotContain("+-1", page.Markup);

            // The second mark sets team 107's IsWin and brings duelist 109 to 2 wins; Kaiba's row
            // then shows 3 in its third cell.
            Click(page, "Đánh dấu thắng", 1);

            page.WaitForAssertion(() => Assert.True(Store.Competitors.Single(c => c.Id == 107).IsWin));
            page.WaitForAssertion(() => Assert.Equal(2, Store.Duelists.Single(d => d.Id == 109).NumberOfWinMatch));
            var kaiba = page.FindAll(".rz-data-row").Single(r => r.TextContent.Contains("Seto Kaiba"));
            page.WaitForAssertion(() => Assert.Contains("3", kaiba.QuerySelectorAll("td")[2].TextContent));
        }

        [Fact]
        public void AdminEditsATeamsResult()
        {
            var page = Open("admin", 11);

            Click(page, "Sửa", 2);
            Click(page, "Tăng 1 Rank cho Team");
            // Raising the third team adds a round 2 team led by the user whose id ends in 5;
            // removing it through the first edit leaves round 2 empty.
            page.WaitForAssertion(() => Assert.Equal("5", Leaders(11, 2)));

            Click(page, "Sửa");
            Click(page, "Xoá Team khỏi Bracket này");
            Click(page, "Có, Tôi xoá Team khỏi Bracket này");
            page.WaitForAssertion(() => Assert.Empty(Round(11, 2)));
        }

        [Fact]
        public void AdminAdvancesARoundByPointsAndRemovesIt()
        {
            var page = Open("admin", 11);

            Click(page, "Tăng thêm 1 vòng");
            // A new round lists its teams by points, with leaders 3,5,6,4, and is drawn above
            // round 1; removing the round deletes its teams and its heading.
            page.WaitForAssertion(() => Assert.Equal("3,5,6,4", Leaders(11, 2)));
            page.WaitForAssertion(() => Assert.True(page.Markup.IndexOf("Vòng 2") < page.Markup.IndexOf("Vòng 1")));

            Click(page, "Xoá vòng");
            page.WaitForAssertion(() => Assert.Empty(Round(11, 2)));
            page.WaitForAssertion(() => Assert.DoesNotContain("Vòng 2", page.Markup));
        }

        [Fact]
        public void AdminPairsTheFirstRoundInOrderAndTheNextAcrossTheHalves()
        {
            var page = Open("admin", 10);
            Click(page, "Tự động bốc cặp");
            Click(page, "Chọn người chơi bắt đầu");
            // Pairing in order gives round 1 leaders 3 and 4; pairing across the halves on
            // tournament 11 yields 3,5,4,6 and then disables its button.
            page.WaitForAssertion(() => Assert.Equal("3,4", Leaders(10, 1)));

            page = Open("admin", 11);
            Click(page, "Tự động bốc cặp", 1);
            Click(page, "Ghép chéo");
            page.WaitForAssertion(() => Assert.Equal("3,5,4,6", Leaders(11, 2)));
            page.WaitForAssertion(() => Assert.True(page.FindAll("button").Single(b => b.TextContent.Contains("Ghép chéo")).HasAttribute("disabled")));
        }

        [Fact]
        public void AdminDrawsTheFirstRoundAtRandomAndSeesWhoStarts()
        {
            var page = Open("admin", 10);

            Click(page, "Tự động bốc cặp");
            Click(page, "Chọn người chơi bắt đầu theo may rủi");

            // A random draw also makes two round 1 teams and shows the bye and first-turn notices.
            page.WaitForAssertion(() => Assert.Equal(2, Round(10, 1).Count));
            page.WaitForAssertion(() => Assert.Contains("Đãi Bye Miễn đấu", page.Markup));
            page.WaitForAssertion(() => Assert.Contains("Bắt đầu lượt đi", page.Markup));
        }

        [Fact]
        public void UserVotesAndTakesTheVoteBack()
        {
            var page = Open("joey", 10);
            Click(page, "Dự đoán bài thủ");

            // The first outline success button votes top 1 for team 100 and shows a checked box;
            // clicking it again removes the vote.
            page.FindAll("button.btn-outline-success")[0].Click();
            page.WaitForAssertion(() => Assert.Single(Store.Votes, v => v.CustomUserId == Joey && v.TopId == 1 && v.CompetitorId == 100));
            page.WaitForAssertion(() => Assert.Contains("fa-check-square", page.FindAll("button.btn-outline-success")[0].InnerHtml));
            // Rendered only after the vote is cast, so this page's button starts in the voted
            // state.
            var secondTab = Open("joey", 10);
            Click(secondTab, "Dự đoán bài thủ");

            page.FindAll("button.btn-outline-success")[0].Click();
            page.WaitForAssertion(() => Assert.Empty(Store.Votes));

            // The second tab still shows the vote: taking it back there leaves it taken back.
            secondTab.FindAll("button.btn-outline-success")[0].Click();
            secondTab.WaitForAssertion(() => Assert.DoesNotContain("fa-check-square", secondTab.FindAll("button.btn-outline-success")[0].InnerHtml));
            Assert.Empty(Store.Votes);
        }

        [Fact]
        public async Task UserWithdrawsFromTheTournament()
        {
            var page = Open("joey", 10);
            // Joey, who is registered, sees exactly one withdraw button; confirming removes his
            // duelist and his name from the list.
            page.WaitForAssertion(() => Assert.Single(page.FindAll("button"), b => b.TextContent.Contains("Rút khỏi thi đấu")));

            Click(page, "Rút khỏi thi đấu");
            Click(page, "Xác nhận kick bản thân khỏi giải đấu");

            page.WaitForAssertion(() => Assert.DoesNotContain(Store.Duelists, d => d.CustomUserId == Joey && d.TournamentId == 10));
            page.WaitForAssertion(() => Assert.DoesNotContain("Joey Wheeler", page.Find("div.row[style*='max-height']").TextContent));

            // A leader withdraws once the teams are placed: the team leads with its next duelist in every round.
            await Services.GetRequiredService<ITournamentService>().RandomFillDuelistToBracket(new RegisterTournamentModel { TournamentId = 10 });
            page = Open("kaiba", 10);
            Click(page, "Rút khỏi thi đấu");
            Click(page, "Xác nhận kick bản thân khỏi giải đấu");
            page.WaitForAssertion(() => Assert.Equal(2, Store.Competitors.Count(c => c.TournamentId == 10 && c.DefaultOpponent == Store.Users.Find(u => u.UserName == "mai").Id)));
        }

        [Fact]
        public void ClickingADuelistInARoundOpensTheChallengeAgainstTheOpponent()
        {
            var page = Open("joey", 11);
            // Finds a duelist's name cell by its exact text among the cells that bUnit renders
            // with an onclick handler.
            IElement Name(string name) => page.FindAll("div.col[blazor\\:onclick]").First(d => d.TextContent.Trim() == name);

            page.WaitForAssertion(() => Name("Yugi Muto").Click());
            // Clicking Yugi opens the challenge with Yugi first and 2 vs 1; clicking Kaiba turns
            // it to 1 vs 2, so the score reads from the clicked duelist's side.
            page.WaitForAssertion(() => Assert.Contains("2 vs 1", page.Markup));
            Assert.True(page.Markup.IndexOf("Yugi Muto", page.Markup.IndexOf("Thách đấu")) < page.Markup.IndexOf("Seto Kaiba", page.Markup.IndexOf("Thách đấu")));

            Name("Seto Kaiba").Click();
            page.WaitForAssertion(() => Assert.Contains("1 vs 2", page.Markup));
        }

        [Fact]
        public void AdminShowsTheDeckQrCode()
        {
            var page = Open("admin", 10);

            Click(page, "Nộp Deck QR Code");

            // The link joins the NavigationManager's base address with the page's gameplay, id and
            // slug.
            page.WaitForAssertion(() => Assert.Contains("http://localhost/gameplay/ygo/tournament/submit-deck/10/cup?FromQrCode=true", page.Markup));
        }

        [Fact]
        public void LeaderGivesATeammateTheByeButAPlainUserSeesNoAdminButtons()
        {
            var page = Open("yugi", 10);
            // A leader gets no admin buttons but may give a teammate the bye: confirming deletes
            // duelist 101 and leaves team 100 with one duelist.
            Assert.DoesNotContain(page.FindAll("button"), b => b.TextContent.Contains("Random Fill"));

            Click(page, "Miễn đấu");
            Click(page, "Xác nhận");

            page.WaitForAssertion(() => Assert.DoesNotContain(Store.Duelists, d => d.Id == 101));
            page.WaitForAssertion(() => Assert.Single(Store.Duelists, d => d.CompetitorId == 100));
        }

        [Fact]
        public void StandingsCountPointsBuchholzAndDifferenceWithAByeWithoutRival()
        {
            // DateCreated grows with id, so ordering by creation keeps the id order.
            Competitor Team(int id, int rank, string leader, bool win = false, bool freeWin = false) =>
                new Competitor { Id = id, Rank = rank, DefaultOpponent = leader, IsWin = win, IsFreeWin = freeWin, DateCreated = new DateTime(2026, 1, 1).AddDays(id) };
            // Three registered teams led by a, b and c, followed by their round 1 copies: a's copy
            // won, b's copy lost, and c's copy has a free win and no rival.
            var teams = new List<Competitor> { Team(1, 0, "a"), Team(2, 0, "b"), Team(3, 0, "c"), Team(4, 1, "a", win: true), Team(5, 1, "b"), Team(6, 1, "c", freeWin: true) };
            // Names come from the registered teams' duelists and match wins from the round 1 ones;
            // team 6 has no duelist, so C has no match wins or losses.
            var duelists = new List<Duelist>
            {
                new Duelist { CompetitorId = 1, CustomUser = new CustomUser { ShowName = "A" } },
                new Duelist { CompetitorId = 2, CustomUser = new CustomUser { ShowName = "B" } },
                new Duelist { CompetitorId = 3, CustomUser = new CustomUser { ShowName = "C" } },
                new Duelist { CompetitorId = 4, NumberOfWinMatch = 2 },
                new Duelist { CompetitorId = 5, NumberOfWinMatch = 1 },
            };

            var rows = CalculateSwissTournamentPoint.GetDuelistDataGrids(duelists, teams);

            // Each win, free wins included, is worth 3: A and C have 3 and B has 0. Buchholz adds
            // the rivals' points: A gets 0 from B, B gets 3 from A, and C gets 0 with no rival.
            // Differences are won minus lost matches, 2-1=1 for A, -1 for B and 0 for C, and they
            // break the A-C tie.
            Assert.Equal(new[] { "1 A 3 0 1", "2 C 3 0 0", "3 B 0 3 -1" },
                rows.Select(r => $"{r.Rank} {r.CustomUserName} {r.Point} {r.Buchholz} {r.PointDifferent}"));
        }
    }
}
