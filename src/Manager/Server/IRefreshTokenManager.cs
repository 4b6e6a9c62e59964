namespace Microsoft.Owin.Security.OAuth.Manager.Server
{
		//刷新token处理
		public interface IRefreshTokenManager
		{
				/// <summary>
				/// 創建token
				/// </summary>
				/// <param name="Token"></param>
				/// <param name="UserName"></param>
				/// <param name="SerializeTicket"></param>
				void refreshtokenCreate(string Token, string UserName, string SerializeTicket);
				/// <summary>
				/// 刪除Token
				/// </summary>
				void Delete(string refreshToken);
				/// <summary>
				/// 获取加密信息
				/// </summary>
				string GetSerializeTicketByToken(string refreshToken);
		}
}
