// SQL Server 替代（stubs/SqlServer）：命令、参数集合与数据读取器。
// 命令接受项目的 System.Data.SqlClient.SqlParameter（执行时复制为 SQLite 参数；表值参数建为同名临时表，输出参数取过程最后一条 SELECT 的同名列），
// 并把项目自己的 T-SQL 改写为 SQLite 语法；
// 读取器按 SQL Server 的习惯返回值类型（表达式列的 count(*) 为 int，sum 等小数为 decimal）。
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.Linq;

namespace stubs.SqlServer
{
    public class SqlServerCommand : DbCommand
    {
        private readonly SQLiteCommand inner;
        private readonly SqlServerParameterCollection parameters = new SqlServerParameterCollection();
        private SqlServerConnection connection;
        private SqlServerTransaction transaction;

        /// <summary>
        /// EF 生成的命令已是 SQLite 语法，不再改写
        /// </summary>
        private readonly bool generated;

        public SqlServerCommand()
        {
            inner = new SQLiteCommand();
            CommandType = CommandType.Text;
        }

        internal SqlServerCommand(SQLiteCommand generatedCommand)
        {
            inner = generatedCommand;
            generated = true;
            CommandText = generatedCommand.CommandText;
            CommandType = generatedCommand.CommandType;
            foreach (SQLiteParameter p in generatedCommand.Parameters)
                parameters.Add(p);
        }

        public override string CommandText { get; set; }
        /// <summary>
        /// This starts at 0, not at SqlCommand's 30 seconds; Prepared hands it to SQLite only when
        /// it is positive, so otherwise SQLite's own timeout stays.
        /// </summary>
        public override int CommandTimeout { get; set; }
        public override CommandType CommandType { get; set; }
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; }

        protected override DbConnection DbConnection
        {
            get { return connection; }
            set { connection = (SqlServerConnection)value; }
        }

        protected override DbTransaction DbTransaction
        {
            get { return transaction; }
            set { transaction = (SqlServerTransaction)value; }
        }

        protected override DbParameterCollection DbParameterCollection
        {
            get { return parameters; }
        }

        /// <summary>
        /// This creates a SQLiteParameter, not the SqlParameter that SqlCommand.CreateParameter
        /// gives.
        /// </summary>
        protected override DbParameter CreateDbParameter()
        {
            return new SQLiteParameter();
        }

        public override void Cancel() { inner.Cancel(); }

        /// <summary>
        /// This does nothing, unlike SqlCommand.Prepare; each execution goes through Prepared
        /// instead.
        /// </summary>
        public override void Prepare() { }

        public override int ExecuteNonQuery()
        {
            int affected = 0;
            if (TSql.ExecuteMaster(connection, CommandText, parameters, ref affected))
                return affected;
            SQLiteCommand command = Prepared();
            foreach (DbParameter p in parameters)
                if (p.Value is DataTable)
                    FillTable(p.ParameterName.TrimStart('@'), (DataTable)p.Value);
            var outputs = parameters.Cast<DbParameter>().Where(p => p.Direction == ParameterDirection.Output || p.Direction == ParameterDirection.InputOutput).ToList();
            if (outputs.Count == 0)
                return command.ExecuteNonQuery();
            // 存储过程的输出参数：取过程最后一条 SELECT 的同名列
            using (SQLiteDataReader reader = command.ExecuteReader())
            {
                do
                {
                    if (reader.FieldCount > 0 && reader.Read())
                        foreach (DbParameter p in outputs)
                            p.Value = reader[p.ParameterName.TrimStart('@')];
                } while (reader.NextResult());
                return reader.RecordsAffected;
            }
        }

        /// <summary>
        /// 表值参数：建为与参数同名（去掉 @）的临时表并填入各行，供存储过程文件引用
        /// </summary>
        private void FillTable(string name, DataTable table)
        {
            var columns = table.Columns.Cast<DataColumn>().Select(c => "[" + c.ColumnName + "]").ToList();
            using (var cmd = new SQLiteCommand("DROP TABLE IF EXISTS temp.[" + name + "]; CREATE TEMP TABLE [" + name + "] (" + string.Join(", ", columns) + ")", connection.Inner))
                cmd.ExecuteNonQuery();
            string insert = "INSERT INTO temp.[" + name + "] VALUES (" + string.Join(", ", columns.Select((c, i) => "@p" + i)) + ")";
            foreach (DataRow row in table.Rows)
                using (var cmd = new SQLiteCommand(insert, connection.Inner))
                {
                    for (int i = 0; i < columns.Count; i++)
                        cmd.Parameters.AddWithValue("@p" + i, row[i]);
                    cmd.ExecuteNonQuery();
                }
        }

