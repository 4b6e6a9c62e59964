/*
 * Implements client authentication from form fields and the resource-owner password grant,
 * delegating both checks to an IUserManager. On success the context is marked validated; on
 * failure it records invalid_client or invalid_grant. Both methods finish synchronously and return
 * a completed task.
 */
using Microsoft.Owin.Security;
using Microsoft.Owin.Security.OAuth;
using System;
using System.Collections.Generic;
using System.Security.Claims;
using System.Threading.Tasks;

namespace Microsoft.Owin.Security.OAuth.Manager.Server
{
    /// <summary>
    /// 通过 IUserManager 验证 client 与用户的授权服务提供者
    /// </summary>
    public class OauthServerProvider : OAuthAuthorizationServerProvider
    {
        private IUserManager _userManager;
        private bool _isEncrypt;

        public OauthServerProvider(IUserManager _userManager, bool _isEncrypt)
        {
            this._userManager = _userManager;
            this._isEncrypt = _isEncrypt;
        }

        public override Task ValidateClientAuthentication(OAuthValidateClientAuthenticationContext context)
        {
            string clientId, clientSecret;
            // A missing or empty client_id fails before VerifyClient is called.
            if (context.TryGetFormCredentials(out clientId, out clientSecret) && _userManager.VerifyClient(clientId, clientSecret))
            {
                context.Validated(clientId);
            }
            else
            {
                context.SetError("invalid_client");
            }
            return Task.FromResult<Object>(null);
        }

        public override Task GrantResourceOwnerCredentials(OAuthGrantResourceOwnerCredentialsContext context)
        {
            string userId;
            if (_userManager.VerifyUser(context, out userId))
            {
                // The identity takes its authentication type from the options. Because
                // ClaimsIdentity reads its name from ClaimTypes.Name by default, Identity.Name
                // returns the user name.
                var identity = new ClaimsIdentity(context.Options.AuthenticationType);
                identity.AddClaim(new Claim(ClaimTypes.Name, context.UserName));
                // These properties travel inside the ticket. OauthServerAccessTokenProvider reads
                // user_id from them, and a null ClientId is stored as an empty string.
                var additionalData = new Dictionary<string, string>
                {
                    { "client_id", context.ClientId == null ? string.Empty : context.ClientId },
                    { "user_id", userId }
                };
                context.Validated(new AuthenticationTicket(identity, new AuthenticationProperties(additionalData)));
            }
            else
            {
                context.SetError("invalid_grant");
            }
            return Task.FromResult<Object>(null);
        }
    }
}
