/*
 * Hooks into the OWIN OAuth authorization server at each step of a request. Client authentication,
 * authorize requests, redirect URIs and token requests are all accepted as they arrive. The client
 * credentials grant issues a ticket carrying client_id. A JSON resource owner request is answered
 * with a Location header. The authorize endpoint signs in an empty identity when a request cookie
 * is present.
 */
using Microsoft.Owin.Security.OAuth.Manager.Server;
using Microsoft.Owin;
using Microsoft.Owin.Security;
using Microsoft.Owin.Security.Infrastructure;
using Microsoft.Owin.Security.OAuth;
using System.Security.Claims;
using System.Threading.Tasks;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Owin.Security.OAuth.Providers
{
    /// <summary>
    /// Provides the ability to intercept requests to an OAuth authorization server process at key points
    /// </summary>
    public class OpenAuthorizationServerProvider : OAuthAuthorizationServerProvider
    {
        IUserManager _usermanager;

        public OpenAuthorizationServerProvider(IUserManager _usermanager)
        {
            this._usermanager = _usermanager;
        }

        public override Task ValidateClientAuthentication(OAuthValidateClientAuthenticationContext context)
        {
            // Assign client authentication.
            context.Validated();

            return Task.FromResult<Object>(null);
        }

        public override Task GrantClientCredentials(OAuthGrantClientCredentialsContext context)
        {
            // The identity uses the middleware's configured authentication type but has no claims,
            // so a ticket built here carries no name or user ID.
            var identity = new ClaimsIdentity(context.Options.AuthenticationType);
            var additionalData = new Dictionary<string, string>
            {
                { 
                    "client_id", context.ClientId == null ? string.Empty : context.ClientId 
                }
            };
            // client_id is kept in the ticket properties, with a null client ID stored as an empty
            // string. OpenRefreshTokenProvider.Create reads this key from the same dictionary.
            var props = new AuthenticationProperties(additionalData);
            var ticket = new AuthenticationTicket(identity, props);
            context.Validated(ticket);
            return Task.FromResult<Object>(null);
        }

        public override Task GrantResourceOwnerCredentials(OAuthGrantResourceOwnerCredentialsContext context)
        {
            // The match is exact, so a content type with parameters, such as application/json;
            // charset=utf-8, goes to the else branch.
            if (context.Request.ContentType == "application/json")
            {
                var jsonString = string.Empty;
                using (var reader = new System.IO.StreamReader(context.Request.Body))
                    jsonString = reader.ReadToEnd();

                var model = jsonString.jsontoclass<UserInfo>();
                context.OwinContext.Response.StatusCode = 200;
                string _url = model.uri + "?token=" + context.Request.Headers["Cookie"];
                context.OwinContext.Response.Headers.Append("Location", _url);

                return Task.FromResult<Object>(null);
            }
            else
            {
                // Non-JSON requests also get status 200, with the literal Location value wrong
                // instead of a URL.
                context.OwinContext.Response.StatusCode = 200;
                context.OwinContext.Response.Headers.Append("Location", "wrong");
                return Task.FromResult<Object>(null);
            }
        }

        public async override Task AuthorizeEndpoint(OAuthAuthorizeEndpointContext context)
        {
            // Check response type.
            if (context.AuthorizeRequest.IsAuthorizationCodeGrantType)
            {
                // Load token ID - manager.
                string _tokenId = context.Request.Cookies["request"];

                // Only a code-flow request with a non-blank request cookie sets the grant;
                // otherwise the method leaves the context untouched. The grant signs in a
                // claimless identity with empty properties. OpenAuthorizationCodeProvider.Create
                // later stamps those properties with a two-minute lifetime and stores them, and it
                // deletes the request cookie.
                if (!string.IsNullOrWhiteSpace(_tokenId))
                {
                    // Set authentication ticket.
                    context.OwinContext.Authentication.AuthenticationResponseGrant =
                        new AuthenticationResponseGrant(new ClaimsIdentity(context.Options.AuthenticationType), new AuthenticationProperties());
                }
            }
        }

        public override Task ValidateAuthorizeRequest(OAuthValidateAuthorizeRequestContext context)
        {
            // Set validation context.
            context.Validated();
            return Task.FromResult<Object>(null);
        }

        public override Task ValidateClientRedirectUri(OAuthValidateClientRedirectUriContext context)
        {
            // Set validation context.
            context.Validated();
            return Task.FromResult<Object>(null);
        }

        public override Task ValidateTokenRequest(OAuthValidateTokenRequestContext context)
        {
            // Set validation context.
            context.Validated();
            return Task.FromResult<Object>(null);
        }
    }
}
