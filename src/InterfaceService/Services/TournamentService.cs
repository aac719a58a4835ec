/*
 * Implements the tournament operations on the shared TournamentStore, locking the store for each
 * read or change so that calls from different circuits do not interleave. Reads return copies
 * assembled with their related users, teams, duelists and votes, and edits replace the stored item
 * with the same id by a copy. A team's registration has Rank 0; placing it in a round adds a new
 * competitor with that round as Rank, plus copies of its duelists. The same team therefore appears
 * once per round, tied across rounds by DefaultOpponent, its leader's user id. The round methods
 * draw or rank the last round's teams and hand them to PlaceInRound, which pairs neighbours.
 */
using YGOVN2.Shared;

namespace InterfaceService.Services
{
    // ITournamentService over the in-memory store: callers get copies, and every change is written back to the store.
    public class TournamentService : ITournamentService
    {
        private readonly TournamentStore _store;

        public TournamentService(TournamentStore store)
        {
            _store = store;
        }

        public Task<Tournaments> GetTournament(int id)
        {
            lock (_store)
            {
                var stored = _store.Tournaments.Find(t => t.Id == id);
                if (stored == null)
                {
                    // A missing id gives null, not an error.
                    return Task.FromResult<Tournaments>(null);
                }
                var tournament = TournamentStore.Copy(stored);
                // A tournament whose type is not in the store gets an empty type.
                tournament.TournamentsType = TournamentStore.Copy(_store.TournamentsTypes.Find(t => t.Id == stored.TournamentsTypeId) ?? new TournamentsType());
                tournament.CustomUser = TournamentStore.Copy(_store.Users.Find(u => u.Id == stored.CreatedBy));
                return Task.FromResult(tournament);
            }
        }

        public Task<TournamentTeamAndDuelistModel> GetTournamentTeamAndDuelistModel(int id)
        {
            lock (_store)
            {
                var votes = _store.Votes.Where(v => v.TournamentId == id).ToList();
                var competitors = _store.Competitors.Where(c => c.TournamentId == id).Select(TournamentStore.Copy).ToList();
                var duelists = _store.Duelists.Where(d => d.TournamentId == id).Select(TournamentStore.Copy).ToList();
                foreach (var competitor in competitors)
                {
                    // The votes are the store's own objects, unlike the teams and duelists, which
                    // are copies.
                    competitor.Votes = votes.Where(v => v.CompetitorId == competitor.Id).ToList();
                    competitor.Duelist = duelists.Where(d => d.CompetitorId == competitor.Id).ToList();
                }
                foreach (var duelist in duelists)
                {
                    // A duelist without a matching user gets an empty user.
                    duelist.CustomUser = TournamentStore.Copy(_store.Users.Find(u => u.Id == duelist.CustomUserId)) ?? new CustomUser();
                    // Each duelist carries its team's votes; a duelist with no team (CompetitorId
                    // 0) gets the votes whose CompetitorId is 0.
                    duelist.VoteList = votes.Where(v => v.CompetitorId == duelist.CompetitorId).ToList();
                }
                return Task.FromResult(new TournamentTeamAndDuelistModel { Competitor = competitors, Duelist = duelists });
            }
        }

        public Task EditTournaments(Tournaments tournament) => Replace(_store.Tournaments, tournament, t => t.Id == tournament.Id);

        public Task EditTournamentBracketGrid(TournamentBracketGrid grid)
        {
            lock (_store)
            {
                foreach (var tournament in _store.Tournaments)
                {
                    // Every tournament holding a grid with this id gets the copy.
                    var index = tournament.TournamentBracketGrids.FindIndex(g => g.Id == grid.Id);
                    if (index != -1)
                    {
                        tournament.TournamentBracketGrids[index] = TournamentStore.Copy(grid);
                    }
                }
            }
            return Task.CompletedTask;
        }

        public Task EditCompetitor(Competitor competitor) => Replace(_store.Competitors, competitor, c => c.Id == competitor.Id);

        public Task EditDuelist(Duelist duelist) => Replace(_store.Duelists, duelist, d => d.Id == duelist.Id);

        public Task DeleteCompetitor(Competitor competitor)
        {
            lock (_store)
            {
                RemoveCompetitors(c => c.Id == competitor.Id);
            }
            return Task.CompletedTask;
        }

