namespace Microsoft.Owin.Security.OAuth.Manager.Server
{
		/// <summary>
		/// 操作用户接口
		/// </summary>
		public interface IUserManager
		{
				/// <summary>
				/// 验证client（客户端）是否合法
				/// </summary>
				bool VerifyClient(string clientId, string clientSecret);
				/// <summary>
				/// 傳入帳戶密碼驗證有效性
				/// </summary>
				/// <param name="userId">out user ID</param>
				bool VerifyUser(OAuthGrantResourceOwnerCredentialsContext context, out string userId);
				/// <summary>
				/// JWT 的签发者
				/// </summary>
				string JwtIssuer { get; }
		}
}
