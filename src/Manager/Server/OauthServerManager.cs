/*
 * Builds the OWIN OAuth authorization server options from managers passed to a constructor. A
 * constructor stores a user manager, a refresh token manager, an optional token manager and the
 * token lifetime. GetOAuthOptions then combines them into one options object. That object carries
 * the lifetime, a provider tied to the user manager and a refresh token provider. It then picks
 * how access tokens are issued: through the token manager when one is present, as JWT when
 * isEncrypt is false, or else the options' default format.
 */
using Microsoft.Owin.Security.OAuth;
using Microsoft.Owin.Security.OAuth.Providers;
using System;

namespace Microsoft.Owin.Security.OAuth.Manager.Server
{
    public class OauthServerManager
    {
        private IUserManager objUserManager;
        private IRefreshTokenManager objRefreshTokenManager;
        private ITokenManager objTokenManager;
        /// <summary>
        /// Passed to TimeSpan.FromHours, so fractions are allowed: 2.5 gives a lifetime of 2 hours
        /// 30 minutes.
        /// </summary>
        private double TokenExpireTimeSpanHours;
        /// <summary>
        /// 主构造函数，自定义token验证，用于refresh token,异常会提供500 错误
        /// </summary>
        public OauthServerManager(IUserManager _usermanager, IRefreshTokenManager _refreshtokenmanager, ITokenManager _tokenManager, double _TokenExpireTimeSpanHours)
        {
            objUserManager = _usermanager;
            objRefreshTokenManager = _refreshtokenmanager;
            objTokenManager = _tokenManager;
            TokenExpireTimeSpanHours = _TokenExpireTimeSpanHours;
        }
        /// <summary>
        /// Leaves objTokenManager null, so options built from this instance never get the custom
        /// access token provider.
        /// </summary>
        public OauthServerManager(IUserManager _usermanager, IRefreshTokenManager _refreshtokenmanager, double _TokenExpireTimeSpanHours)
        {
            objUserManager = _usermanager;
            objRefreshTokenManager = _refreshtokenmanager;
            TokenExpireTimeSpanHours = _TokenExpireTimeSpanHours;
        }
        /// <summary>
        /// 获取oauth 的配置项，默认情况下拥有 access token, refresh token
        /// 
        /// </summary>
        /// <param name="isEncrypt">默认情况下为encrypt token 验证，为false 的情况下为 jwt token</param>
        public OAuthAuthorizationServerOptions GetOAuthOptions(bool isEncrypt = true)
        {

            // 身份验证设置
            var oAuthOptions = new OAuthAuthorizationServerOptions
            {
                AllowInsecureHttp = false,
                AccessTokenExpireTimeSpan = TimeSpan.FromHours(this.TokenExpireTimeSpanHours),
                Provider = new OauthServerProvider(objUserManager, isEncrypt),
                RefreshTokenProvider = new OpenRefreshTokenProvider(objRefreshTokenManager)
            };
            // The token manager takes precedence, so the JWT branch is skipped even when isEncrypt
            // is false.
            if (objTokenManager != null)
            {
                oAuthOptions.AccessTokenProvider = new OauthServerAccessTokenProvider(objTokenManager);
            }
            else if (isEncrypt == false)
            {
                // Needs a non-null user manager, whose JwtIssuer becomes the issuer of every JWT.
                oAuthOptions.AccessTokenFormat = new CustomJwtFormat(objUserManager.JwtIssuer);
            }
            return oAuthOptions;
        }
    }
}