        public Task UpgradeRankCompetitor(Competitor competitor)
        {
            lock (_store)
            {
                var stored = _store.Competitors.Find(c => c.Id == competitor.Id);
                // Skips the promotion when the same team, identified by its leader, is already in
                // the next round, so a repeated call adds no second copy.
                if (stored != null && !_store.Competitors.Exists(c => c.TournamentId == stored.TournamentId && c.Rank == stored.Rank + 1 && c.DefaultOpponent == stored.DefaultOpponent))
                {
                    PlaceInRound(stored, stored.Rank + 1, DateTime.Now);
                }
            }
            return Task.CompletedTask;
        }

        public Task RemoveRegisterTeam(Competitor competitor)
        {
            lock (_store)
            {
                var stored = _store.Competitors.Find(c => c.Id == competitor.Id);
                if (stored != null)
                {
                    // Removes the team from registration and from every round, since all its
                    // copies share the leader's id.
                    RemoveCompetitors(c => c.TournamentId == stored.TournamentId && c.DefaultOpponent == stored.DefaultOpponent);
                }
            }
            return Task.CompletedTask;
        }

        public Task RemoveRegisterDuelist(Duelist duelist)
        {
            lock (_store)
            {
                _store.Duelists.RemoveAll(d => d.Id == duelist.Id);
                var team = _store.Competitors.Find(c => c.Id == duelist.CompetitorId);
                if (team != null)
                {
                    // Members are ordered by MatchID, so members[0] becomes the new leader below;
                    // a team left with no duelists is removed together with its votes.
                    var members = _store.Duelists.Where(d => d.CompetitorId == team.Id).OrderBy(d => d.MatchID).ToList();
                    if (members.Count == 0)
                    {
                        RemoveCompetitors(c => c.Id == team.Id);
                    }
                    else if (team.DefaultOpponent == duelist.CustomUserId)
                    {
                        // The team's copies in the rounds follow the new leader.
                        _store.Competitors.FindAll(c => c == team || duelist.CustomUserId != null && c.TournamentId == team.TournamentId && c.DefaultOpponent == duelist.CustomUserId)
                            .ForEach(c => c.DefaultOpponent = members[0].CustomUserId);
                    }
                }
            }
            return Task.CompletedTask;
        }

        public Task RemoveRound(Competitor competitor)
        {
            lock (_store)
            {
                // Registrations (Rank 0) are never removed this way, only whole rounds.
                if (competitor.Rank != 0)
                {
                    RemoveCompetitors(c => c.TournamentId == competitor.TournamentId && c.Rank == competitor.Rank);
                }
            }
            return Task.CompletedTask;
        }

        public Task RandomFillDuelistToBracket(RegisterTournamentModel model)
        {
            lock (_store)
            {
                // Draws the first round only while no round exists, so a repeated call cannot draw
                // it twice.
                if (!_store.Competitors.Exists(c => c.TournamentId == model.TournamentId && c.Rank != 0))
                {
                    PlaceInRound(Shuffle(RoundTeams(model.TournamentId, 0)), 1);
                }
            }
            return Task.CompletedTask;
        }

        public Task RemoveAllDuelistFromBracket(RegisterTournamentModel model)
        {
            lock (_store)
            {
                // All rounds go; the registered teams stay.
                RemoveCompetitors(c => c.TournamentId == model.TournamentId && c.Rank != 0);
            }
            return Task.CompletedTask;
        }

        // The teams of the last round, ranked by their points so far (a win or a free win 3, a tie 1), play the next round in that order.
        public Task Up1RankSwissRoundRobin(Tournaments tournament)
        {
            lock (_store)
            {
                var round = LastRound(tournament.Id);
                // Points are summed per leader over every round, so a team with one win and one
                // tie has 4; teams without a leader share the empty-string key, because a
                // dictionary key cannot be null.
                var points = _store.Competitors.Where(c => c.TournamentId == tournament.Id && c.Rank != 0)
                    .GroupBy(c => c.DefaultOpponent)
                    .ToDictionary(g => g.Key ?? string.Empty, g => g.Sum(Point));
                // OrderByDescending is stable, so teams with equal points keep their order of
                // entry into the last round.
                PlaceInRound(RoundTeams(tournament.Id, round).OrderByDescending(c => points.GetValueOrDefault(c.DefaultOpponent ?? string.Empty)).ToList(), round + 1);
            }
            return Task.CompletedTask;
        }

        public Task Up1RankSwissRoundRobinRandom(Tournaments tournament)
        {
            lock (_store)
            {
                var round = LastRound(tournament.Id);
                PlaceInRound(Shuffle(RoundTeams(tournament.Id, round)), round + 1);
            }
            return Task.CompletedTask;
        }

