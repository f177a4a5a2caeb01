/*
 * Holds the identity, access token, nickname and avatar address of a QQ Connect user.
 */
namespace calrivan.entity.framework
{
    /// <summary>
    /// QQ互联登录返回的用户信息
    /// </summary>
    public class QQUserInfo
    {
        public string openId { get; set; }
        public string accessToken { get; set; }
        public string nickname { get; set; }
        public string figureurl { get; set; }
    }
}
