using Microsoft.AspNetCore.Components;
using YGOVN2.Shared;

namespace SharedTournament
{
    // The designer's bracket: its rounds and matches (seeds) drawn from the teams placed in each round, where consecutive
    // teams of a round meet (the store's convention: a round's slots fill in order), the join stage and the moves of an admin.
    public partial class TournamentBracket : ComponentBase
    {
        public class SharedPageState
        {
            public bool IsRenderBracket { get; set; }
        }

        public class ReportEntryView
        {
            public int? CustomUserId { get; set; }
        }

        // The bracket is drawn once its teams are loaded.
        public SharedPageState PageShared => new SharedPageState { IsRenderBracket = !IsLoading };

        // The entry whose report is open (none: the designer opens none).
        public ReportEntryView ReportView;

        // The first round of the bracket.
        public int startRound = 1;

        public int BracketRound => CalculateRound(GetMaxTeam(TournamentType.MaxTeam));

        // The area being designed (made when the tournament has none yet).
        public BracketArea CurrentBracket
        {
            get
            {
                // Reading this has a side effect: on an empty list it adds area 1, so the first
                // area exists from then on.
                if (currentItem.BracketAreas.Count == 0)
                {
                    currentItem.BracketAreas.Add(new BracketArea { Id = 1 });
                }
                return currentItem.BracketAreas[0];
            }
        }

        // The registered teams, for the empty slots of round 1: a team placed there is taken (remade as round 1 is drawn).
        public List<CompetitorEntryForm> TournamentCompetitorJoin = new List<CompetitorEntryForm>();

        // The registered teams still waiting to join.
        public int waitingTeamCount => TeamList.Count(c => c.Rank == 0 && !TeamList.Exists(p => p.Rank == 1 && p.DefaultOpponent == c.DefaultOpponent));

        // The registration numbers ("Team N" in the registered list) of the two teams last compared.
        public int firstTeamNumber;
        public int secondTeamNumber;

        private readonly HashSet<int> collapsedRounds = new HashSet<int>();

        // A collapsed round shows its first match only.
        public void CollapseRound(int round)
        {
            // Remove returns false when the round is not collapsed, so one call toggles the round
            // either way.
            if (!collapsedRounds.Remove(round))
            {
                collapsedRounds.Add(round);
            }
        }

        public bool CheckAllowGuidelinePermissionForThisBracket(int round) =>
            User?.Roles.Contains("admin") == true || (User?.Id != null && User.Id == currentItem.CreatedBy);

        // The matches of a round; an empty slot is null in the join stage, else a placeholder team of the round before.
        public IEnumerable<Seed> GetSeedsForRound(int round)
        {
            var teams = RoundTeams(round);
            // Empty slots stay empty (null) only in the first round of a tournament still taking
            // players.
            var joinStage = startRound == 1 && round == 1 && TournamentType.State == StateTournament.CompetitorJoin;
            if (round == 1)
            {
                // Rebuilt on every call for round 1, so placements made since are shown as taken.
                TournamentCompetitorJoin = TeamList.Where(c => c.Rank == 0)
                    .Select(c => new CompetitorEntryForm { Name = c.Name, Competitor = c, IsTaken = teams.Exists(t => t.DefaultOpponent == c.DefaultOpponent) }).ToList();
            }
            // Each round halves the matches: with 16 teams, round 1 has 8, round 2 has 4, round 4
            // has 1.
            var matches = GetMaxTeam(TournamentType.MaxTeam) >> round;
            // Slots count from 1. A slot past the placed teams gets a placeholder named "Team N"
            // from the round before.
            Competitor Slot(int slot) => slot <= teams.Count ? teams[slot - 1]
                : joinStage ? null : new Competitor { Name = $"Team {slot}", Rank = round - 1, TournamentId = currentItem.Id };
            // Match k takes slots 2k-1 and 2k. Id = round * 1000 + k, so round 2 match 3 is 2003
            // and seedId / 1000 gives back the round while a round has fewer than 1000 matches.
            var seeds = Enumerable.Range(1, matches).Select(k => new Seed { Id = round * 1000 + k, TopVote = matches, TopCompetitor1 = Slot(k * 2 - 1), TopCompetitor2 = Slot(k * 2) });
            // Collapsing only trims what is returned; the round's teams stay as they are.
            return collapsedRounds.Contains(round) ? seeds.Take(1) : seeds;
        }

        public bool IsBracketHasBye(int seedId) => CurrentBracket.ByeSeedIds.Contains(seedId);

        public async Task BracketHasBye(int seedId)
        {
            // Toggles the bye, then saves the whole tournament.
            if (!CurrentBracket.ByeSeedIds.Remove(seedId))
            {
                CurrentBracket.ByeSeedIds.Add(seedId);
            }
            await _tournamentService.EditTournaments(currentItem);
        }

