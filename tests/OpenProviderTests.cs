/*
 * Tests OpenAuthorizationServerProvider and OpenAuthorizationCodeProvider against hand-built
 * contexts. Every client and redirect URI is accepted, and a client-credentials grant records
 * client_id. The authorize endpoint signs in a Bearer identity. Authorization codes are set as
 * cookies and redeem only once. Resource-owner requests answer with a Location header built from
 * the JSON body and the Cookie header.
 */
using Microsoft.Owin;
using Microsoft.Owin.Helpers;
using Microsoft.Owin.Security;
using Microsoft.Owin.Security.Infrastructure;
using Microsoft.Owin.Security.OAuth;
using Microsoft.Owin.Security.OAuth.Providers;
using System.IO;
using System.Security.Claims;
using System.Text;
using System.Threading.Tasks;
using Xunit;

public class OpenProviderTests
{
    /// <summary>
    /// Uses ManagerTests.Format so that ManagerTests.Receive can read the codes this provider
    /// creates.
    /// </summary>
    static readonly OAuthAuthorizationServerOptions Options = new OAuthAuthorizationServerOptions { AuthorizationCodeFormat = ManagerTests.Format };
    static readonly OpenAuthorizationServerProvider Provider = new OpenAuthorizationServerProvider(null);

    [Fact]
    public async Task ClientCredentialsAcceptEveryClient()
    {
        // Both contexts are left empty, so validation must not depend on any parameter.
        var client = new OAuthValidateClientAuthenticationContext();
        var redirect = new OAuthValidateClientRedirectUriContext();
        await Provider.ValidateClientAuthentication(client);
        await Provider.ValidateClientRedirectUri(redirect);
        Assert.True(client.IsValidated && redirect.IsValidated);

        var grant = new OAuthGrantClientCredentialsContext { Options = Options, ClientId = "client" };
        await Provider.GrantClientCredentials(grant);
        Assert.Equal("client", grant.Ticket.Properties.Dictionary["client_id"]);
    }

    [Fact]
    public async Task AuthorizationCodeIsGrantedStoredAndRedeemedOnce()
    {
        var owin = new OwinContext();
        // The request cookie is expected to be cleared once the code is issued.
        owin.Request.Headers["Cookie"] = "request=abc";
        await Provider.AuthorizeEndpoint(new OAuthAuthorizeEndpointContext
        {
            OwinContext = owin, Options = Options, AuthorizeRequest = new AuthorizeEndpointRequest(WebHelpers.ParseForm("response_type=code"))
        });
        // The provider is expected to sign in an identity whose authentication type is Bearer.
        Assert.Equal("Bearer", owin.Authentication.AuthenticationResponseGrant.Identity.AuthenticationType);

        var codes = new OpenAuthorizationCodeProvider();
        var ticket = new AuthenticationTicket(new ClaimsIdentity("Bearer"), new AuthenticationProperties());
        var code = ManagerTests.Create(codes, new AuthenticationTokenCreateContext(owin, Options.AuthorizationCodeFormat, ticket));
        var cookies = owin.Response.Headers.GetValues("Set-Cookie");
        // The token cookie must carry the code and the ticket's expiry time, so the provider must
        // have set ExpiresUtc.
        Assert.Contains(cookies, c => c.StartsWith("token=" + code + ";") && c.Contains(ticket.Properties.ExpiresUtc.Value.ToString("HH:mm:ss")));
        Assert.Contains(cookies, c => c.StartsWith("request=;"));
        Assert.NotNull(ManagerTests.Receive(codes, code));
        // A second redemption of the same code must give null.
        Assert.Null(ManagerTests.Receive(codes, code));
    }

    [Fact]
    public async Task ResourceOwnerRequestAnswersWithLocation()
    {
        var json = new OwinContext();
        json.Request.ContentType = "application/json";
        json.Request.Headers["Cookie"] = "token=abc";
        json.Request.Body = new MemoryStream(Encoding.UTF8.GetBytes("{\"uri\":\"http://localhost/back\"}"));
        await Provider.GrantResourceOwnerCredentials(new OAuthGrantResourceOwnerCredentialsContext { OwinContext = json });
        Assert.Equal(200, json.Response.StatusCode);
        // The expected Location is the body's uri followed by ?token= and the whole Cookie header,
        // name included.
        Assert.Equal("http://localhost/back?token=token=abc", json.Response.Headers["Location"]);

        var form = new OwinContext();
        form.Request.ContentType = "application/x-www-form-urlencoded";
        await Provider.GrantResourceOwnerCredentials(new OAuthGrantResourceOwnerCredentialsContext { OwinContext = form });
        // A form-encoded request is expected to answer with the literal Location wrong.
        Assert.Equal("wrong", form.Response.Headers["Location"]);
    }
}
