/*
 * Turns OWIN authentication tickets into strings and back. Protect serializes the ticket with
 * TicketSerializer and Base64-encodes the bytes, and Unprotect decodes and deserializes that text
 * the same way. A null ticket or null or empty text throws ArgumentNullException.
 */
using Microsoft.Owin;
using Microsoft.Owin.Security;
using Microsoft.Owin.Security.DataHandler.Serializer;
using System;

namespace Microsoft.Owin.Security.OAuth.Manager.Server
{
    public class SecureTokenFormat : ISecureDataFormat<AuthenticationTicket>
    {
        private ITokenManager _tokenManager;
        bool _isEncrypt;

        private readonly TicketSerializer _serializer;

        public SecureTokenFormat(ITokenManager _tokenManager, bool _isEncrypt = true)
        {
            this._tokenManager = _tokenManager;
            this._isEncrypt = _isEncrypt;
            this._serializer = new TicketSerializer();
        }

        public string Protect(AuthenticationTicket data)
        {
            if (data == null) throw new ArgumentNullException("data");            
            return Convert.ToBase64String(_serializer.Serialize(data));
        }

        public AuthenticationTicket Unprotect(string protectedText)
        {
            if (String.IsNullOrEmpty(protectedText)) throw new ArgumentNullException("protectedText");
            
            try
            {
                // Bad Base64 raises FormatException, and bytes the serializer cannot read also
                // throw. Both land in the catch, so callers get null instead of an exception.
                return _serializer.Deserialize(Convert.FromBase64String(protectedText));
            }
            catch
            {
                return null;
            }
        }
    }
}
