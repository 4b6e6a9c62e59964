// Stand-in for Katana's Microsoft.Owin.Security.Infrastructure (not served): token providers and their contexts.
namespace Microsoft.Owin.Security.Infrastructure
{
    public class AuthenticationTokenProvider
    {
        /// <summary>
        /// Create and Receive do nothing here; the Microsoft.Owin class runs its OnCreate and
        /// OnReceive delegates when they are set.
        /// </summary>
        public virtual void Create(AuthenticationTokenCreateContext context)
        {
        }

        public virtual void Receive(AuthenticationTokenReceiveContext context)
        {
        }
    }

    public class AuthenticationTokenCreateContext
    {
        private readonly ISecureDataFormat<AuthenticationTicket> _secureDataFormat;

        public AuthenticationTokenCreateContext(IOwinContext context, ISecureDataFormat<AuthenticationTicket> secureDataFormat, AuthenticationTicket ticket)
        {
            OwinContext = context;
            _secureDataFormat = secureDataFormat;
            Ticket = ticket;
        }

        public IOwinContext OwinContext { get; private set; }
        public IOwinResponse Response { get { return OwinContext.Response; } }
        public AuthenticationTicket Ticket { get; private set; }
        public string Token { get; private set; }

        public void SetToken(string tokenValue)
        {
            Token = tokenValue;
        }

        public string SerializeTicket()
        {
            return _secureDataFormat.Protect(Ticket);
        }
    }

    public class AuthenticationTokenReceiveContext
    {
        private readonly ISecureDataFormat<AuthenticationTicket> _secureDataFormat;

        /// <summary>
        /// The context argument is ignored here, while the Microsoft.Owin class keeps it as
        /// OwinContext.
        /// </summary>
        public AuthenticationTokenReceiveContext(IOwinContext context, ISecureDataFormat<AuthenticationTicket> secureDataFormat, string token)
        {
            _secureDataFormat = secureDataFormat;
            Token = token;
        }

        public string Token { get; private set; }
        public AuthenticationTicket Ticket { get; private set; }

        public void DeserializeTicket(string protectedData)
        {
            Ticket = _secureDataFormat.Unprotect(protectedData);
        }
    }
}
