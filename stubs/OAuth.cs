// Stand-in for Katana's Microsoft.Owin.Security.OAuth (not served): the server's options and provider; the host plays the middleware.
using Microsoft.Owin.Security.Infrastructure;
using System;
using System.Threading.Tasks;

namespace Microsoft.Owin.Security.OAuth
{
    public class OAuthAuthorizationServerOptions
    {
        /// <summary>
        /// Only AuthenticationType is set here, so AccessTokenExpireTimeSpan starts at zero; the
        /// Microsoft.Owin constructor sets it to twenty minutes.
        /// </summary>
        public OAuthAuthorizationServerOptions()
        {
            AuthenticationType = "Bearer";
        }

        public string AuthenticationType { get; set; }
        public bool AllowInsecureHttp { get; set; }
        public TimeSpan AccessTokenExpireTimeSpan { get; set; }
        public OAuthAuthorizationServerProvider Provider { get; set; }
        public ISecureDataFormat<AuthenticationTicket> AccessTokenFormat { get; set; }
        public ISecureDataFormat<AuthenticationTicket> AuthorizationCodeFormat { get; set; }
        public AuthenticationTokenProvider AccessTokenProvider { get; set; }
        public AuthenticationTokenProvider RefreshTokenProvider { get; set; }
    }

    /// <summary>
    /// These methods can only be overridden here; the Microsoft.Owin class also lets them be
    /// replaced through assignable On delegates.
    /// </summary>
    public class OAuthAuthorizationServerProvider
    {
        public virtual Task ValidateClientAuthentication(OAuthValidateClientAuthenticationContext context) => Task.FromResult<Object>(null);
        public virtual Task ValidateAuthorizeRequest(OAuthValidateAuthorizeRequestContext context) => Task.FromResult<Object>(null);
        public virtual Task ValidateClientRedirectUri(OAuthValidateClientRedirectUriContext context) => Task.FromResult<Object>(null);
        public virtual Task ValidateTokenRequest(OAuthValidateTokenRequestContext context) => Task.FromResult<Object>(null);
        public virtual Task GrantClientCredentials(OAuthGrantClientCredentialsContext context) => Task.FromResult<Object>(null);
        public virtual Task GrantResourceOwnerCredentials(OAuthGrantResourceOwnerCredentialsContext context) => Task.FromResult<Object>(null);
        public virtual Task AuthorizeEndpoint(OAuthAuthorizeEndpointContext context) => Task.FromResult<Object>(null);
    }
}
