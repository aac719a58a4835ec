/*
 * Exercises the tournament bracket page and the tournament service through bUnit, against the
 * seeded store from the base context. Some tests drive the rendered page by button text and CSS
 * selectors, while others call the service directly. Each test first arranges state by editing
 * Store, then renders or initialises, then asserts on both the markup and the store. Store edits
 * have to happen before Page or InitAllTournamentData so that the service loads them.
 */
extern alias Client;

using Bunit;
using Client::Client.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using YGOVN2.Shared;
using DromePage = Client::SharedTournament.TournamentBracket;

namespace YGOVN2.Tests
{
    public class DromeTests : SiteTestContext
    {
        /// <summary>
        /// The user id that the test expects on duelist 330 after signing in as "joey" and
        /// registering.
        /// </summary>
        private const string Joey = "11111111-1111-4111-8111-000000000005";

        public DromeTests()
        {
            // The organizer code is set to "code". Registering with "code" succeeds, and "wrong"
            // is rejected.
            Services.AddSingleton<IConfiguration>(new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string> { ["Drome:OrganizerCode"] = "code" }).Build());
            Services.AddScoped<IDromeService, DromeService>();
            Services.AddScoped<ApiService>();
        }

        /// <summary>
        /// Resolved from the same container the page renders with, so the tests read the instance
        /// the page used. The waiting test relies on this to see ValidateStatus set by the page.
        /// </summary>
        private IDromeService Service => Services.GetRequiredService<IDromeService>();

        /// <summary>
        /// Single throws if the id is missing from the seed or appears more than once.
        /// </summary>
        private Duelist Duelist(int id) => Store.Duelists.Single(d => d.Id == id);

        /// <summary>
        /// Marks the tournament finished in the store only. Tests call it on 30 so that no
        /// tournament is in play when the page or service loads.
        /// </summary>
        private void Finish(int tournamentId) => Store.Tournaments.Single(t => t.Id == tournamentId).IsFinished = true;

        private IRenderedComponent<DromePage> Page(string userName)
        {
            // Passing null leaves the test signed out.
            if (userName != null)
            {
                SignIn(userName);
            }
            return Render<DromePage>();
        }

        /// <summary>
        /// Matches the trimmed text exactly. First throws if no button has that text.
        /// </summary>
        private static void Click(IRenderedComponent<DromePage> page, string text) =>
            page.FindAll("button").First(b => b.TextContent.Trim() == text).Click();

        // The mod clicks a team of the tournament's tree: the Edit Bracket dialog opens on its round.
        private IRenderedComponent<DromePage> ModEditsTheBracket()
        {
            var page = Page("mod");
            // Clicks the first team of the first rendered round.
            page.FindAll(".tournament-tree__team")[0].Click();
            Assert.Contains("Edit Bracket", page.Markup);
            return page;
        }

        [Fact]
        public void SignedOutTheLinkLeadsToSignIn()
        {
            var page = Page(null);

            Assert.NotNull(page.Find("a[href='signin']"));
            page.Find(".login-icon").Click();
            // The returnUrl is the encoded "/", which points back to the root.
            Assert.EndsWith("/signin?returnUrl=%2F", Services.GetRequiredService<NavigationManager>().Uri);
        }

        [Fact]
        public void ModCreatesATournamentWhenNoneIsPlayed()
        {
            // With tournament 30 finished, the page shows the create form instead of a bracket.
            Finish(30);
            var page = Page("mod");

            Click(page, "Tạo Giải Đấu");
            page.Find("input[type=text].mod-login-input").Change("Drome 3");
            page.Find("#cb_tourament_auto").Change(true);
            Click(page, "Tạo");

            var created = Store.Tournaments.Last();
            // The tuple compares name, type, auto flag and today's date in one assertion.
            Assert.Equal(("Drome 3", DromeService.DromeTypeId, true, DateTime.Today), (created.Name, created.TournamentsTypeId, created.IsAuto, created.Date));
            Assert.Equal("Drome 3", page.Find(".tournament-name-title").TextContent);
        }

        [Fact]
        public void UserRegistersOnlyWithTheOrganizerCode()
        {
            Finish(30);
            var page = Page("joey");
            Click(page, "Đăng Ký Giải Đấu");
            // Selects the radio for duelist 330.
            page.Find("input[name=duelist_id][value='330']").Change("330");

            page.Find("input[type=password]").Change("wrong");
            Click(page, "Xác Nhận");
            Assert.Contains("không đúng", page.Markup);
            // A rejected code leaves the duelist unclaimed.
            Assert.Null(Duelist(330).CustomUserId);

            page.Find("input[type=password]").Change("code");
            Click(page, "Xác Nhận");
            Assert.Equal(Joey, Duelist(330).CustomUserId);
            // A successful registration closes the identity-confirmation dialog.
            Assert.DoesNotContain("Xác Nhận Danh Tính", page.Markup);
        }

