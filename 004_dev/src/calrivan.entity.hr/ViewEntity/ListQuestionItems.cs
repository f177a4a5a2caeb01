/*
 * Wraps a list of QuestionHardGrde entries. Items is not initialised, so it stays null until
 * assigned.
 */
using System.Collections.Generic;

namespace calrivan.entity.hr.ViewEntity
{
    /// <summary>
    /// 抽题策略的难度分布
    /// </summary>
    public class ListQuestionItems
    {
        public List<QuestionHardGrde> Items { get; set; }
    }
}
