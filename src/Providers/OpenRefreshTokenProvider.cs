/*
 * Issues and redeems refresh tokens through a refresh token manager. Create gives the ticket a
 * 30-minute lifetime, serializes it, stores it under a new ID and hands the client only that ID.
 * Receive loads the stored ticket by ID and then deletes the record, so each token works once.
 */
using Microsoft.Owin;
using Microsoft.Owin.Security;
using Microsoft.Owin.Security.Infrastructure;
using Microsoft.Owin.Security.OAuth.Manager.Server;
using System.Security.Claims;
using System;
using System.Collections.Generic;

namespace Microsoft.Owin.Security.OAuth.Providers
{
    public class OpenRefreshTokenProvider : AuthenticationTokenProvider
    {
        IRefreshTokenManager _refreshtokenbll;

        public OpenRefreshTokenProvider(IRefreshTokenManager _refreshtokenbll)
        {
            this._refreshtokenbll = _refreshtokenbll;
        }

        public override void Create(AuthenticationTokenCreateContext context)
        {
            // Both client_id and user_id must be in the ticket properties. A missing key throws
            // KeyNotFoundException, and a non-integer user_id throws FormatException.
            var clientid = context.Ticket.Properties.Dictionary["client_id"].ToString();
            #region -------------Get login info & Validation-------------            
            var userid = Convert.ToInt32(context.Ticket.Properties.Dictionary["user_id"].ToString());
            #endregion

            var _token = new RefreshToken()
            {
                id = Guid.NewGuid().ToString("n"),
                issueddate = context.Ticket.Properties.IssuedUtc.Value.LocalDateTime,
                expiresdate = context.Ticket.Properties.IssuedUtc.Value.LocalDateTime.AddMinutes(30),
                clientid = clientid,
                userid = userid
            };

            // Set context properties.
            context.Ticket.Properties.IssuedUtc = _token.issueddate;
            // The local times convert back to the same instants: IssuedUtc 10:00 UTC gives
            // ExpiresUtc 10:30 UTC. Both must be set before SerializeTicket so the stored ticket
            // carries them.
            context.Ticket.Properties.ExpiresUtc = new DateTimeOffset(_token.expiresdate);
            _token.protectedticket = context.SerializeTicket();

            _refreshtokenbll.refreshtokenCreate(_token.id, context.Ticket.Identity.Name, _token.protectedticket);
            context.SetToken(_token.id);
        }

        public override void Receive(AuthenticationTokenReceiveContext context)
        {
            var protectedticket = _refreshtokenbll.GetSerializeTicketByToken(context.Token);
            if (!string.IsNullOrEmpty(protectedticket))
            {
                context.DeserializeTicket(protectedticket);
                // An unknown ID leaves the ticket unset, so the refresh fails. The delete only
                // happens after a ticket was found.
                _refreshtokenbll.Delete(context.Token);
            }
        }
    }
}
