// Stand-in for Katana's TicketSerializer (not served): a ticket to bytes and back.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Claims;

namespace Microsoft.Owin.Security.DataHandler.Serializer
{
    public class TicketSerializer
    {
        private const int FormatVersion = 1;

        /// <summary>
        /// Writes without GZip compression and keeps only each claim's type and value, while the
        /// Microsoft.Owin serializer compresses and also keeps issuers, value types and claim
        /// types.
        /// </summary>
        public byte[] Serialize(AuthenticationTicket model)
        {
            using (var stream = new MemoryStream())
            using (var writer = new BinaryWriter(stream))
            {
                writer.Write(FormatVersion);
                writer.Write(model.Identity.AuthenticationType ?? string.Empty);
                var claims = model.Identity.Claims.ToList();
                writer.Write(claims.Count);
                foreach (var claim in claims)
                {
                    writer.Write(claim.Type);
                    writer.Write(claim.Value);
                }
                writer.Write(model.Properties.Dictionary.Count);
                foreach (var pair in model.Properties.Dictionary)
                {
                    writer.Write(pair.Key);
                    writer.Write(pair.Value ?? string.Empty);
                }
                writer.Flush();
                return stream.ToArray();
            }
        }

        public AuthenticationTicket Deserialize(byte[] data)
        {
            using (var reader = new BinaryReader(new MemoryStream(data)))
            {
                // A wrong version throws here; the Microsoft.Owin serializer returns null.
                if (reader.ReadInt32() != FormatVersion) throw new FormatException("Not a ticket.");
                var identity = new ClaimsIdentity(reader.ReadString());
                for (var count = reader.ReadInt32(); count > 0; count--)
                    identity.AddClaim(new Claim(reader.ReadString(), reader.ReadString()));
                var properties = new Dictionary<string, string>();
                for (var count = reader.ReadInt32(); count > 0; count--)
                    properties[reader.ReadString()] = reader.ReadString();
                if (reader.BaseStream.Position != data.Length) throw new FormatException("Not a ticket.");
                return new AuthenticationTicket(identity, new AuthenticationProperties(properties));
            }
        }
    }
}
