/*
 * Plain data holder for a refresh-token record: id, protected ticket, issue and expiry dates,
 * client id and numeric user id.
 */
using System;

namespace Microsoft.Owin.Security.OAuth.Manager.Server
{
    /// <summary>
    /// 刷新token
    /// </summary>
    public class RefreshToken
    {
        public string id { get; set; }
        public string protectedticket { get; set; }
        public DateTime issueddate { get; set; }
        public DateTime expiresdate { get; set; }
        public string clientid { get; set; }
        public int userid { get; set; }
    }
}