        public override object ExecuteScalar()
        {
            using (DbDataReader reader = ExecuteDbDataReader(CommandBehavior.Default))
            {
                return reader.Read() && reader.FieldCount > 0 ? reader.GetValue(0) : null;
            }
        }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            return new SqlServerDataReader(Prepared().ExecuteReader(behavior));
        }

        /// <summary>
        /// 把文本、参数、连接和事务交给内部的 SQLite 命令
        /// </summary>
        private SQLiteCommand Prepared()
        {
            if (connection == null || connection.Inner == null)
                throw new InvalidOperationException("ExecuteReader 要求已打开且可用的连接。");
            inner.Connection = connection.Inner;
            inner.Transaction = transaction == null ? null : transaction.Inner;
            if (CommandTimeout > 0) inner.CommandTimeout = CommandTimeout;
            // The type is always Text here: a stored procedure runs as the SQL text read from its
            // file, not as a call on a server.
            inner.CommandType = CommandType.Text;
            if (generated)
                inner.CommandText = CommandText;
            else if (CommandType == CommandType.StoredProcedure)
                inner.CommandText = TSql.Rewrite(TSql.Procedure(CommandText), connection.IsMaster);
            else
                inner.CommandText = TSql.Rewrite(CommandText, connection.IsMaster);
            inner.Parameters.Clear();
            foreach (DbParameter p in parameters)
            {
                SQLiteParameter sqlite = ToSQLite(p);
                // 参数名同 SQL Server 不区分大小写：语句中各种大小写的写法都改为参数的写法
                if (!generated)
                    inner.CommandText = System.Text.RegularExpressions.Regex.Replace(inner.CommandText, System.Text.RegularExpressions.Regex.Escape(sqlite.ParameterName) + @"\b", sqlite.ParameterName, System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                inner.Parameters.Add(sqlite);
            }
            return inner;
        }

        private static SQLiteParameter ToSQLite(DbParameter p)
        {
            var sqlite = p as SQLiteParameter;
            if (sqlite != null)
                return sqlite;
            string name = p.ParameterName ?? string.Empty;
            if (name.Length > 0 && "@:$".IndexOf(name[0]) < 0)
                name = "@" + name;
            object value = p.Value;
            // A null Value is sent as DBNull, whereas SqlCommand treats a null Value as a
            // parameter that was not supplied.
            if (value == null)
                value = DBNull.Value;
            else if (value is Enum)
                value = Convert.ChangeType(value, Enum.GetUnderlyingType(value.GetType()));
            // For a parameter that is not already a SQLiteParameter, only the name and value are
            // copied; its DbType, Size and Direction are not passed to SQLite.
            return new SQLiteParameter(name, value);
        }
    }

    /// <summary>
    /// 参数集合：接受任何 DbParameter（项目使用 System.Data.SqlClient.SqlParameter）
    /// </summary>
    public class SqlServerParameterCollection : DbParameterCollection
    {
        private readonly List<DbParameter> items = new List<DbParameter>();

        public override int Count { get { return items.Count; } }
        public override object SyncRoot { get { return ((ICollection)items).SyncRoot; } }

        public override int Add(object value) { items.Add((DbParameter)value); return items.Count - 1; }
        public override void AddRange(Array values) { foreach (object v in values) Add(v); }
        public override void Clear() { items.Clear(); }
        public override bool Contains(object value) { return items.Contains((DbParameter)value); }
        public override bool Contains(string value) { return IndexOf(value) >= 0; }
        public override void CopyTo(Array array, int index) { ((ICollection)items).CopyTo(array, index); }
        public override IEnumerator GetEnumerator() { return items.GetEnumerator(); }
        public override int IndexOf(object value) { return items.IndexOf((DbParameter)value); }
        public override int IndexOf(string parameterName)
        {
            string name = (parameterName ?? string.Empty).TrimStart('@', ':', '$');
            return items.FindIndex(p => string.Equals((p.ParameterName ?? string.Empty).TrimStart('@', ':', '$'), name, StringComparison.OrdinalIgnoreCase));
        }
        public override void Insert(int index, object value) { items.Insert(index, (DbParameter)value); }
        public override void Remove(object value) { items.Remove((DbParameter)value); }
        public override void RemoveAt(int index) { items.RemoveAt(index); }
        public override void RemoveAt(string parameterName) { RemoveAt(IndexOf(parameterName)); }
        protected override DbParameter GetParameter(int index) { return items[index]; }
        /// <summary>
        /// A missing name makes IndexOf return -1, so items[-1] throws ArgumentOutOfRangeException,
        /// where SqlParameterCollection throws IndexOutOfRangeException.
        /// </summary>
        protected override DbParameter GetParameter(string parameterName) { return items[IndexOf(parameterName)]; }
        protected override void SetParameter(int index, DbParameter value) { items[index] = value; }
        protected override void SetParameter(string parameterName, DbParameter value) { items[IndexOf(parameterName)] = value; }
    }

    /// <summary>
    /// 数据读取器：表达式列（不来自表的列）的整数按 int、实数按 decimal 返回，与 SQL Server 的 count(*)、sum() 一致
    /// </summary>
    public class SqlServerDataReader : DbDataReader
    {
        private readonly SQLiteDataReader inner;
        private bool[] expressions;

        public SqlServerDataReader(SQLiteDataReader inner)
        {
            this.inner = inner;
        }

        private bool IsExpression(int ordinal)
        {
            if (expressions == null)
            {
                expressions = new bool[inner.FieldCount];
                for (int i = 0; i < expressions.Length; i++)
                    expressions[i] = string.IsNullOrEmpty(inner.GetTableName(i));
            }
            return expressions[ordinal];
        }

        private static object ToSqlServer(object value)
        {
            // A long becomes int only inside the int range, so a count such as 3000000000 stays
            // long, where SQL Server's count(*) would fail with an overflow.
            if (value is long && (long)value >= int.MinValue && (long)value <= int.MaxValue)
                return (int)(long)value;
            if (value is double)
                return Convert.ToDecimal((double)value);
            return value;
        }

        public override Type GetFieldType(int ordinal)
        {
            Type type = inner.GetFieldType(ordinal);
            if (IsExpression(ordinal))
            {
                if (type == typeof(long)) return typeof(int);
                if (type == typeof(double)) return typeof(decimal);
            }
            return type;
        }

        public override object GetValue(int ordinal)
        {
            object value = inner.GetValue(ordinal);
            return IsExpression(ordinal) ? ToSqlServer(value) : value;
        }

        public override int GetValues(object[] values)
        {
            int n = Math.Min(values.Length, FieldCount);
            for (int i = 0; i < n; i++) values[i] = GetValue(i);
            return n;
        }

        public override object this[int ordinal] { get { return GetValue(ordinal); } }
        public override object this[string name] { get { return GetValue(GetOrdinal(name)); } }
        public override int Depth { get { return inner.Depth; } }
        public override int FieldCount { get { return inner.FieldCount; } }
        public override bool HasRows { get { return inner.HasRows; } }
        public override bool IsClosed { get { return inner.IsClosed; } }
        public override int RecordsAffected { get { return inner.RecordsAffected; } }
        /// <summary>
        /// These typed getters convert the value with Convert, so an integer read through
        /// GetBoolean gives a bool; SqlDataReader throws InvalidCastException on such a type
        /// mismatch.
        /// </summary>
        public override bool GetBoolean(int ordinal) { return Convert.ToBoolean(GetValue(ordinal)); }
        public override byte GetByte(int ordinal) { return Convert.ToByte(GetValue(ordinal)); }
        public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length) { return inner.GetBytes(ordinal, dataOffset, buffer, bufferOffset, length); }
        public override char GetChar(int ordinal) { return inner.GetChar(ordinal); }
        public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length) { return inner.GetChars(ordinal, dataOffset, buffer, bufferOffset, length); }
        public override string GetDataTypeName(int ordinal) { return inner.GetDataTypeName(ordinal); }
        public override DateTime GetDateTime(int ordinal) { return inner.GetDateTime(ordinal); }
        public override decimal GetDecimal(int ordinal) { return Convert.ToDecimal(GetValue(ordinal)); }
        public override double GetDouble(int ordinal) { return Convert.ToDouble(GetValue(ordinal)); }
        public override float GetFloat(int ordinal) { return Convert.ToSingle(GetValue(ordinal)); }
        public override Guid GetGuid(int ordinal) { return inner.GetGuid(ordinal); }
        public override short GetInt16(int ordinal) { return Convert.ToInt16(GetValue(ordinal)); }
        public override int GetInt32(int ordinal) { return Convert.ToInt32(GetValue(ordinal)); }
        public override long GetInt64(int ordinal) { return Convert.ToInt64(GetValue(ordinal)); }
        public override string GetName(int ordinal) { return inner.GetName(ordinal); }
        public override int GetOrdinal(string name)   // 同 SqlDataReader：没有该列时抛出 IndexOutOfRangeException（EF 据此跳过结果中没有的属性）
        {
            int ordinal = inner.GetOrdinal(name);
            if (ordinal < 0) throw new IndexOutOfRangeException(name);
            return ordinal;
        }
        public override string GetString(int ordinal) { return inner.GetString(ordinal); }
        public override bool IsDBNull(int ordinal) { return inner.IsDBNull(ordinal); }
        public override bool NextResult() { expressions = null; return inner.NextResult(); }
        public override bool Read() { return inner.Read(); }
        public override DataTable GetSchemaTable()
        {
            DataTable schema = inner.GetSchemaTable();
            if (schema != null && schema.Columns.Contains("DataType"))
            {
                schema.Columns["DataType"].ReadOnly = false;
                for (int i = 0; i < schema.Rows.Count && i < FieldCount; i++)
                    schema.Rows[i]["DataType"] = GetFieldType(i);
            }
            return schema;
        }
        public override IEnumerator GetEnumerator() { return new DbEnumerator(this); }
        public override void Close() { inner.Close(); }

        protected override void Dispose(bool disposing)
        {
            if (disposing) inner.Dispose();
            base.Dispose(disposing);
        }
    }
}
