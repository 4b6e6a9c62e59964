using System;

namespace Microsoft.Owin.Security.OAuth.Manager.Server
{
		/// <summary>
		/// Token操作接口
		/// </summary>
		public interface ITokenManager
		{
				/// <summary>
				/// 創建token
				/// </summary>
				/// <param name="token">token</param>
				/// <param name="userID">用戶ID</param>
				/// <param name="IssuedUtc">簽發時間</param>
				/// <param name="ExpiresUtc">過期時間</param>
				void tokenCreate(string token, string userID, Nullable<DateTimeOffset> IssuedUtc, Nullable<DateTimeOffset> ExpiresUtc);
				/// <summary>
				/// 判断访问token的合法性
				/// </summary>
				bool VerifyToken(string token);
		}
}
