using Microsoft.Owin;
using Microsoft.Owin.Security;
using Microsoft.Owin.Security.Infrastructure;
using Microsoft.Owin.Security.OAuth;
using System;
using System.Collections.Concurrent;

namespace Microsoft.Owin.Security.OAuth.Providers
{
    /// <summary>
    /// Provides the ability to intercept requests to an authorization code based authentication process at key points
    /// </summary>
    public class OpenAuthorizationCodeProvider : AuthenticationTokenProvider
    {
        /// <summary>
        /// Each code id maps to its serialized ticket. The store lives only in this instance's
        /// memory and is lost on restart.
        /// </summary>
        private readonly ConcurrentDictionary<string, string> _authorizationCodes = new ConcurrentDictionary<string, string>();

        /// <summary>
        /// Generates the authentication code for the request.
        /// </summary>
        public override void Create(AuthenticationTokenCreateContext context)
        {
            // Assign a temporary token ID.
            Guid _tokenId = Guid.NewGuid();

            // Set the token expiration time and properties.
            context.Ticket.Properties.IssuedUtc = DateTimeOffset.UtcNow;
            // The code is valid for two minutes from issue, and the token cookie below gets the
            // same expiry.
            context.Ticket.Properties.ExpiresUtc = DateTimeOffset.UtcNow.Add(TimeSpan.FromMinutes(2));
            context.SetToken(_tokenId.ToString("n"));

            // Update the ticket - request.
            context.Ticket.Properties.Dictionary["access_token"] = _tokenId.ToString("n");
            // The same code id is used as the token, as these properties, as the store key and as
            // the cookie value.
            context.Ticket.Properties.Dictionary["refresh_token"] = _tokenId.ToString("n");
            context.Ticket.Properties.Dictionary["token_type"] = "Bearer";

            // Get the protected ticket.
            string _value = context.SerializeTicket();

            // Store the ticket.
            this._authorizationCodes[_tokenId.ToString("n")] = _value;

            // Close request.
            context.Response.Cookies.Delete("request");

            // Set token into cookies.
            context.Response.Cookies.Append("token", _tokenId.ToString("n"), new Microsoft.Owin.CookieOptions()
            {
                Expires = context.Ticket.Properties.ExpiresUtc.GetValueOrDefault().UtcDateTime,
                HttpOnly = true,
                Path = "/",
            });
        }

        /// <summary>
        /// Receives the authorization code to process on the request.
        /// </summary>
        public override void Receive(AuthenticationTokenReceiveContext context)
        {
            // Load the token.
            string _token = context.Token;

            // Blank tokens are ignored. TryRemove makes each code single-use: a repeated or
            // unknown code leaves the context without a ticket.
            if (!string.IsNullOrWhiteSpace(_token))
            {
                string _value;

                // Check the token is in the store.
                if (this._authorizationCodes.TryRemove(_token, out _value))
                {
                    // Load ticket.
                    context.DeserializeTicket(_value);
                }
            }
        }
    }
}
