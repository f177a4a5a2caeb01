/*
 * Holds string constants that name the columns of the ResQuestion table. Each column comes in two
 * forms: the bare name, and a T-suffixed form qualified with 'ResQuestion.' for use in query text.
 */
namespace welsania.app.res
{
    /// <summary>
    /// Every member is a const string, so its value is compiled into each caller; changing one here
    /// means recompiling the code that uses it. The bare form fits single-table queries. The
    /// qualified form keeps a name unambiguous in a join where another table has a column of the
    /// same name, such as CatalogId.
    /// </summary>
    public class ResQuestionField
    {
        /// <summary>
        /// The pattern of a bare name followed by its qualified twin repeats for every column
        /// below.
        /// </summary>
        public const string QuestionId = "QuestionId";
        public const string QuestionIdT = "ResQuestion.QuestionId";

        public const string CatalogId = "CatalogId";
        public const string CatalogIdT = "ResQuestion.CatalogId";

        public const string ParentQuestionId = "ParentQuestionId";
        public const string ParentQuestionIdT = "ResQuestion.ParentQuestionId";

        public const string QuestionTypeId = "QuestionTypeId";
        public const string QuestionTypeIdT = "ResQuestion.QuestionTypeId";

        public const string QuestionCode = "QuestionCode";
        public const string QuestionCodeT = "ResQuestion.QuestionCode";

        public const string Source = "Source";
        /// <summary>
        /// SourceT uses the lower-case spelling 'source'. C# string comparison is case-sensitive,
        /// so this constant does not equal 'ResQuestion.Source'.
        /// </summary>
        public const string SourceT = "ResQuestion.source";

        public const string QuestionBaseTypeCode = "QuestionBaseTypeCode";
        public const string QuestionBaseTypeCodeT = "ResQuestion.QuestionBaseTypeCode";

        public const string OperateTypeCode = "OperateTypeCode";
        public const string OperateTypeCodeT = "ResQuestion.OperateTypeCode";

        public const string ExamTime = "ExamTime";
        public const string ExamTimeT = "ResQuestion.ExamTime";

        public const string QuestionText = "QuestionText";
        public const string QuestionTextT = "ResQuestion.QuestionText";

        public const string HardGrade = "HardGrade";
        public const string HardGradeT = "ResQuestion.HardGrade";

        public const string Score = "Score";
        public const string ScoreT = "ResQuestion.Score";

        public const string SelectAnswer = "SelectAnswer";
        public const string SelectAnswerT = "ResQuestion.SelectAnswer";

        public const string SelectAnswerScore = "SelectAnswerScore";
        public const string SelectAnswerScoreT = "ResQuestion.SelectAnswerScore";

        public const string EachOptionScore = "EachOptionScore";
        public const string EachOptionScoreT = "ResQuestion.EachOptionScore";

        public const string AnswerNum = "AnswerNum";
        public const string AnswerNumT = "ResQuestion.AnswerNum";

        public const string StandardAnswer = "StandardAnswer";
        public const string StandardAnswerT = "ResQuestion.StandardAnswer";

        public const string QuestionAnalysis = "QuestionAnalysis";
        public const string QuestionAnalysisT = "ResQuestion.QuestionAnalysis";

        public const string OutdatedDate = "OutdatedDate";
        public const string OutdatedDateT = "ResQuestion.OutdatedDate";

        public const string QuestionStatusCode = "QuestionStatusCode";
        public const string QuestionStatusCodeT = "ResQuestion.QuestionStatusCode";

        public const string ListOrder = "ListOrder";
        public const string ListOrderT = "ResQuestion.ListOrder";

        public const string Creator = "Creator";
        public const string CreatorT = "ResQuestion.Creator";

        public const string CreateTime = "CreateTime";
        public const string CreateTimeT = "ResQuestion.CreateTime";

        public const string Modifier = "Modifier";
        public const string ModifierT = "ResQuestion.Modifier";

        public const string ModifyTime = "ModifyTime";
        public const string ModifyTimeT = "ResQuestion.ModifyTime";


        /// <summary>
        /// QuestionExt01 through QuestionExt10 name ten numbered extension columns, each paired
        /// with its ResQuestion-qualified form like every other entry.
        /// </summary>
        public const string QuestionExt01 = "QuestionExt01";
        public const string QuestionExt01T = "ResQuestion.QuestionExt01";

        public const string QuestionExt02 = "QuestionExt02";
        public const string QuestionExt02T = "ResQuestion.QuestionExt02";

        public const string QuestionExt03 = "QuestionExt03";
        public const string QuestionExt03T = "ResQuestion.QuestionExt03";

        public const string QuestionExt04 = "QuestionExt04";
        public const string QuestionExt04T = "ResQuestion.QuestionExt04";

        public const string QuestionExt05 = "QuestionExt05";
        public const string QuestionExt05T = "ResQuestion.QuestionExt05";

        public const string QuestionExt06 = "QuestionExt06";
        public const string QuestionExt06T = "ResQuestion.QuestionExt06";

        public const string QuestionExt07 = "QuestionExt07";
        public const string QuestionExt07T = "ResQuestion.QuestionExt07";

        public const string QuestionExt08 = "QuestionExt08";
        public const string QuestionExt08T = "ResQuestion.QuestionExt08";

        public const string QuestionExt09 = "QuestionExt09";
        public const string QuestionExt09T = "ResQuestion.QuestionExt09";

        public const string QuestionExt10 = "QuestionExt10";
        public const string QuestionExt10T = "ResQuestion.QuestionExt10";
    }
}