        [Fact]
        public void TheTreeShowsAndRefreshReloadsIt()
        {
            var page = Page("joey");
            // Rounds are listed from the latest down.
            Assert.Equal(new[] { "Vòng 2", "Vòng 1" }, page.FindAll(".tournament-tree__round h6").Select(h => h.TextContent));
            // A signed-in user without the mod role gets no unregister list button.
            Assert.Empty(page.FindAll("button.btn-unregister-list"));

            // The score is changed behind the page, so only the refresh can make the new value
            // appear.
            Duelist(310).Score = 9;
            Click(page, "Refresh Tổng Điểm");

            Assert.Contains("Yugi Muto: 9", page.Markup);
        }

        [Fact]
        public void ModAddsAWaitingDuelistToATeam()
        {
            var page = ModEditsTheBracket();
            Click(page, "Edit Đội 1");
            Click(page, "Thêm Đấu Thủ Vào Đội");
            page.FindAll(".team-duelist-pick").First(b => b.TextContent == "Marik Ishtar").Click();

            var joined = Store.Duelists.Single(d => d.CompetitorId == 308 && d.Name == "Marik Ishtar");
            // The added duelist is a new row with CompetitorId 308, ranking 2 and MatchID 3. The
            // waiting entry 308 keeps CompetitorId 0, so it is copied rather than moved.
            Assert.Equal((2, 3, 0), (joined.Ranking, joined.MatchID, Duelist(308).CompetitorId));
            Assert.Contains("Marik Ishtar", page.Find(".tournament-tree__team").TextContent);
        }

        [Fact]
        public void ModChangesADuelistsPointsInTheBracket()
        {
            var page = ModEditsTheBracket();

            page.FindAll("button.btn-tournament-add-point")[0].Click();
            page.FindAll("button.btn-tournament-add-point")[0].Click();
            // Two adds and one minus on the first duelist; the test expects duelist 318 to end at
            // score 1.
            page.FindAll("button.btn-tournament-minus-point")[0].Click();

            Assert.Equal(1, Duelist(318).Score);
        }

        [Fact]
        public void ModRemovesTheRound()
        {
            var page = ModEditsTheBracket();

            Click(page, "Xoá Vòng 2");

            // Removing round 2 deletes every rank-2 competitor of tournament 30, leaving one round
            // in the tree.
            Assert.DoesNotContain(Store.Competitors, c => c.TournamentId == 30 && c.Rank == 2);
            Assert.Single(page.FindAll(".tournament-tree__round"));
        }

        [Fact]
        public void ModRemovesDuelistsWhoHaveNotPlayed()
        {
            // Any eval call returns ids 302 and 308, and the delete then removes those duelists.
            JSInterop.Setup<int[]>("eval", _ => true).SetResult(new[] { 302, 308 });
            var page = Page("mod");

            page.Find("button.btn-unregister-list").Click();
            // The second column holds names, and the assertion also checks their order.
            var listed = page.FindAll("tbody td:nth-child(2)").Select(td => td.TextContent).ToList();
            Assert.Equal(new[] { "Seto Kaiba", "Mokuba Kaiba", "Joey Wheeler", "Tristan Taylor", "Marik Ishtar", "Duke Devlin" }, listed);
            Click(page, "Xoá Đấu Thủ");

            Assert.DoesNotContain(Store.Duelists, d => d.Id is 302 or 308);
        }

        [Fact]
        public void ModRunsTheFinalTally()
        {
            var page = Page("mod");

            Click(page, "Tổng Kết Việt Dã");
            // Yugi Muto heads the final ranking.
            Assert.Equal("Yugi Muto", page.Find(".final-ranking td:nth-child(2)").TextContent);
            page.Find(".btn-convert").Click();

            Assert.True(Store.Tournaments.Single(t => t.Id == 30).IsFinished);
            // After conversion, duelists 300 and 301 hold scores 3 and 2, tournament 30 is
            // finished, and the page reports no current tournament.
            Assert.Equal((3, 2), (Duelist(300).Score, Duelist(301).Score));
            Assert.Contains("Hiện nay không có giải đấu nào", page.Markup);
        }

