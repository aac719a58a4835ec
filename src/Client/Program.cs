/*
 * Builds the server-rendered interactive app. It sets up cookie sign-in, a role-based admin
 * policy, one in-memory tournament store shared by every user, and per-circuit services over that
 * store. It then maps a sign-in form endpoint, a sign-out endpoint, the drome SignalR hub and the
 * Razor components.
 */
using System.Security.Claims;
using Client.Components;
using Client.Services;
using InterfaceService.Services;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Mvc;
using Radzen;

var builder = WebApplication.CreateBuilder(args);
// Serves the libraries' static files (Radzen, the framework) from a build in any environment.
builder.WebHost.UseStaticWebAssets();

builder.Services.AddRazorComponents().AddInteractiveServerComponents();
builder.Services.AddRadzenComponents();
builder.Services.AddAuthentication(CookieAuthenticationDefaults.AuthenticationScheme)
    .AddCookie(options => options.LoginPath = "/signin");
builder.Services.AddAuthorization();
builder.Services.AddCascadingAuthenticationState();
// One store for the whole process, loaded once from Data/seed.json beside the binaries; the
// services lock it before each read or change.
builder.Services.AddSingleton(TournamentStore.Load(Path.Combine(AppContext.BaseDirectory, "Data", "seed.json")));
builder.Services.AddScoped<ITournamentService, TournamentService>();
builder.Services.AddScoped<IImageService, ImageService>();
builder.Services.AddScoped<Microsoft.AspNetCore.Components.Server.Circuits.CircuitHandler, CustomAuthenticationStateProvider>();
// The users who manage tournaments (the designer's admin tools).
builder.Services.AddAuthorizationBuilder().AddPolicy(YGOVN2.Shared.SD.Policy_AdminManagement,
    policy => policy.RequireRole("Administrator", "Moderator", "Tournament-Admin", "Tournament-Mod", "admin"));
// Scoped, so each circuit gets its own DromeService with its own tournament view and hub
// connection.
builder.Services.AddScoped<IDromeService, DromeService>();
builder.Services.AddScoped<ApiService>();
builder.Services.AddSignalR();

var app = builder.Build();

app.MapStaticAssets();
// Authentication must run before authorization so the role claims are on the user when policies
// are checked.
app.UseAuthentication();
app.UseAuthorization();
app.UseAntiforgery();

// Sign-in stand-in: signs in as a seed user, with their password of the setting SignIn:Passwords, with a cookie
// carrying their id, name and roles.
app.MapPost("/account/signin/{id}", async (HttpContext http, TournamentStore store, string id, string returnUrl, [FromForm] string password) =>
{
    var user = store.Users.Find(u => u.Id == id);
    if (user == null)
    {
        return Results.NotFound();
    }
    // A user with no password configured is refused in the same way as a wrong password.
    if (app.Configuration[$"SignIn:Passwords:{user.UserName}"] is not string expected || password != expected)
    {
        return Results.Unauthorized();
    }
    var claims = new List<Claim> { new(ClaimTypes.NameIdentifier, user.Id), new(ClaimTypes.Name, user.UserName) };
    // Each role becomes a role claim, which both the admin policy and the page's IsInRole check
    // read.
    claims.AddRange(user.Roles.Select(role => new Claim(ClaimTypes.Role, role)));
    await http.SignInAsync(new ClaimsPrincipal(new ClaimsIdentity(claims, CookieAuthenticationDefaults.AuthenticationScheme)));
    // LocalRedirect follows only local addresses, so a returnUrl pointing off the site is not
    // followed.
    return Results.LocalRedirect(string.IsNullOrEmpty(returnUrl) ? "/signin" : returnUrl);
});
app.MapGet("/signout", async (HttpContext http) =>
{
    await http.SignOutAsync();
    return Results.LocalRedirect("/signin");
});

// The path must match the address DromeService connects to; both read Drome:HubUrl.
app.MapHub<DromeHub>(app.Configuration["Drome:HubUrl"]);

app.MapRazorComponents<App>().AddInteractiveServerRenderMode()
    .AddAdditionalAssemblies(Routes.ScreenAssemblies);

app.Run();

public partial class Program
{
}
