/*
 * A comment together with the commenter's real name, user code and login name. The data context
 * excludes it from its model, so it has no table of its own.
 */
namespace calrivan.entity.framework
{
    /// <summary>
    /// 评论视图（评论及评论人）
    /// </summary>
    public class CommentViewEntity : HgComment
    {
        public string RealName { get; set; }
        public string UserCode { get; set; }
        public string LoginName { get; set; }
    }
}
