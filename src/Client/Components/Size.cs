namespace Client.Components
{
    // The size of the teams' text in a TournamentBracket.
    public enum Size
    {
        Default,
        Largest
    }
}