        // The winners of the last round (every registered team before the first) are drawn at random into the next one.
        public Task Up1RankEliminationRandom(Tournaments tournament)
        {
            lock (_store)
            {
                var round = LastRound(tournament.Id);
                // Round 0 means no round exists yet, so every registered team is drawn.
                var teams = RoundTeams(tournament.Id, round).Where(c => round == 0 || c.IsWin || c.IsFreeWin).ToList();
                // With one winner left the final is decided and no round is added. For example,
                // five teams give round 1 two matches and a free win, round 2 one match and a free
                // win, and round 3 the final between two.
                if (teams.Count > 1 || round == 0)
                {
                    PlaceInRound(Shuffle(teams), round + 1);
                }
            }
            return Task.CompletedTask;
        }

        public Task<List<VoteView>> GetVote(VoteViewRequest request)
        {
            lock (_store)
            {
                // Votes store the user id as text, so the request's id is compared in its string
                // form.
                var userId = request.UserId.ToString();
                return Task.FromResult(_store.Votes.Where(v => v.TournamentId == request.TournamentId && v.CustomUserId == userId)
                    .GroupBy(v => v.TopId)
                    .Select(g => new VoteView { TopVote = g.Key, CompetitorIds = g.Select(v => v.CompetitorId).ToList() })
                    .ToList());
            }
        }

        // A vote for a team in a top N, counted once however often it is registered.
        public Task RegisterVote(VoteRequest request)
        {
            lock (_store)
            {
                if (!_store.Votes.Exists(v => IsVote(v, request)))
                {
                    _store.Votes.Add(new Vote { TournamentId = request.TournamentId, CompetitorId = request.CompetitorId, CustomUserId = request.UserId.ToString(), TopId = request.TopVote });
                }
            }
            return Task.CompletedTask;
        }

        public Task CancelVote(VoteRequest request)
        {
            lock (_store)
            {
                // Removes every stored copy of the same vote.
                _store.Votes.RemoveAll(v => IsVote(v, request));
            }
            return Task.CompletedTask;
        }

        private static bool IsVote(Vote vote, VoteRequest request) => vote.TournamentId == request.TournamentId && vote.CustomUserId == request.UserId.ToString()
            && vote.TopId == request.TopVote && vote.CompetitorId == request.CompetitorId;

        /// <summary>
        /// The stored item becomes a copy, so later changes to the caller's object reach the store
        /// only through another edit; an unknown id changes nothing.
        /// </summary>
        private Task Replace<T>(List<T> items, T item, Predicate<T> match)
        {
            lock (_store)
            {
                var index = items.FindIndex(match);
                if (index != -1)
                {
                    items[index] = TournamentStore.Copy(item);
                }
            }
            return Task.CompletedTask;
        }

        private static int Point(Competitor competitor) => competitor.IsWin || competitor.IsFreeWin ? 3 : competitor.IsTie ? 1 : 0;

        /// <summary>
        /// Zero when the tournament has no teams; the round methods read that as only registrations
        /// existing.
        /// </summary>
        private int LastRound(int tournamentId) =>
            _store.Competitors.Where(c => c.TournamentId == tournamentId).Select(c => c.Rank).DefaultIfEmpty(0).Max();

        /// <summary>
        /// This is entry order: PlaceInRound gives each placed team a later DateCreated than the
        /// team before it, and Id breaks ties.
        /// </summary>
        private List<Competitor> RoundTeams(int tournamentId, int round) =>
            _store.Competitors.Where(c => c.TournamentId == tournamentId && c.Rank == round).OrderBy(c => c.DateCreated).ThenBy(c => c.Id).ToList();

        /// <summary>
        /// Each team gets one random key and the list is sorted by it, giving a random order.
        /// </summary>
        private static List<Competitor> Shuffle(List<Competitor> teams) => teams.OrderBy(_ => Random.Shared.Next()).ToList();

        // Places the teams in a round in the given order: consecutive teams meet; an odd one out wins by default.
        private void PlaceInRound(List<Competitor> teams, int round)
        {
            // One start time for the whole round, with one tick added per team, gives strictly
            // increasing DateCreated values, so RoundTeams and the page read the teams back in
            // this order and rebuild the same pairs.
            var start = DateTime.Now;
            for (var i = 0; i < teams.Count; i++)
            {
                var placed = PlaceInRound(teams[i], round, start.AddTicks(i));
                // Only the last team of an odd count gets the free win: with five teams, the first
                // meets the second, the third meets the fourth, and the fifth wins by default.
                placed.IsFreeWin = teams.Count % 2 == 1 && i == teams.Count - 1;
            }
        }

