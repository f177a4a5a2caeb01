// SQL Server 替代（stubs/SqlServer）：把项目自己的 T-SQL 改写为 SQLite 语法，执行 master 库的建库/删库语句，按名称运行存储过程文件。
// 只收录项目 SQL 用到的规则：N'..'、'..'+ 与 CAST(.. AS nvarchar(n))+ 字符串连接、TOP n、ISNULL、CONVERT(char(n), .., 样式)、CONVERT(类型, ..)、'别名'=表达式、@@ROWCOUNT、IF NOT EXISTS .. ELSE、[dbo].、WITH(NOLOCK)、IDENTITY(1,1)、(max)、@@IDENTITY、过程调用、
// 换行分隔的多条 UPDATE/INSERT/DELETE（补 ;）、空格分隔的多条 DELETE、DELETE 表 WHERE（补 FROM）、UPDATE 表 .. FROM 表, ..（去掉 FROM 中的目标表）。
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SQLite;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace stubs.SqlServer
{
    public static class TSql
    {
        private const RegexOptions Options = RegexOptions.IgnoreCase | RegexOptions.CultureInvariant;

        /// <summary>
        /// SQL 脚本目录（存储过程在其下的 procedure 目录，文件名即过程名）：AppDomain 数据 SQLScript，否则为程序目录下的 SQLScript
        /// </summary>
        public static string ScriptDirectory
        {
            get
            {
                string dir = AppDomain.CurrentDomain.GetData("SQLScript") as string;
                if (string.IsNullOrEmpty(dir))
                    dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SQLScript");
                return dir;
            }
        }

        /// <summary>
        /// 读取存储过程的 SQL 文本
        /// </summary>
        public static string Procedure(string name)
        {
            string file = ProcedureFile(name);
            if (!File.Exists(file))
                throw new SqlServerException("找不到存储过程 '" + name + "'。");
            return File.ReadAllText(file, Encoding.UTF8);
        }

        private static string ProcedureFile(string name)
        {
            return Path.Combine(ScriptDirectory, "procedure", name.Trim().Trim('[', ']') + ".sql");
        }

        private static readonly Regex ProcedureCall = new Regex(@"^\s*(?:exec(?:ute)?\s+)?(?:\[?dbo\]?\.)?\[?(\w+)\]?(?:\s+@\w+(?:\s+output)?(?:\s*,\s*@\w+(?:\s+output)?)*)?\s*;?\s*$", Options);   // 可带 OUTPUT 参数

        /// <summary>
        /// 改写一条（或一批）T-SQL 语句
        /// </summary>
        public static string Rewrite(string sql, bool master = false)
        {
            if (string.IsNullOrWhiteSpace(sql))
                return sql;
            Match call = ProcedureCall.Match(sql);
            // The whole statement is replaced by the procedure file's text, so any @names listed
            // after the procedure name are dropped. The command's parameters bind only by the
            // names the file itself uses, not by position as in SQL Server.
            if (call.Success && File.Exists(ProcedureFile(call.Groups[1].Value)))
                return Rewrite(Procedure(call.Groups[1].Value), master);

            sql = IfNotExists.Replace(sql, Upsert);
            var tokens = Split(sql);
            var output = new StringBuilder();
            for (int i = 0; i < tokens.Count; i++)
            {
                string text = tokens[i].Text;
                switch (tokens[i].Kind)
                {
                    case Kind.Code:
                        text = RewriteCode(text, master);
                        text = Regex.Replace(text, @"\+(\s*)(?=" + StringCast + ")", "||$1", Options);         // x + CAST(.. AS nvarchar(n)) -> x || CAST(..)
                        text = Regex.Replace(text, "(" + StringCast + @")(\s*)\+", "$1$2||", Options);        // CAST(.. AS nvarchar(n)) + x -> CAST(..) || x
                        if (i + 1 < tokens.Count && tokens[i + 1].Kind == Kind.Literal)
                        {
                            text = Regex.Replace(text, @"(?<![\w@#$])N$", "", Options);   // N'..' -> '..'
                            text = Regex.Replace(text, @"\+(\s*)$", "||$1");              // x + '..' -> x || '..'
                        }
                        if (i > 0 && tokens[i - 1].Kind == Kind.Literal)
                            text = Regex.Replace(text, @"^(\s*)\+", "$1||");              // '..' + x -> '..' || x
                        break;
                    case Kind.Identifier:
                        if (text.Equals("[dbo]", StringComparison.OrdinalIgnoreCase) && i + 1 < tokens.Count && tokens[i + 1].Text.StartsWith("."))
                        {
                            tokens[i + 1] = new Token(Kind.Code, tokens[i + 1].Text.Substring(1));
                            text = "";
                        }
                        break;
                }
                output.Append(text);
            }
            return RewriteConvertAndAlias(RewriteTop(output.ToString()));
        }

        /// <summary>
        /// 字符串类型的 CAST（SQL Server 中其旁的 + 为字符串连接）：CAST(表达式 AS [n][var]char[(n)])，表达式中可有两层括号
        /// </summary>
        private const string StringCast = @"\bCAST\s*\((?:[^()]|\((?:[^()]|\([^()]*\))*\))*?\bAS\s+n?(?:var)?char\s*(?:\(\s*\d+\s*\))?\s*\)";

        private static string RewriteCode(string code, bool master)
        {
            // SQLite's changes() counts only rows changed by the last INSERT, UPDATE or DELETE; a
            // SELECT does not set it, as it would set @@ROWCOUNT in SQL Server.
            code = Regex.Replace(code, @"@@ROWCOUNT", "changes()", Options);   // 存储过程文件中上一条语句影响的行数
            code = Regex.Replace(code, @"\bwith\s*\(\s*nolock\s*\)", "", Options);
            code = Regex.Replace(code, @"\b(?:big)?int\s+IDENTITY\s*\(\s*\d+\s*,\s*\d+\s*\)(?:\s+NOT\s+NULL)?\s+PRIMARY\s+KEY", "INTEGER PRIMARY KEY AUTOINCREMENT", Options);
            code = Regex.Replace(code, @"\(\s*max\s*\)", "", Options);
            // The default becomes local-time text from SQLite's datetime(), not a SQL Server
            // datetime value.
            code = Regex.Replace(code, @"\bDEFAULT\s*\(\s*getdate\s*\(\s*\)\s*\)", "DEFAULT (datetime('now','localtime'))", Options);
            code = Regex.Replace(code, @"@@IDENTITY|\bSCOPE_IDENTITY\s*\(\s*\)", "last_insert_rowid()", Options);
            code = Regex.Replace(code, @"\bdbo\.", "", Options);
            code = Regex.Replace(code, @"\bdelete\s+(?!from\b)(?=\w+\s+where\b)", "delete from ", Options);    // DELETE 表 WHERE
            code = Regex.Replace(code, @"\b(update\s+(\w+)\s+set\b[\s\S]*?\bfrom\s+)\2\s*,\s*", "$1", Options);   // UPDATE 表 SET .. FROM 表, (..) 别名
            code = Regex.Replace(code, @"\bISNULL\s*\(", "IFNULL(", Options);
            code = Regex.Replace(code, @"\bCONVERT\s*\(\s*n?(?:var)?char\s*\(\s*(\d+)\s*\)\s*,", "CONVERT($1 COLLATE RTRIM,", Options);   // CONVERT(char(n), x, 样式) -> CONVERT(n, x, 样式)，比较时同 SQL Server 不计尾部空格
            code = Regex.Replace(code, @"(?<=[^;\s])([ \t]*\r?\n\s*)(?=(?:update|insert|delete)\s)", ";$1", Options);   // 换行分隔、无 ; 的一批语句
            code = Regex.Replace(code, @"(?<=[^;\s])(\s+)(?=delete\s+from\s+\w+\s+where\b)", ";$1", Options);   // 空格分隔、无 ; 的 DELETE
            if (master)
                code = Regex.Replace(code, @"\bmaster\s*\.\s*\.?", "", Options);
            return code;
        }

        private static readonly Regex Top = new Regex(@"\bselect\s+(distinct\s+)?top\s*(?:\(\s*(\d+)\s*\)|(\d+))\s*", Options);

        /// <summary>
        /// select top n ... -> select * from (select ... limit n)（范围到所在括号、语句或 union 的末尾）
        /// </summary>
        private static string RewriteTop(string sql)
        {
            while (true)
            {
                bool[] code = CodeMask(sql);
                Match m = Top.Match(sql);
                while (m.Success && !code[m.Index])
                    m = m.NextMatch();
                if (!m.Success)
                    return sql;
                string count = m.Groups[2].Success ? m.Groups[2].Value : m.Groups[3].Value;
                int end = m.Index + m.Length, depth = 0;
                for (; end < sql.Length; end++)
                {
                    if (!code[end]) continue;
                    char c = sql[end];
                    if (c == '(') depth++;
                    else if (c == ')' && --depth < 0) break;
                    else if (c == ';' && depth == 0) break;
                    else if (depth == 0 && (end == 0 || !char.IsLetterOrDigit(sql[end - 1])) && SetOperator.IsMatch(sql.Substring(end, Math.Min(10, sql.Length - end))))
                        break;
                }
                string body = sql.Substring(m.Index + m.Length, end - m.Index - m.Length).TrimEnd();
                sql = sql.Substring(0, m.Index) + "select * from (select " + m.Groups[1].Value + body + " limit " + count + ") " + sql.Substring(end);
            }
        }

        private static readonly Regex SetOperator = new Regex(@"^(union|except|intersect)\b", Options);

        private const string Literal = @"'(?:[^']|'')*'", Inner = @"(?:'(?:[^']|'')*'|[^'()])*";
        private static readonly Regex IfNotExists = new Regex(@"\bIF\s+NOT\s+EXISTS\s*\((?<s>" + Inner + @")\)\s*BEGIN\s+(?<ins>INSERT\s+INTO\s+[\w\[\].]+\s*\(" + Inner + @"\))\s*VALUES\s*\((?<v>" + Inner
            + @")\)\s*END\s+ELSE\s+BEGIN\s+(?<upd>UPDATE\s(?:" + Literal + @"|[^'])*?)\s*\bEND\b", Options);

        /// <summary>
        /// IF NOT EXISTS (查询) BEGIN INSERT .. VALUES (..) END ELSE BEGIN UPDATE .. END -> UPDATE .. AND EXISTS (查询); INSERT .. SELECT .. WHERE NOT EXISTS (查询)
        /// </summary>
        private static string Upsert(Match m)
        {
            string update = m.Groups["upd"].Value, exists = "EXISTS (" + m.Groups["s"].Value + ")";
            update += Regex.IsMatch(update, @"\bwhere\b", Options) ? " AND " + exists : " WHERE " + exists;
            return update + "; " + m.Groups["ins"].Value + " SELECT " + m.Groups["v"].Value + " WHERE NOT " + exists + ";";
        }

        private static readonly Regex ConvertCall = new Regex(@"\bconvert\s*\(\s*([a-z]\w*)\s*(?:\(\s*\d+(?:\s*,\s*\d+)?\s*\))?\s*,", Options);
        private static readonly Regex AliasAssign = new Regex(@"(?<=(?:,|\bselect)\s*)'(\w+)'\s*=(?!=)", Options);

        /// <summary>
        /// CONVERT(类型, 表达式) -> CAST(表达式 AS 类型)（decimal 等数值类型为 REAL，除法不取整）；select 列表中的 '别名'=表达式 -> 表达式 AS 别名
        /// </summary>
        private static string RewriteConvertAndAlias(string sql)
        {
            for (Match m = Next(ConvertCall, sql, 0); m.Success; m = Next(ConvertCall, sql, 0))
            {
                int end = ExpressionEnd(sql, m.Index + m.Length, false);
                string type = Regex.IsMatch(m.Groups[1].Value, "^(decimal|numeric|float|real|money)$", Options) ? "REAL" : m.Groups[1].Value;
                sql = sql.Substring(0, m.Index) + "CAST(" + sql.Substring(m.Index + m.Length, end - m.Index - m.Length) + " AS " + type + sql.Substring(end);
            }
            for (Match m = Next(AliasAssign, sql, -1); m.Success; m = Next(AliasAssign, sql, -1))
            {
                int end = ExpressionEnd(sql, m.Index + m.Length, true);
                sql = sql.Substring(0, m.Index) + sql.Substring(m.Index + m.Length, end - m.Index - m.Length) + " AS " + m.Groups[1].Value + " " + sql.Substring(end);
            }
            return sql;
        }

        /// <summary>
        /// 第一个位于代码中的匹配（offset 为 -1 时匹配从字符串常量的引号开始，查看其前一个字符）
        /// </summary>
        private static Match Next(Regex regex, string sql, int offset)
        {
            bool[] code = CodeMask(sql);
            Match m = regex.Match(sql);
            while (m.Success && !code[m.Index + offset])
                m = m.NextMatch();
            return m;
        }

        /// <summary>
        /// 表达式的结束位置：同层的 )，或（list 为真时）同层的逗号、from
        /// </summary>
        private static int ExpressionEnd(string sql, int start, bool list)
        {
            bool[] code = CodeMask(sql);
            int depth = 0, i = start;
            for (; i < sql.Length; i++)
            {
                if (!code[i]) continue;
                if (sql[i] == '(') depth++;
                else if (sql[i] == ')' && --depth < 0) break;
                else if (list && depth == 0 && (sql[i] == ',' || Regex.IsMatch(sql.Substring(i, Math.Min(5, sql.Length - i)), @"^from\b", Options) && !char.IsLetterOrDigit(sql[i - 1]))) break;
            }
            return i;
        }

        private enum Kind { Code, Literal, Identifier, Comment }

        private struct Token
        {
            public readonly Kind Kind;
            public readonly string Text;
            public Token(Kind kind, string text) { Kind = kind; Text = text; }
        }

        /// <summary>
        /// 切分为代码、字符串常量、[标识符]、注释
        /// </summary>
        private static List<Token> Split(string sql)
        {
            var tokens = new List<Token>();
            int start = 0, i = 0;
            Action<int, Kind, int> flush = (from, kind, to) => { if (to > from) tokens.Add(new Token(kind, sql.Substring(from, to - from))); };
            while (i < sql.Length)
            {
                char c = sql[i];
                int end = -1;
                Kind kind = Kind.Code;
                if (c == '\'')
                {
                    end = i + 1;
                    while (end < sql.Length && !(sql[end] == '\'' && (end + 1 >= sql.Length || sql[end + 1] != '\''))) end += sql[end] == '\'' ? 2 : 1;
                    end = Math.Min(end + 1, sql.Length);
                    kind = Kind.Literal;
                }
                else if (c == '[')
                {
                    end = sql.IndexOf(']', i);
                    end = end < 0 ? sql.Length : end + 1;
                    kind = Kind.Identifier;
                }
                else if (c == '-' && i + 1 < sql.Length && sql[i + 1] == '-')
                {
                    end = sql.IndexOf('\n', i);
                    end = end < 0 ? sql.Length : end;
                    kind = Kind.Comment;
                }
                else if (c == '/' && i + 1 < sql.Length && sql[i + 1] == '*')
                {
                    end = sql.IndexOf("*/", i + 2, StringComparison.Ordinal);
                    end = end < 0 ? sql.Length : end + 2;
                    kind = Kind.Comment;
                }
                if (end < 0) { i++; continue; }
                flush(start, Kind.Code, i);
                flush(i, kind, end);
                start = i = end;
            }
            flush(start, Kind.Code, sql.Length);
            return tokens;
        }

        private static bool[] CodeMask(string sql)
        {
            var mask = new bool[sql.Length + 1];
            int pos = 0;
            foreach (Token t in Split(sql))
            {
                for (int k = 0; k < t.Text.Length; k++) mask[pos + k] = t.Kind == Kind.Code;
                pos += t.Text.Length;
            }
            return mask;
        }

        // ---------------------------------- master 数据库 ----------------------------------

        private static readonly Regex CreateDatabase = new Regex(@"\bcreate\s+database\s*\[?([^\]\s;]+)\]?", Options);
        private static readonly Regex DropDatabase = new Regex(@"\bdrop\s+database\s*\[?([^\]\s;]+)\]?", Options);

        /// <summary>
        /// master 库的内存表 sysdatabases：App_Data 下每个数据库文件一行；sysservers：本机服务器；sysprocesses：没有服务器进程（空）
        /// </summary>
        internal static void FillMaster(SQLiteConnection master)
        {
            var sql = new StringBuilder("create table sysdatabases(dbid int, name nvarchar(128), filename nvarchar(260));");
            sql.Append("create table sysservers(srvid int, srvname nvarchar(128), srvproduct nvarchar(128)); insert into sysservers values(0, '(local)', 'SQL Server');");
            // sysprocesses stays empty, so any query for connections to a database finds none.
            sql.Append("create table sysprocesses(spid int, dbid int);");
            sql.Append("insert into sysdatabases values(1, 'master', '');");
            // User databases start at dbid 5, as in SQL Server, where 1 to 4 are master, tempdb,
            // model and msdb; of those four, only master is listed here.
            int id = 5;
            if (Directory.Exists(SqlServerConnection.DataDirectory))
                foreach (string file in Directory.GetFiles(SqlServerConnection.DataDirectory, "*.db"))
                    sql.AppendFormat("insert into sysdatabases values({0}, '{1}', '{2}');", id++,
                        Path.GetFileNameWithoutExtension(file).Replace("'", "''"), file.Replace("'", "''"));
            using (var cmd = new SQLiteCommand(sql.ToString(), master))
                cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// 在 master 库上执行 create database / drop database，返回是否已处理
        /// </summary>
        internal static bool ExecuteMaster(SqlServerConnection connection, string sql, DbParameterCollection parameters, ref int affected)
        {
            if (connection == null || !connection.IsMaster || sql == null)
                return false;
            Match create = CreateDatabase.Match(sql);
            if (create.Success)
            {
                string file = SqlServerConnection.DatabaseFile(create.Groups[1].Value);
                if (File.Exists(file))
                    throw new SqlServerException("数据库 '" + create.Groups[1].Value + "' 已存在。请选择其他数据库名称。");
                Directory.CreateDirectory(SqlServerConnection.DataDirectory);
                // This creates an empty SQLite file; anything after the database name, such as
                // file specifications, is not applied.
                SQLiteConnection.CreateFile(file);
                affected = -1;
                return true;
            }
            Match drop = DropDatabase.Match(sql);
            if (drop.Success)
            {
                string file = SqlServerConnection.DatabaseFile(drop.Groups[1].Value);
                // As in SQL Server, a missing database is an error unless IF EXISTS is given; here
                // that check is a text search anywhere in the statement.
                if (!File.Exists(file) && !Regex.IsMatch(sql, @"\bif\s+exists", Options))
                    throw new SqlServerException("无法删除数据库 '" + drop.Groups[1].Value + "'，因为该数据库不存在。");
                // Pools are cleared first so that no pooled connection holds the file open when it
                // is deleted.
                SQLiteConnection.ClearAllPools();
                File.Delete(file);
                affected = -1;
                return true;
            }
            return false;
        }
    }
}
