/*
 * Enumerations used by the training and exam entities; some are stored by member name and some by
 * number, so renaming or reordering members changes stored data.
 */
namespace calrivan.entity.hr
{
    /// <summary>
    /// 回复/评论的资源类型代码（ReplyCode、CommentType 取其名称）
    /// </summary>
    public enum ResplyType
    {
        /// <summary>
        /// Values run 0 to 13 in declaration order; since the name is what gets stored, renaming a
        /// member changes the stored text.
        /// </summary>
        Forum,
        Reply,
        Comment,
        ResComment,
        Course,
        CourseRemark,
        CourseQuestion,
        replyinsert,
        ywzx,
        kccp,
        wdpt,
        zjpl,
        zjdy,
        论坛帖子
    }

    /// <summary>
    /// 考试记录状态
    /// </summary>
    public enum EnumExamStatus
    {
        /// <summary>
        /// ProTestGrade.StatusCode stores this as its number, so 考试中 is 0 and 完成答题 is 1.
        /// </summary>
        考试中,
        完成答题
    }

    /// <summary>
    /// 试卷状态（答题卡 XML 按名称保存，所以库中的每个值都要有名称）
    /// </summary>
    public enum EnumPaperStatus
    {
        /// <summary>
        /// Draft is 0 and the named values jump to 2, so the number 1 has no member name.
        /// </summary>
        Draft,
        已生成 = 2,
        生成出错 = 3,
        已审核 = 4
    }

    /// <summary>
    /// 浏览记录的资源类型
    /// </summary>
    public enum EnumResType
    {
        考试,
        TrainCourse,
        kcfw,
        kczj
    }

    /// <summary>
    /// 在线考试的进入状态
    /// </summary>
    public enum ExamStatus
    {
        None,
        IsExam,
        NoExamMy,
        NoExamOwer
    }
}
