/*
 * Checks that the navigation menu shows links by role, and that signing out records the sign-out
 * state before moving to the logout route. It also checks that a signed-out user gets a login
 * link, and that the authentication page's logout leads to the provider's logout with the client
 * id and return address. NavigatedTo reads the current address from the navigation manager after
 * each click.
 */
using Analyses.WebUI.Pages;
using Analyses.WebUI.Shared;
using Bunit.TestDoubles;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;

namespace Analyses.WebUI.Tests;

public class NavigationTests : AppTestContext
{
    private string NavigatedTo => Services.GetRequiredService<NavigationManager>().Uri;

    [Fact]
    public void The_menu_shows_the_links_of_the_users_roles_and_sign_out_stores_the_sign_out_state_before_leaving()
    {
        SignIn("auth0|frederik", "analysis:keyphraseanalysis:filtering", "analysis:rules");
        var menu = Render<NavMenu>();

        // The last link has no href (null); it is the sign-out link, acted on by a click handler.
        Assert.Equal(new[] { "", "analyses", "OptimizationRules", null }, menu.FindAll("a.nav-link").Select(link => link.GetAttribute("href")));

        menu.FindAll("a.nav-link").Last().Click();

#pragma warning disable CS0618 // NavMenu signs out through the obsolete SignOutSessionStateManager.
        // The test double for the sign-out state manager records whether the menu marked the user
        // as signed out.
        Assert.True(((BunitSignOutSessionStateManager)Services.GetRequiredService<SignOutSessionStateManager>()).IsSignedOut);
#pragma warning restore CS0618
        Assert.Equal("http://localhost/authentication/logout", NavigatedTo);
    }

    [Fact]
    public void An_admin_also_gets_the_websites_and_a_signed_out_user_only_the_login_which_goes_to_the_sign_in()
    {
        SignIn("auth0|maria", "rogcore:admin", "analysis:keyphraseanalysis:review", "analysis:systemsettings");
        Assert.Equal(new[] { "", "analyses", "websites", "systemsettings", null },
            Render<NavMenu>().FindAll("a.nav-link").Select(link => link.GetAttribute("href")));

        // Switching the same context to unauthorized makes the next render show the signed-out
        // menu.
        Auth.SetNotAuthorized();
        var menu = Render<NavMenu>();
        menu.Find("a.nav-link").Click();

        Assert.Contains("Log in", menu.Markup);
        Assert.Equal("http://localhost/authentication/login", NavigatedTo);
    }

    [Fact]
    public void Logout_goes_to_the_authoritys_logout_with_the_client_and_the_return_address()
    {
        Services.AddScoped<AuthenticationStateProvider, RemoteAuthenticationService<RemoteAuthenticationState, RemoteUserAccount, OidcProviderOptions>>();

        Render<Authentication>(parameters => parameters.Add(page => page.Action, "logout"));

        // The expected address carries the client id and the app's base address as returnTo, both
        // left unencoded.
        Assert.Equal("http://localhost:5001/v2/logout?client_id=analyses-webui&returnTo=http://localhost/", NavigatedTo);
    }
}
