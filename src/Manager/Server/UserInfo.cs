namespace Microsoft.Owin.Security.OAuth.Manager.Server
{
    /// <summary>
    /// JSON 授权请求的内容
    /// </summary>
    public class UserInfo
    {
        public string uri { get; set; }
    }
}