        // Places a team picked for an empty join-stage slot in the round (a placeholder picked leaves the slot empty).
        public async Task ChangeTeamRanking(Competitor team, int round, int topVote, int slot)
        {
            var source = team == null ? null : TeamList.Find(c => c.Rank == round - 1 && c.DefaultOpponent == team.DefaultOpponent);
            // The team must come from the round before. A round already holding topVote * 2 teams
            // stays unchanged.
            if (source != null && RoundTeams(round).Count < topVote * 2)
            {
                await _tournamentService.UpgradeRankCompetitor(source);
                await GetData();
            }
        }

        // A placed team leaves the list of the teams joining.
        public bool CheckListCompetitorToJoin(Competitor team) =>
            team != null && TournamentCompetitorJoin.RemoveAll(e => e.Competitor?.DefaultOpponent == team.DefaultOpponent) > 0;

        // The score of two teams (the games their duelists won) and which one is ahead ("winner"/"loser"; a draw has neither).
        public string CalculatePointByComparative(Competitor team1, Competitor team2, out string state1, out string state2)
        {
            // Set before the null checks; a missing team gives 0 (FindIndex's -1 plus 1).
            firstTeamNumber = RegisteredNumber(team1);
            secondTeamNumber = RegisteredNumber(team2);
            state1 = state2 = string.Empty;
            if (team1?.Duelist == null || team2?.Duelist == null)
            {
                return string.Empty;
            }
            // With won games 2 + 1 against 1 + 1, the score is "3 - 2" and team1 is the winner.
            var point1 = team1.Duelist.Sum(d => d.NumberOfWinMatch);
            var point2 = team2.Duelist.Sum(d => d.NumberOfWinMatch);
            if (point1 != point2)
            {
                state1 = point1 > point2 ? "winner" : "loser";
                state2 = point1 > point2 ? "loser" : "winner";
            }
            return $"{point1} - {point2}";
        }

        // The score stands at the first free place after a team's player.
        public bool CheckIndexPivot(int k, bool playerIsNull, bool anySet) => playerIsNull && anySet && k == 2;

        // Loads into a placeholder's match the next team of the given duelists' teams (at rank) that may play its round.
        public async Task LoadCompetitorToThisMatch(Competitor placeholder, int rank, List<Duelist> duelists, int seedId, bool random)
        {
            // The round comes from the seed Id (2003 gives round 2). With random off, the constant
            // key keeps the candidates' order, since OrderBy is stable.
            var team = Candidates(placeholder.Rank, seedId / 1000)
                .Where(c => TeamList.Exists(t => t.Rank == rank && t.DefaultOpponent == c.DefaultOpponent && duelists.Exists(d => d.CompetitorId == t.Id)))
                .OrderBy(c => random ? Random.Shared.Next() : 0).FirstOrDefault();
            if (team != null)
            {
                await _tournamentService.UpgradeRankCompetitor(team);
                await GetData();
            }
        }

        // Moves a team up to the next round as its match's winner (the final's winner stays).
        public async Task TransferAdvanceRoundBracket(int topVote, Competitor team)
        {
            team.IsWin = true;
            await _tournamentService.EditCompetitor(team);
            // A topVote of 1 is the final's single match, which has no next round.
            if (topVote > 1)
            {
                await _tournamentService.UpgradeRankCompetitor(team);
            }
            await GetData();
        }

        // Completes the match of a slot (and the empty ones before it) with the teams of the given rank that may play the round.
        public async Task AutoFullLoadTeamTournamentBracket(int rank, int round, int topVote, int slot)
        {
            // For topVote 4 (8 slots) and slot 5, the target is (5 + 1) / 2 * 2 = 6 teams. A round
            // already at or past it gives 0 or less, and Take then yields nothing.
            var missing = Math.Min(topVote * 2, (slot + 1) / 2 * 2) - RoundTeams(round).Count;
            foreach (var team in Candidates(rank, round).Take(missing))
            {
                await _tournamentService.UpgradeRankCompetitor(team);
            }
            await GetData();
        }

        // The user's votes are shown once the page is up.
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender && User?.Id != null)
            {
                await GetVoteData();
            }
        }

        private List<Competitor> RoundTeams(int round) =>
            TeamList.Where(c => c.Rank == round).OrderBy(c => c.DateCreated).ThenBy(c => c.Id).ToList();

        // The teams at a rank (the winners, past the registration) not yet in the round.
        private IEnumerable<Competitor> Candidates(int rank, int round) =>
            TeamList.Where(c => c.Rank == rank && (rank == 0 || c.IsWin || c.IsFreeWin) && !TeamList.Exists(p => p.Rank == round && p.DefaultOpponent == c.DefaultOpponent))
                .OrderBy(c => c.DateCreated).ThenBy(c => c.Id);

        private int RegisteredNumber(Competitor team) =>
            team == null ? 0 : TeamList.Where(c => c.Rank == 0).ToList().FindIndex(c => c.DefaultOpponent == team.DefaultOpponent) + 1;
    }
}
