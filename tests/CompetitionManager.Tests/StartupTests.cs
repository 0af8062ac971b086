/*
 * Drives the running program over HTTP through the factory's test client, with redirects left
 * unfollowed so their status and target can be checked. The tests cover the health endpoint, the
 * redirect to setup before the first run, and the login page afterwards. They also cover the
 * culture cookie endpoint and a sign-in by user name. Throughout, the client's cookie handling
 * carries the culture and antiforgery cookies between requests.
 */
using System.Net;
using System.Text.RegularExpressions;
using CompetitionManager.Data;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc.Testing;

namespace CompetitionManager.Tests;

public class StartupTests
{
    [Fact]
    public async Task App_answers_health_sends_to_setup_and_then_renders_the_login()
    {
        using var app = new TestApp();
        var client = app.CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false });

        Assert.Equal("CompetitionManager", await client.GetStringAsync("/api/health"));

        var home = await client.GetAsync("/");
        Assert.Equal(HttpStatusCode.Redirect, home.StatusCode);
        // Before setup has been completed, the home page sends the browser to the setup page.
        Assert.Equal("/setup", home.Headers.Location?.OriginalString);

        await app.SetUpAsync();
        var login = await client.GetAsync("/Account/Login");
        Assert.Equal(HttpStatusCode.OK, login.StatusCode);
        Assert.Contains("Input.Password", await login.Content.ReadAsStringAsync());
        // An unknown path is answered with status OK rather than not found.
        Assert.Equal(HttpStatusCode.OK, (await client.GetAsync("/not-found")).StatusCode);
    }

    [Fact]
    public async Task Culture_endpoint_sets_the_cookie_and_returns_to_the_page()
    {
        using var app = new TestApp();
        var client = app.CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false });
        // English shows the key itself.
        Assert.Contains("Finish setup", await client.GetStringAsync("/setup"));

        var response = await client.GetAsync("/culture/set?culture=cs&returnUrl=scores");

        // A return address given without a leading slash comes back with one.
        Assert.Equal("/scores", response.Headers.Location?.OriginalString);
        // The response must set a cookie holding the encoded culture value the test expects for
        // cs.
        Assert.Contains(response.Headers.GetValues("Set-Cookie"), c => c.Contains("c%3Dcs%7Cuic%3Dcs"));
        // The page is HTML-decoded because the rendered markup may encode the non-ASCII letters of
        // the Czech text.
        var czech = WebUtility.HtmlDecode(await client.GetStringAsync("/setup"));
        Assert.Contains("Dokončit nastavení", czech);
        Assert.DoesNotContain("Finish setup", czech);
    }

    [Fact]
    public async Task Account_signs_in_with_its_user_name_and_refuses_a_wrong_password()
    {
        using var app = new TestApp();
        await app.SetUpAsync();
        await app.Get<UserManager<ApplicationUser>>().CreateAsync(new ApplicationUser { UserName = "mgr", Email = "mgr@example.com" }, "Manager1!");
        var client = app.CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false });

        async Task<HttpResponseMessage> SignInAsync(string password)
        {
            // The form is fetched again on each attempt, so every post carries a fresh antiforgery
            // token matching the cookie the client holds.
            var form = await client.GetStringAsync("/Account/Login");
            var token = Regex.Match(form, "name=\"__RequestVerificationToken\" value=\"([^\"]+)\"").Groups[1].Value;
            return await client.PostAsync("/Account/Login", new FormUrlEncodedContent(new Dictionary<string, string>
            {
                ["_handler"] = "login",
                ["__RequestVerificationToken"] = token,
                ["Input.UserName"] = "mgr",
                ["Input.Password"] = password,
            }));
        }

        Assert.Contains("Invalid sign-in attempt.", await (await SignInAsync("Wrong1!")).Content.ReadAsStringAsync());
        var signedIn = await SignInAsync("Manager1!");
        Assert.Equal(HttpStatusCode.Redirect, signedIn.StatusCode);
        // A successful sign-in redirects and issues the Identity application cookie.
        Assert.Contains(signedIn.Headers.GetValues("Set-Cookie"), c => c.StartsWith(".AspNetCore.Identity.Application="));
    }
}
