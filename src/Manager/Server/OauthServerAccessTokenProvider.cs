/*
 * Makes the protected ticket itself the access token and records it in an ITokenManager together
 * with the user id and the ticket's times. On receipt, the ticket is unprotected only while the
 * manager still verifies the token, so removing or expiring the entry revokes it.
 */
using Microsoft.Owin.Security.Infrastructure;

namespace Microsoft.Owin.Security.OAuth.Manager.Server
{
    /// <summary>
    /// 通过 ITokenManager 保存与验证 access token
    /// </summary>
    public class OauthServerAccessTokenProvider : AuthenticationTokenProvider
    {
        private ITokenManager _tokenManager;

        public OauthServerAccessTokenProvider(ITokenManager _tokenManager)
        {
            this._tokenManager = _tokenManager;
        }

        public override void Create(AuthenticationTokenCreateContext context)
        {
            var token = context.SerializeTicket();
            var properties = context.Ticket.Properties;
            // The ticket must carry user_id, which OauthServerProvider adds on password grants;
            // without it the indexer throws KeyNotFoundException.
            _tokenManager.tokenCreate(token, properties.Dictionary["user_id"], properties.IssuedUtc, properties.ExpiresUtc);
            context.SetToken(token);
        }

        public override void Receive(AuthenticationTokenReceiveContext context)
        {
            // An unknown or expired token leaves context.Ticket null.
            if (_tokenManager.VerifyToken(context.Token))
            {
                context.DeserializeTicket(context.Token);
            }
        }
    }
}
