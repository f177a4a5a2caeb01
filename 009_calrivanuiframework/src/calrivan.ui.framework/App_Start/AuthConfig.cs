namespace calrivan.ui.framework
{
    /// <summary>
    /// 第三方登录配置：QQ 登录在浏览器端完成（QQ互联），由门户的 QQLoging 接收用户信息，服务器端无需注册客户端
    /// </summary>
    public static class AuthConfig
    {
        /// <summary>
        /// Left empty because QQ login needs no server-side client registration.
        /// </summary>
        public static void RegisterAuth()
        {
        }
    }
}
