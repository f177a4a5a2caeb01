/*
 * Builds boolean filter expressions by merging two lambdas into one lambda over a single shared
 * parameter. The result stays an expression tree that a LINQ provider such as EF can translate.
 * True and False are the seeds: start an And chain from True and an Or chain from False. Each step
 * then adds one condition with AndAlso or OrElse.
 */
using System;
using System.Linq.Expressions;

namespace calrivan.tools
{
    /// <summary>
    /// 动态拼接 Linq 条件（合并后的表达式可直接交给 EF）
    /// </summary>
    public static class PredicateExtensions
    {
        public static Expression<Func<T, bool>> True<T>() { return f => true; }

        public static Expression<Func<T, bool>> False<T>() { return f => false; }

        public static Expression<Func<T, bool>> And<T>(this Expression<Func<T, bool>> left, Expression<Func<T, bool>> right)
        {
            return Combine(left, right, Expression.AndAlso);
        }

        public static Expression<Func<T, bool>> Or<T>(this Expression<Func<T, bool>> left, Expression<Func<T, bool>> right)
        {
            return Combine(left, right, Expression.OrElse);
        }

        private static Expression<Func<T, bool>> Combine<T>(Expression<Func<T, bool>> left, Expression<Func<T, bool>> right,
            Func<Expression, Expression, BinaryExpression> merge)
        {
            // The left lambda's parameter becomes the parameter of the result. Without rewriting
            // the right body to use it, the merged lambda would refer to an unbound parameter and
            // fail when compiled or translated.
            ParameterExpression parameter = left.Parameters[0];
            Expression body = new ReplaceParameter(right.Parameters[0], parameter).Visit(right.Body);
            // For example, True<T>().And(x => x.A > 1) becomes f => true && f.A > 1, with
            // short-circuit evaluation.
            return Expression.Lambda<Func<T, bool>>(merge(left.Body, body), parameter);
        }

        private class ReplaceParameter : ExpressionVisitor
        {
            private readonly ParameterExpression from, to;
            public ReplaceParameter(ParameterExpression from, ParameterExpression to) { this.from = from; this.to = to; }
            /// <summary>
            /// Matches by reference, so only the right lambda's own parameter is swapped. Any other
            /// parameters, such as those of nested lambdas, are left as they are.
            /// </summary>
            protected override Expression VisitParameter(ParameterExpression node) { return node == from ? to : node; }
        }
    }
}
