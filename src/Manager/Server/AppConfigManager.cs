using System.Configuration;

namespace Microsoft.Owin.Security.OAuth.Manager.Server
{
    /// <summary>
    /// 读取宿主应用程序的配置文件
    /// </summary>
    public class AppConfigManager
    {
        /// <summary>
        /// appSettings "Key"：AES 密钥为 8、12 或 16 个字符，JWT 签名需要 16 个字符
        /// </summary>
        public static string Key
        {
            get { return ConfigurationManager.AppSettings["Key"]; }
        }
    }
}
