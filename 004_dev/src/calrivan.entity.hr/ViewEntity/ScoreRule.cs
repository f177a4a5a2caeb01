/*
 * Holds MoreChooseRule and BoxRule as string codes, not enums.
 */
namespace calrivan.entity.hr.ViewEntity
{
    /// <summary>
    /// 自动评分规则（"2" 为全对才得分）
    /// </summary>
    public class ScoreRule
    {
        public string MoreChooseRule { get; set; }

        public string BoxRule { get; set; }
    }
}
