/*
 * Turns a ticket into an HMAC-SHA256-signed JWT and back, with one key built in the constructor
 * and shared by both directions. Protect writes the identity's claims along with the ticket's
 * issued and expiry times. Unprotect validates the signature, the issuer and, by the library's
 * default, the lifetime. It turns every failure into null.
 */
using Microsoft.IdentityModel.Tokens;
using System;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Text;

namespace Microsoft.Owin.Security.OAuth.Manager.Server
{
    /// <summary>
    /// JWT 格式的 access token，以 AppConfigManager.Key 做 HMAC-SHA256 签名
    /// </summary>
    public class CustomJwtFormat : ISecureDataFormat<AuthenticationTicket>
    {
        private readonly string _issuer;
        private readonly SymmetricSecurityKey _key;

        public CustomJwtFormat(string _issuer)
        {
            this._issuer = _issuer;
            // The key is the UTF-16 bytes of the configured Key, so a 16-character value gives 32
            // bytes (256 bits).
            this._key = new SymmetricSecurityKey(Encoding.Unicode.GetBytes(AppConfigManager.Key));
        }

        public string Protect(AuthenticationTicket data)
        {
            if (data == null) throw new ArgumentNullException("data");
            // The audience is left null. IssuedUtc, used as not-before, and ExpiresUtc must both
            // be set, because .Value throws on a missing one.
            var token = new JwtSecurityToken(_issuer, null, data.Identity.Claims,
                data.Properties.IssuedUtc.Value.UtcDateTime, data.Properties.ExpiresUtc.Value.UtcDateTime,
                new SigningCredentials(_key, SecurityAlgorithms.HmacSha256));
            return new JwtSecurityTokenHandler().WriteToken(token);
        }

        public AuthenticationTicket Unprotect(string protectedText)
        {
            var parameters = new TokenValidationParameters
            {
                ValidIssuer = _issuer,
                ValidateAudience = false,
                IssuerSigningKey = _key
            };
            try
            {
                SecurityToken token;
                var principal = new JwtSecurityTokenHandler().ValidateToken(protectedText, parameters, out token);
                // The times come back from the token's nbf and exp claims, which hold whole
                // seconds, so fractions of a second are lost.
                var properties = new AuthenticationProperties { IssuedUtc = token.ValidFrom, ExpiresUtc = token.ValidTo };
                return new AuthenticationTicket((ClaimsIdentity)principal.Identity, properties);
            }
            catch
            {
                // A bad signature, wrong issuer, expired token or malformed text all end here.
                return null;
            }
        }
    }
}
