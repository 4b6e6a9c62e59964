/*
 * Runs a line-based token server over standard input and output, with in-memory implementations of
 * the three manager interfaces. UserManager accepts one fixed client and one fixed user.
 * RefreshTokenManager and TokenManager keep their tokens in dictionaries that last as long as the
 * process, because Main builds the managers only once. Main uses the first argument to choose a
 * manager with or without a TokenManager, then hands every trimmed input line to Handle. Handle
 * either checks a bearer token or runs a token request: it validates the client, runs a password
 * or refresh-token grant, stamps the ticket's times, and creates an access token and then a
 * refresh token from that same ticket.
 */
using Microsoft.Owin;
using Microsoft.Owin.Helpers;
using Microsoft.Owin.Security;
using Microsoft.Owin.Security.Infrastructure;
using Microsoft.Owin.Security.OAuth;
using Microsoft.Owin.Security.OAuth.Manager.Server;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using Entry = System.Tuple<string, System.DateTimeOffset?, System.DateTimeOffset?>;

namespace Example
{
    public class UserManager : IUserManager
    {
        public string JwtIssuer { get { return "example"; } }

        public bool VerifyClient(string clientId, string clientSecret)
        {
            return clientId == "client" && clientSecret == "secret";
        }

        /// <summary>
        /// The provider reads userId only when this returns true.
        /// </summary>
        public bool VerifyUser(OAuthGrantResourceOwnerCredentialsContext context, out string userId)
        {
            // userId is assigned before the credential check, so it is "7" whether the user
            // matches or not.
            userId = "7";
            return context.UserName == "alice" && context.Password == "password";
        }
    }

    public class RefreshTokenManager : IRefreshTokenManager
    {
        public readonly Dictionary<string, string[]> Tokens = new Dictionary<string, string[]>(); // token: { user name, protected ticket }

        /// <summary>
        /// A second call with the same token overwrites the earlier entry.
        /// </summary>
        public void refreshtokenCreate(string Token, string UserName, string SerializeTicket)
        {
            Tokens[Token] = new[] { UserName, SerializeTicket };
        }

        public void Delete(string refreshToken)
        {
            Tokens.Remove(refreshToken);
        }

        public string GetSerializeTicketByToken(string refreshToken)
        {
            string[] token;
            // An unknown or deleted token gives null; index 1 of the stored array holds the
            // protected ticket.
            return Tokens.TryGetValue(refreshToken, out token) ? token[1] : null;
        }
    }

    public class TokenManager : ITokenManager
    {
        public readonly Dictionary<string, Entry> Tokens = new Dictionary<string, Entry>(); // token: (user id, issued, expires)

        /// <summary>
        /// OauthServerAccessTokenProvider passes the serialized ticket as the token, so each key is
        /// the whole protected ticket string.
        /// </summary>
        public void tokenCreate(string token, string userID, DateTimeOffset? IssuedUtc, DateTimeOffset? ExpiresUtc)
        {
            Tokens[token] = Tuple.Create(userID, IssuedUtc, ExpiresUtc);
        }

        public bool VerifyToken(string token)
        {
            Entry entry;
            // A null expiry makes the lifted comparison false, so a token without ExpiresUtc never
            // verifies; an expiry exactly equal to now also fails.
            return Tokens.TryGetValue(token, out entry) && entry.Item3 > DateTimeOffset.UtcNow;
        }
    }

    /// <summary>
    /// Plays the OAuth server middleware's part: a request a line on standard input, a JSON answer a line.
    /// </summary>
    public class Program
    {
        /// <summary>
        /// Always used for refresh tokens, and also for access tokens whenever the options carry no
        /// AccessTokenFormat.
        /// </summary>
        static readonly ISecureDataFormat<AuthenticationTicket> HostFormat = new SecureTokenFormat(null);

