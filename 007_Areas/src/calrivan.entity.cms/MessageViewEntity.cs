/*
 * A plain carrier for a bulk message's title, body and recipient list text.
 */
namespace calrivan.entity.cms
{
    /// <summary>
    /// 群发邮件（标题、内容、收件人列表）
    /// </summary>
    public class MessageViewEntity
    {
        public string Title { get; set; }
        public string Content { get; set; }
        public string Objects { get; set; }
    }
}
