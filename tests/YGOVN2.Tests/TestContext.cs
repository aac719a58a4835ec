/*
 * Base bUnit context that registers the store, the tournament and image services and Radzen. It
 * also provides a SignIn helper that sets the authorization state from a seeded user.
 */
using Bunit;
using Bunit.TestDoubles;
using InterfaceService.Services;
using Microsoft.Extensions.DependencyInjection;
using Radzen;

namespace YGOVN2.Tests
{
    // A bUnit context with the program's services over a fresh copy of the seed data.
    public abstract class SiteTestContext : BunitContext
    {
        /// <summary>
        /// xUnit creates a new test class instance per test, so each test gets its own loaded store
        /// and its edits do not reach other tests.
        /// </summary>
        protected readonly TournamentStore Store = TournamentStore.Load(Path.Combine(AppContext.BaseDirectory, "Data", "seed.json"));
        protected readonly BunitAuthorizationContext Auth;

        protected SiteTestContext()
        {
            Services.AddSingleton(Store);
            Services.AddScoped<ITournamentService, TournamentService>();
            Services.AddScoped<IImageService, ImageService>();
            Services.AddRadzenComponents();
            // Loose mode returns default results for JavaScript calls a test has not set up.
            JSInterop.Mode = JSRuntimeMode.Loose;
            Auth = AddAuthorization();
        }

        protected void SignIn(string userName)
        {
            // Roles and the NameIdentifier claim come from the seeded user, and the service uses
            // them to tell users and mods apart.
            var user = Store.Users.Find(u => u.UserName == userName);
            Auth.SetAuthorized(user.UserName).SetRoles(user.Roles.ToArray())
                .SetClaims(new System.Security.Claims.Claim(System.Security.Claims.ClaimTypes.NameIdentifier, user.Id));
        }
    }
}
