/*
 * Keeps the signed-in user's profile in an async-local slot, so code without injected services can
 * read it through GetCurrentProfile. Before each inbound activity of a Blazor circuit runs, the
 * handler reads the authentication state, looks the user up in the store and sets the slot.
 */
using System.Security.Claims;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Server.Circuits;
using YGOVN2.Shared;

namespace InterfaceService.Services
{
    // The signed-in user's profile for code without services (GetCurrentProfile), set before each of a circuit's activities.
    public class CustomAuthenticationStateProvider : CircuitHandler
    {
        /// <summary>
        /// A value set in an AsyncLocal flows only into the async calls that follow it, so
        /// concurrent circuits each see their own user.
        /// </summary>
        private static readonly AsyncLocal<CustomUser> CurrentProfile = new AsyncLocal<CustomUser>();
        private readonly AuthenticationStateProvider _authenticationStateProvider;
        private readonly TournamentStore _store;

        public CustomAuthenticationStateProvider(AuthenticationStateProvider authenticationStateProvider, TournamentStore store)
        {
            _authenticationStateProvider = authenticationStateProvider;
            _store = store;
        }

        public static CustomUser GetCurrentProfile() => CurrentProfile.Value;

        public static void SetCurrentProfile(CustomUser profile) => CurrentProfile.Value = profile;

        public override Func<CircuitInboundActivityContext, Task> CreateInboundActivityHandler(Func<CircuitInboundActivityContext, Task> next) => async context =>
        {
            var user = (await _authenticationStateProvider.GetAuthenticationStateAsync()).User;
            // If no stored user has the claim's Id, List.Find returns null, and the profile is
            // null for this activity.
            SetCurrentProfile(_store.Users.Find(u => u.Id == user.FindFirstValue(ClaimTypes.NameIdentifier)));
            await next(context);
        };
    }
}
