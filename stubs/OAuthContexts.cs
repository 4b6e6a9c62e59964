// Stand-in for the contexts of Katana's Microsoft.Owin.Security.OAuth (not served); the host fills them in.
namespace Microsoft.Owin.Security.OAuth
{
    public class BaseValidatingContext
    {
        public IOwinContext OwinContext { get; set; }
        public IOwinRequest Request { get { return OwinContext.Request; } }
        public OAuthAuthorizationServerOptions Options { get; set; }
        public string ClientId { get; set; }
        public bool IsValidated { get; private set; }
        public string Error { get; private set; }
        public AuthenticationTicket Ticket { get; private set; }

        public bool Validated()
        {
            IsValidated = true;
            Error = null;
            return true;
        }

        public bool Validated(AuthenticationTicket ticket)
        {
            Ticket = ticket;
            return Validated();
        }

        public void SetError(string error)
        {
            IsValidated = false;
            Error = error;
        }
    }

    public class OAuthValidateClientAuthenticationContext : BaseValidatingContext
    {
        public IReadableStringCollection Parameters { get; set; }

        public bool Validated(string clientId)
        {
            ClientId = clientId;
            return Validated();
        }

        public bool TryGetFormCredentials(out string clientId, out string clientSecret)
        {
            clientId = Parameters.Get("client_id");
            clientSecret = Parameters.Get("client_secret");
            return !string.IsNullOrEmpty(clientId);
        }
    }

    public class OAuthGrantResourceOwnerCredentialsContext : BaseValidatingContext
    {
        public string UserName { get; set; }
        public string Password { get; set; }
    }

    public class OAuthGrantClientCredentialsContext : BaseValidatingContext { }

    public class OAuthValidateAuthorizeRequestContext : BaseValidatingContext { }

    public class OAuthValidateClientRedirectUriContext : BaseValidatingContext { }

    public class OAuthValidateTokenRequestContext : BaseValidatingContext { }

    public class OAuthAuthorizeEndpointContext : BaseValidatingContext
    {
        public AuthorizeEndpointRequest AuthorizeRequest { get; set; }
    }

    public class AuthorizeEndpointRequest
    {
        /// <summary>
        /// Only response_type is read here, and it must equal code exactly. The Microsoft.Owin
        /// class also reads client_id, redirect_uri, scope and state, and accepts code among
        /// several space-separated response types.
        /// </summary>
        public AuthorizeEndpointRequest(IReadableStringCollection parameters)
        {
            IsAuthorizationCodeGrantType = parameters.Get("response_type") == "code";
        }

        public bool IsAuthorizationCodeGrantType { get; private set; }
    }
}
