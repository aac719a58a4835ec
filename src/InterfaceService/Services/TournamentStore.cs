using System.Text.Json;
using YGOVN2.Shared;

namespace InterfaceService.Services
{
    // The in-memory data of the site, seeded from a JSON data file; changes last until the program stops.
    public class TournamentStore
    {
        public List<Tournaments> Tournaments { get; set; } = new List<Tournaments>();
        public List<TournamentsType> TournamentsTypes { get; set; } = new List<TournamentsType>();
        public List<Competitor> Competitors { get; set; } = new List<Competitor>();
        public List<Duelist> Duelists { get; set; } = new List<Duelist>();
        public List<CustomUser> Users { get; set; } = new List<CustomUser>();
        public List<Vote> Votes { get; set; } = new List<Vote>();

        public static TournamentStore Load(string path) => JsonSerializer.Deserialize<TournamentStore>(File.ReadAllText(path));

        public int NextCompetitorId() => Competitors.Select(c => c.Id).DefaultIfEmpty(0).Max() + 1;

        public int NextDuelistId() => Duelists.Select(d => d.Id).DefaultIfEmpty(0).Max() + 1;

        // A detached copy of an item's own data (navigation properties are not copied).
        public static T Copy<T>(T item) => JsonSerializer.Deserialize<T>(JsonSerializer.Serialize(item));
    }
}