        private Competitor PlaceInRound(Competitor team, int round, DateTime order)
        {
            var placed = TournamentStore.Copy(team);
            // The placed copy gets a new id, so the team's earlier rounds and its registration
            // stay as they were.
            placed.Id = _store.NextCompetitorId();
            placed.Rank = round;
            placed.CompetitorStatusID = (int)CompetitorStatus.Placed;
            placed.IsWin = placed.IsTie = placed.IsFreeWin = false;
            placed.DateCreated = order;
            _store.Competitors.Add(placed);
            var nextDuelistId = _store.NextDuelistId();
            // ToList takes the duelists before the copies are added to the same list, since adding
            // to a list while enumerating it would throw.
            foreach (var duelist in _store.Duelists.Where(d => d.CompetitorId == team.Id).ToList())
            {
                var copy = TournamentStore.Copy(duelist);
                copy.Id = nextDuelistId++;
                copy.CompetitorId = placed.Id;
                copy.Ranking = round;
                // Wins start again at zero for the round; the copies' ids follow on from the
                // store's next duelist id.
                copy.NumberOfWinMatch = 0;
                _store.Duelists.Add(copy);
            }
            return placed;
        }

        private void RemoveCompetitors(Func<Competitor, bool> match)
        {
            // Ids are gathered first so that teams, their duelists and their votes are removed by
            // the same set.
            var ids = _store.Competitors.Where(match).Select(c => c.Id).ToHashSet();
            _store.Competitors.RemoveAll(c => ids.Contains(c.Id));
            _store.Duelists.RemoveAll(d => ids.Contains(d.CompetitorId));
            _store.Votes.RemoveAll(v => ids.Contains(v.CompetitorId));
        }

        public Task<List<CustomUser>> GetUsers()
        {
            lock (_store)
            {
                return Task.FromResult(_store.Users.Select(TournamentStore.Copy).ToList());
            }
        }

        // Registers the users as one team, in their order: the first leads it.
        public Task RegisterTeam(int tournamentId, List<string> customUserIds)
        {
            lock (_store)
            {
                // The first user leads the team, and the team is dated now so that RoundTeams
                // lists it after earlier registrations.
                var team = new Competitor
                {
                    Id = _store.NextCompetitorId(),
                    TournamentId = tournamentId,
                    CompetitorStatusID = (int)CompetitorStatus.Registered,
                    DefaultOpponent = customUserIds[0],
                    DateCreated = DateTime.Now,
                };
                _store.Competitors.Add(team);
                var nextDuelistId = _store.NextDuelistId();
                for (var i = 0; i < customUserIds.Count; i++)
                {
                    // Duelist ids follow on from the store's next id, and MatchID counts up from 1
                    // in the users' order.
                    _store.Duelists.Add(new Duelist { Id = nextDuelistId + i, TournamentId = tournamentId, CompetitorId = team.Id, CustomUserId = customUserIds[i], MatchID = i + 1 });
                }
            }
            return Task.CompletedTask;
        }

        // The teams of the last round, ranked by their duelists' wins so far, meet across the halves: the first of the
        // upper half the first of the lower half, and so on.
        public Task Up1RankSwissRoundRobinCross(Tournaments tournament)
        {
            lock (_store)
            {
                var round = LastRound(tournament.Id);
                // Wins are summed per leader over all of the team's duelists in every round it has
                // played.
                var wins = _store.Competitors.Where(c => c.TournamentId == tournament.Id)
                    .Join(_store.Duelists, c => c.Id, d => d.CompetitorId, (c, d) => (Team: c.DefaultOpponent ?? string.Empty, d.NumberOfWinMatch))
                    .GroupBy(x => x.Team).ToDictionary(g => g.Key, g => g.Sum(x => x.NumberOfWinMatch));
                var ranked = RoundTeams(tournament.Id, round).OrderByDescending(c => wins.GetValueOrDefault(c.DefaultOpponent ?? string.Empty)).ToList();
                // Half rounds up. With five ranked teams A to E, half is 3, giving A against D, B
                // against E, and C alone with a free win; four teams give A against C and B
                // against D.
                var half = (ranked.Count + 1) / 2;
                PlaceInRound(ranked.Take(half).SelectMany((team, i) => ranked.Skip(half + i).Take(1).Prepend(team)).ToList(), round + 1);
            }
            return Task.CompletedTask;
        }
    }
}