        static void Main(string[] args)
        {
            // No argument, or any first argument other than jwt, selects the four-argument manager
            // with a TokenManager.
            var jwt = args.Length > 0 && args[0] == "jwt";
            // Built once, so every input line shares the same token stores.
            var manager = jwt
                ? new OauthServerManager(new UserManager(), new RefreshTokenManager(), 1)
                : new OauthServerManager(new UserManager(), new RefreshTokenManager(), new TokenManager(), 1);
            var options = manager.GetOAuthOptions(!jwt);
            string line;
            // Runs until end of input and writes exactly one JSON line per input line, blank lines
            // included.
            while ((line = Console.ReadLine()) != null)
            {
                Console.WriteLine(JsonConvert.SerializeObject(Handle(options, line.Trim())));
            }
        }

        static object Handle(OAuthAuthorizationServerOptions options, string line)
        {
            var owin = new OwinContext();
            // Falling back to HostFormat keeps protecting and unprotecting on one format when the
            // options have none.
            var format = options.AccessTokenFormat ?? HostFormat;
            if (line.StartsWith("access_token="))
            {
                // The bearer token as it stands in an Authorization header: not form-decoded.
                var bearer = new AuthenticationTokenReceiveContext(owin, format, line.Substring("access_token=".Length));
                // With a provider, the provider decides whether the ticket is read at all; without
                // one, the format alone unprotects the token.
                if (options.AccessTokenProvider != null) options.AccessTokenProvider.Receive(bearer);
                else bearer.DeserializeTicket(bearer.Token);
                return bearer.Ticket == null ? (object)new { error = "invalid_token" } : new { name = bearer.Ticket.Identity.Name };
            }

            // Any other line is a form body, for example
            // grant_type=password&client_id=client&client_secret=secret&username=alice&password=password.
            var form = WebHelpers.ParseForm(line);
            var client = new OAuthValidateClientAuthenticationContext { OwinContext = owin, Options = options, Parameters = form };
            // The provider completes synchronously, so Wait only unwraps it. A failed client check
            // returns here before any grant runs, for example {"error":"invalid_client"} for
            // client_secret=bad.
            options.Provider.ValidateClientAuthentication(client).Wait();
            if (!client.IsValidated) return new { error = client.Error };

            AuthenticationTicket ticket;
            // Any other grant_type, including a missing one, is handled as a refresh-token
            // request.
            if (form.Get("grant_type") == "password")
            {
                var grant = new OAuthGrantResourceOwnerCredentialsContext
                {
                    OwinContext = owin, Options = options, ClientId = client.ClientId, UserName = form.Get("username"), Password = form.Get("password")
                };
                options.Provider.GrantResourceOwnerCredentials(grant).Wait();
                ticket = grant.Ticket;
            }
            else
            {
                // A missing refresh_token is passed on as an empty string, not null.
                var receive = new AuthenticationTokenReceiveContext(owin, HostFormat, form.Get("refresh_token") ?? string.Empty);
                options.RefreshTokenProvider.Receive(receive);
                ticket = receive.Ticket;
            }
            if (ticket == null) return new { error = "invalid_grant" };

            // Times are stamped here, after the grant, so both new tokens see them. For example,
            // issued at 12:00 with a one-hour span gives an expiry of 13:00 and an expires_in of
            // 3600.
            ticket.Properties.IssuedUtc = DateTimeOffset.UtcNow;
            ticket.Properties.ExpiresUtc = ticket.Properties.IssuedUtc.Value.Add(options.AccessTokenExpireTimeSpan);
            var access = new AuthenticationTokenCreateContext(owin, format, ticket);
            if (options.AccessTokenProvider != null) options.AccessTokenProvider.Create(access);
            // A provider that sets no token leaves access.Token null, and the ticket is then
            // protected by the format directly.
            var accessToken = access.Token ?? format.Protect(ticket);
            // Refresh tokens use HostFormat even in JWT mode.
            var refresh = new AuthenticationTokenCreateContext(owin, HostFormat, ticket);
            options.RefreshTokenProvider.Create(refresh);
            // The cast truncates, so a span of 90.5 seconds is reported as 90.
            return new { access_token = accessToken, token_type = "bearer", expires_in = (long)options.AccessTokenExpireTimeSpan.TotalSeconds, refresh_token = refresh.Token };
        }
    }
}
