/*
 * Tests the options built by OauthServerManager with the example managers: client and password
 * checks, refresh tokens that are stored and usable once, access tokens that depend on a
 * TokenManager entry, and JWT signing. Grant, Create and Receive replay the middleware's steps in
 * the same order as Program.Handle: grant the ticket, stamp its times, then create or receive a
 * token. Format is public so OpenProviderTests can reuse these helpers.
 */
using Example;
using Microsoft.Owin;
using Microsoft.Owin.Helpers;
using Microsoft.Owin.Security;
using Microsoft.Owin.Security.Infrastructure;
using Microsoft.Owin.Security.OAuth;
using Microsoft.Owin.Security.OAuth.Manager.Server;
using System;
using System.Threading.Tasks;
using Xunit;

public class ManagerTests
{
    public static readonly ISecureDataFormat<AuthenticationTicket> Format = new SecureTokenFormat(null);

    /// <summary>
    /// Stamps IssuedUtc and an expiry one hour ahead on a granted ticket, because CustomJwtFormat
    /// needs both values and TokenManager verifies only a future expiry; a rejected grant returns
    /// with Ticket null.
    /// </summary>
    static async Task<OAuthGrantResourceOwnerCredentialsContext> Grant(OAuthAuthorizationServerOptions options, string password)
    {
        var context = new OAuthGrantResourceOwnerCredentialsContext { Options = options, ClientId = "client", UserName = "alice", Password = password };
        await options.Provider.GrantResourceOwnerCredentials(context);
        if (context.Ticket != null)
        {
            context.Ticket.Properties.IssuedUtc = DateTimeOffset.UtcNow;
            context.Ticket.Properties.ExpiresUtc = DateTimeOffset.UtcNow.AddHours(1);
        }
        return context;
    }

    public static string Create(AuthenticationTokenProvider provider, AuthenticationTokenCreateContext context)
    {
        provider.Create(context);
        // Null when the provider sets no token.
        return context.Token;
    }

    /// <summary>
    /// Always unprotects with Format, whatever format the options name.
    /// </summary>
    public static AuthenticationTicket Receive(AuthenticationTokenProvider provider, string token)
    {
        var context = new AuthenticationTokenReceiveContext(new OwinContext(), Format, token);
        provider.Receive(context);
        return context.Ticket;
    }

    [Fact]
    public async Task PasswordGrantChecksClientAndUser()
    {
        var options = new OauthServerManager(new UserManager(), new RefreshTokenManager(), 1).GetOAuthOptions();
        var client = new OAuthValidateClientAuthenticationContext { Parameters = WebHelpers.ParseForm("client_id=client&client_secret=secret") };
        await options.Provider.ValidateClientAuthentication(client);
        // ClientId is filled by Validated(clientId) only after VerifyClient accepts the secret.
        Assert.Equal("client", client.ClientId);
        var wrongClient = new OAuthValidateClientAuthenticationContext { Parameters = WebHelpers.ParseForm("client_id=client&client_secret=bad") };
        await options.Provider.ValidateClientAuthentication(wrongClient);
        Assert.Equal("invalid_client", wrongClient.Error);

        var ticket = (await Grant(options, "password")).Ticket;
        Assert.Equal("alice", ticket.Identity.Name);
        Assert.Equal("client", ticket.Properties.Dictionary["client_id"]);
        Assert.Equal("7", ticket.Properties.Dictionary["user_id"]);
        // A wrong password leaves no ticket and records invalid_grant.
        Assert.Equal("invalid_grant", (await Grant(options, "bad")).Error);
    }

    [Fact]
    public async Task RefreshTokenIsStoredAndRedeemedOnce()
    {
        var store = new RefreshTokenManager();
        var options = new OauthServerManager(new UserManager(), store, 1).GetOAuthOptions();
        var token = Create(options.RefreshTokenProvider, new AuthenticationTokenCreateContext(new OwinContext(), Format, (await Grant(options, "password")).Ticket));
        // The store is keyed by the returned token, and index 0 holds the user name.
        Assert.Equal("alice", store.Tokens[token][0]);
        var properties = Receive(options.RefreshTokenProvider, token).Properties;
        Assert.Equal("7", properties.Dictionary["user_id"]);
        // The redeemed ticket is expected to expire thirty minutes after its issue time, not the
        // hour Grant stamped.
        Assert.Equal(properties.IssuedUtc.Value.AddMinutes(30), properties.ExpiresUtc);
        // Redeeming the same token a second time must give null.
        Assert.Null(Receive(options.RefreshTokenProvider, token));
    }

    [Fact]
    public async Task AccessTokenGoesThroughTokenManager()
    {
        var tokens = new TokenManager();
        var options = new OauthServerManager(new UserManager(), new RefreshTokenManager(), tokens, 1).GetOAuthOptions();
        var ticket = (await Grant(options, "password")).Ticket;
        var properties = ticket.Properties;
        var token = Create(options.AccessTokenProvider, new AuthenticationTokenCreateContext(new OwinContext(), Format, ticket));
        // The entry is keyed by the token string and holds the user id and the same times as the
        // ticket.
        Assert.Equal(Tuple.Create("7", properties.IssuedUtc, properties.ExpiresUtc), tokens.Tokens[token]);
        Assert.Equal("alice", Receive(options.AccessTokenProvider, token).Identity.Name);
        // Once the store is emptied, VerifyToken fails, so the still-unprotectable token is
        // refused.
        tokens.Tokens.Clear();
        Assert.Null(Receive(options.AccessTokenProvider, token));
    }

    [Fact]
    public async Task JwtFormatSignsWithIssuerAndKey()
    {
        var options = new OauthServerManager(new UserManager(), new RefreshTokenManager(), 1).GetOAuthOptions(false);
        var token = options.AccessTokenFormat.Protect((await Grant(options, "password")).Ticket);
        // A compact JWT has three dot-separated parts: header, payload and signature.
        Assert.Equal(3, token.Split('.').Length);
        Assert.Equal("alice", options.AccessTokenFormat.Unprotect(token).Identity.Name);
        var signature = token.LastIndexOf('.') + 1;
        // Swaps the first signature character between A and B, for example from
        // header.payload.Axyz to header.payload.Bxyz, so the signature no longer matches.
        Assert.Null(options.AccessTokenFormat.Unprotect(token.Substring(0, signature) + (token[signature] == 'A' ? 'B' : 'A') + token.Substring(signature + 1)));
        // A format with another issuer must reject the token even though it builds the same key
        // from the configured Key.
        Assert.Null(new CustomJwtFormat("other").Unprotect(token));

        // With a TokenManager, a JWT request still yields a provider and no format, so
        // Program.Handle falls back to HostFormat.
        var withTokenManager = new OauthServerManager(new UserManager(), new RefreshTokenManager(), new TokenManager(), 1).GetOAuthOptions(false);
        Assert.NotNull(withTokenManager.AccessTokenProvider);
        Assert.Null(withTokenManager.AccessTokenFormat);
    }
}
