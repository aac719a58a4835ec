/*
 * bUnit tests render the bracket page of grid tournament 1 or round-robin tournament 2 as
 * different signed-in users, click its controls and check the grid entries kept in Store and the
 * rendered markup.
 */
extern alias LanlaBex;

using Bunit;
using InterfaceService.Services;
using YGOVN2.Shared;
using BracketPage = LanlaBex::LanlaBex.Pages.BracketPage;

namespace YGOVN2.Tests
{
    public class BracketGridTests : SiteTestContext
    {
        /// <summary>
        /// Looks an entry up by Id across every tournament's grid; Single throws if no entry, or
        /// more than one entry, has that Id.
        /// </summary>
        private TournamentBracketGrid Entry(int id) => Store.Tournaments.SelectMany(t => t.TournamentBracketGrids).Single(g => g.Id == id);

        [Fact]
        public void AdminRaisesAndLowersAnEntrysPoints()
        {
            SignIn("admin");
            var page = Render<BracketPage>(p => p.Add(x => x.id, 1));

            page.FindAll("button.btn-tournament-add-point")[0].Click();
            page.FindAll("button.btn-tournament-add-point")[0].Click();
            page.FindAll("button.btn-tournament-minus-point")[0].Click();

            Assert.Equal(3, Entry(1).Point);
        }

        [Fact]
        public void AdminEditsAnEntrysResult()
        {
            SignIn("admin");
            var page = Render<BracketPage>(p => p.Add(x => x.id, 1));

            // The second edit button belongs to entry 2; confirming with the success button must
            // set its Winner and mark the second team element as the winner.
            page.FindAll("button.btn-tournament-edit")[1].Click();
            page.Find("button.btn-success").Click();

            Assert.True(Entry(2).Winner);
            Assert.Contains("tournament-bracket__team--winner", page.FindAll(".tournament-bracket__team")[1].ClassName);
        }

        [Fact]
        public void OwnerMayEditButAPlainUserMayNot()
        {
            SignIn("yugi");
            // The owner gets the point buttons that a plain user of the same grid doesn't; the
            // plain user still sees the rounds.
            Assert.NotEmpty(Render<BracketPage>(p => p.Add(x => x.id, 1)).FindAll("button.btn-tournament-add-point"));

            SignIn("joey");
            var page = Render<BracketPage>(p => p.Add(x => x.id, 1));
            Assert.Empty(page.FindAll("button.btn-tournament-add-point"));
            Assert.Contains("Round #3", page.Markup);
        }

        [Fact]
        public void RoundRobinShowsTheWinLoseTable()
        {
            SignIn("joey");
            var page = Render<BracketPage>(p => p.Add(x => x.id, 2));

            var cells = page.FindAll("tbody tr")[0].QuerySelectorAll("td").Select(td => td.TextContent.Trim()).ToList();
            Assert.Equal(new[] { "-", "W", "W" }, cells);
            Assert.Contains("MATCH 6", page.Markup);
        }
    }
}
