/*
 * Checks the two encryption helpers. SecureTokenFormat must round-trip a ticket's authentication
 * type, name claim, property values and expiry, and must reject other text. SecurityOauth must
 * round-trip text while producing a different ciphertext on each call.
 */
using Microsoft.Owin.Security;
using Microsoft.Owin.Security.OAuth.Manager.Server;
using System;
using System.Collections.Generic;
using System.Security.Claims;
using Xunit;

public class FormatTests
{
    [Fact]
    public void SecureTokenFormatRoundTripsTicket()
    {
        var format = new SecureTokenFormat(null);
        var identity = new ClaimsIdentity("Bearer");
        identity.AddClaim(new Claim(ClaimTypes.Name, "alice"));
        var properties = new AuthenticationProperties(new Dictionary<string, string> { { "user_id", "7" } });
        properties.ExpiresUtc = new DateTimeOffset(2030, 1, 2, 3, 4, 5, TimeSpan.Zero);

        var ticket = format.Unprotect(format.Protect(new AuthenticationTicket(identity, properties)));
        Assert.Equal("Bearer", ticket.Identity.AuthenticationType);
        Assert.Equal("alice", ticket.Identity.Name);
        Assert.Equal("7", ticket.Properties.Dictionary["user_id"]);
        Assert.Equal(properties.ExpiresUtc, ticket.Properties.ExpiresUtc);
        // An arbitrary string must give null, not an exception.
        Assert.Null(format.Unprotect("bm90IGEgdGlja2V0"));
    }

    [Fact]
    public void SecurityOauthEncryptsWithConfiguredKey()
    {
        var cipher = SecurityOauth.Encrypt("secret text");
        Assert.Equal("secret text", SecurityOauth.Decrypt(cipher));
        // Encrypting the same text twice must give different ciphertexts.
        Assert.NotEqual(cipher, SecurityOauth.Encrypt("secret text"));
        // Decrypting eight zero bytes is expected to return an empty string rather than throw.
        Assert.Equal(string.Empty, SecurityOauth.Decrypt(Convert.ToBase64String(new byte[8])));
    }
}