        [Fact]
        public async Task TheRankTreePairsConsecutiveTeams()
        {
            await Service.InitAllTournamentData();
            var round2 = Service.CurrentRankForAdmin;
            var round1 = round2.Previous.Competitors;

            // The current rank reports round 1 and the previous rank reports round 0.
            Assert.Equal((1, 0), (round2.GetCurrentRound(), round2.Previous.GetCurrentRound()));
            // Consecutive teams pair up: 304 with 305 and 306 with 307, so the opponents read 305,
            // 304, 307, 306.
            Assert.Equal(new[] { 305, 304, 307, 306 }, round1.Select(c => c.GetOpponent().Id));
            // DisplayOrder alternates 0 and 1 within each pair.
            Assert.Equal(new[] { 0, 1, 0, 1 }, round1.Select(c => c.DisplayOrder));
            // A two-duelist team leaves Duelist3 null.
            Assert.Equal(("Yugi Muto", "Tea Gardner", null), (round1[0].Duelist1.Name, round1[0].Duelist2.Name, round1[0].Duelist3));

            // An extra competitor appended to rank 2 has no team after it to pair with, so its
            // opponent is null.
            Store.Competitors.Add(new Competitor { Id = 399, TournamentId = 30, Rank = 2, DateCreated = DateTime.Now });
            await Service.InitAllTournamentData();
            Assert.Null(Service.CurrentRankForAdmin.Competitors.Last().GetOpponent());
        }

        [Fact]
        public async Task AutomaticPlayDrawsTheWinnersOnceEveryMatchIsDecided()
        {
            Store.Tournaments.Single(t => t.Id == 30).IsAuto = true;
            await Service.InitAllTournamentData();
            // Removing round 2 makes the automatic run draw it again from the decided round 1.
            await Service.RemoveRank(Service.CurrentRankForAdmin);

            await Service.RunAutoTournament();
            var round2 = Store.Competitors.Where(c => c.TournamentId == 30 && c.Rank == 2).Select(c => c.Name).OrderBy(n => n);
            // Names are sorted so the assertion does not depend on draw order.
            Assert.Equal(new[] { "Đội Mai", "Đội Yugi" }, round2);

            await Service.RunAutoTournament();
            // A second run adds no rank 3 and marks no rank-2 winner, because the new round 2 has
            // no decided matches.
            Assert.DoesNotContain(Store.Competitors, c => c.Rank == 3 || c.Rank == 2 && c.IsWin);
        }

        [Fact]
        public async Task AnAutomaticTournamentStartsOnItsDayAndOnlyWithTeams()
        {
            Finish(30);
            // Moving tournament 31 to today makes it the one the automatic run starts.
            Store.Tournaments.Single(t => t.Id == 31).Date = DateTime.Today;
            await Service.InitAllTournamentData();
            await Service.RunAutoTournament();
            // Starting the tournament creates its two rank-1 teams.
            Assert.Equal(2, Store.Competitors.Count(c => c.TournamentId == 31 && c.Rank == 1));

            await Service.CreateTournament("Empty", DateTime.Today, true);
            await Service.RunAutoTournament();
            // A tournament with no teams does not start, so there is no current rank.
            Assert.Null(Service.CurrentRankForAdmin);
        }

        [Fact]
        public async Task ADuelistWhoseTeamIsOutWaitsForATeamAfterRegistering()
        {
            var page = Page("kaiba");
            // Waits up to ten seconds for the page's asynchronous load to set ValidateStatus.
            Assert.True(SpinWait.SpinUntil(() => Service.ValidateStatus != null, 10000));
            var kaiba = Store.Users.Single(u => u.UserName == "kaiba").Id;

            Assert.Equal(CompetitorStatus.Loss, Service.GetStatus());
            // A null team registers kaiba without placing him in any team.
            Assert.True(await Service.Register(null, 0, "code"));

            Assert.Contains(Service.RegisteredDuelists, d => d.CustomUserId == kaiba && d.Name == "Seto Kaiba");
        }

        [Fact]
        public async Task ATeamOfOneChangesItsDuelistAndKeepsPlaying()
        {
            await Service.InitAllTournamentData();
            await Service.RemoveDuelistFromTeam(Service.CurrentRankForAdmin.Previous.Competitors[0]);
            var team = Service.CurrentRankForAdmin.Previous.Competitors[0];
            // Removing one duelist leaves the first round-1 team with a single member.
            Assert.Equal(1, team.DuelistAmount);

            await Service.ChangeTeamDuelist(team, Duelist(309));

            Assert.Equal(new[] { "Duke Devlin" }, Store.Duelists.Where(d => d.CompetitorId == 304).Select(d => d.Name));
            // After the change, team 304 holds only Duke Devlin, and duelist 309's own row keeps
            // CompetitorId 0.
            Assert.Equal(0, Duelist(309).CompetitorId);
        }

        [Fact]
        public async Task ANewDuelistJoinsATeamLast()
        {
            SignIn("joey");
            Finish(30);
            await Service.InitAllTournamentData();

            Assert.True(await Service.Register(Service.TournamentTeamData.Teams[0], 0, "code"));

            // The new duelist is appended last in the team with MatchID 3.
            Assert.Equal(("Joey Wheeler", 3), (Service.TournamentTeamData.Teams[0].Duelist.Last().Name, Service.TournamentTeamData.Teams[0].Duelist.Last().MatchID));
        }
    }
}
