/*
 * Holds a format string and its arguments and renders them as one SQL condition fragment on
 * demand. The paged query builder joins these fragments with "where" and "and".
 */
namespace calrivan.tools
{
    /// <summary>
    /// SQL 查询条件片段（不做转义，调用方自行处理）
    /// </summary>
    public class SQLQuery
    {
        private readonly string _format;
        private readonly object[] _args;

        public SQLQuery(string format, params object[] args)
        {
            _format = format;
            _args = args;
        }

        public override string ToString()
        {
            // With no arguments, the format is returned untouched, so braces in it are not read as
            // placeholders. For example, ("Title like '%{0}%'", "abc") gives "Title like '%abc%'".
            return _args == null || _args.Length == 0 ? _format : string.Format(_format, _args);
        }
    }
}
