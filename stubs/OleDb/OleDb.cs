// Stand-in for System.Data.OleDb and the Jet provider (Files.Net on Mono).
// Mono's System.Data.OleDb throws NotImplementedException, so these classes, compiled into
// RalroZo.FilesNet.dll (a type in source wins over System.Data's: warning CS0436), hand the work
// on to Mono.Data.Sqlite. Only the members that OleDbExec and FilesDown call, plus what
// DbDataAdapter.Fill and a Repeater bound to the reader need. The connection string's
// "Data Source" names the SQLite database file; '?' parameters bind by position; Jet's
// "select top N ..." is read as SQLite's "... limit N".
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
	public sealed class OleDbConnection : DbConnection
	{
		private string _connectionString;
		internal SqliteConnection Inner;

		public OleDbConnection() : this("") {}
		public OleDbConnection(string connectionString) { _connectionString = connectionString; }

		public override string ConnectionString { get { return _connectionString; } set { _connectionString = value; } }
		public override string Database { get { return ""; } }
		public override string DataSource
		{
			get
			{
				DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
				builder.ConnectionString = _connectionString;
				object file;
				return builder.TryGetValue("Data Source", out file) ? Convert.ToString(file) : "";
			}
		}
		public override string ServerVersion { get { return Inner == null ? "" : Inner.ServerVersion; } }
		public override ConnectionState State { get { return Inner == null ? ConnectionState.Closed : Inner.State; } }

		public override void Open()
		{
			// A missing database file gives an InvalidOperationException in this stub, where the
			// real Jet provider throws an OleDbException.
			if (!System.IO.File.Exists(DataSource))
				throw new InvalidOperationException("Could not find file '" + DataSource + "'.");
			Inner = new SqliteConnection("Data Source=" + DataSource);
			Inner.Open();
		}

		public override void Close()
		{
			if (Inner != null)
			{
				Inner.Dispose();
				Inner = null;
			}
		}

		public override void ChangeDatabase(string databaseName) { throw new NotSupportedException(); }
		public new OleDbCommand CreateCommand() { return new OleDbCommand { Connection = this }; }
		protected override DbCommand CreateDbCommand() { return CreateCommand(); }
		public new OleDbTransaction BeginTransaction() { return new OleDbTransaction(this, Inner.BeginTransaction()); }
		/// <summary>
		/// The isolation level is ignored here, unlike the real OleDbConnection, which passes it on
		/// to the provider.
		/// </summary>
		protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) { return BeginTransaction(); }

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				Close();
			base.Dispose(disposing);
		}
	}

	public sealed class OleDbTransaction : DbTransaction
	{
		private readonly OleDbConnection _connection;
		internal readonly SqliteTransaction Inner;

		internal OleDbTransaction(OleDbConnection connection, SqliteTransaction inner) { _connection = connection; Inner = inner; }

		protected override DbConnection DbConnection { get { return _connection; } }
		public override IsolationLevel IsolationLevel { get { return Inner.IsolationLevel; } }
		public override void Commit() { Inner.Commit(); }
		public override void Rollback() { Inner.Rollback(); }
	}

	/// <summary>
	/// Only a name and a value: unlike the real class, this is no DbParameter, so it has no type,
	/// size or direction.
	/// </summary>
	public sealed class OleDbParameter
	{
		public OleDbParameter(string name, object value) { ParameterName = name; Value = value; }
		public string ParameterName { get; set; }
		public object Value { get; set; }
	}

	public sealed class OleDbParameterCollection : List<OleDbParameter>, IDataParameterCollection
	{
		public object this[string parameterName] { get { return this[IndexOf(parameterName)]; } set { this[IndexOf(parameterName)] = (OleDbParameter)value; } }
		public bool Contains(string parameterName) { return IndexOf(parameterName) >= 0; }
		public int IndexOf(string parameterName) { return FindIndex(p => p.ParameterName == parameterName); }
		public void RemoveAt(string parameterName) { RemoveAt(IndexOf(parameterName)); }
	}

	public sealed class OleDbCommand : DbCommand
	{
		private readonly OleDbParameterCollection _parameters = new OleDbParameterCollection();

		public override string CommandText { get; set; }
		/// <summary>
		/// The timeout is stored but never applied, and it starts at 0, where the real OleDbCommand
		/// defaults to 30 seconds.
		/// </summary>
		public override int CommandTimeout { get; set; }
		public override CommandType CommandType { get; set; }
		public override bool DesignTimeVisible { get; set; }
		public override UpdateRowSource UpdatedRowSource { get; set; }
		public new OleDbConnection Connection { get; set; }
		public new OleDbParameterCollection Parameters { get { return _parameters; } }
		public new OleDbTransaction Transaction { get; set; }

		protected override DbConnection DbConnection { get { return Connection; } set { Connection = (OleDbConnection)value; } }
		/// <summary>
		/// Throws in this stub, where the real command returns its Parameters collection.
		/// </summary>
		protected override DbParameterCollection DbParameterCollection { get { throw new NotSupportedException("OleDb stand-in: use Parameters"); } }
		protected override DbTransaction DbTransaction { get { return Transaction; } set { Transaction = (OleDbTransaction)value; } }

		//Jet 的 SQL 转为 SQLite 的 SQL，按位置绑定 '?' 参数
		private SqliteCommand CreateInner()
		{
			if (Connection == null || Connection.Inner == null)
				throw new InvalidOperationException("The connection is not open.");
			SqliteCommand cmd = Connection.Inner.CreateCommand();
			cmd.CommandText = Regex.Replace(CommandText, @"^\s*select\s+top\s+(\d+)\s+(.*)$", "select $2 limit $1", RegexOptions.IgnoreCase | RegexOptions.Singleline);
			if (Transaction != null)
				cmd.Transaction = Transaction.Inner;
			foreach (OleDbParameter p in _parameters)
				cmd.Parameters.Add(new SqliteParameter { Value = p.Value ?? DBNull.Value });
			return cmd;
		}

		public override int ExecuteNonQuery() { using (SqliteCommand cmd = CreateInner()) return cmd.ExecuteNonQuery(); }
		public override object ExecuteScalar() { using (SqliteCommand cmd = CreateInner()) return cmd.ExecuteScalar(); }
		public new OleDbDataReader ExecuteReader() { return ExecuteReader(CommandBehavior.Default); }
		public new OleDbDataReader ExecuteReader(CommandBehavior behavior) { return new OleDbDataReader(CreateInner().ExecuteReader(behavior)); }
		protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) { return ExecuteReader(behavior); }
		/// <summary>
		/// Both do nothing here, where the real command tries to cancel a running command and
		/// prepares a compiled form of it on the data source.
		/// </summary>
		public override void Cancel() {}
		public override void Prepare() {}
		/// <summary>
		/// Throws in this stub, where the real command returns a new OleDbParameter.
		/// </summary>
		protected override DbParameter CreateDbParameter() { throw new NotSupportedException(); }
	}

	public sealed class OleDbDataReader : DbDataReader
	{
		private readonly DbDataReader _inner;

		internal OleDbDataReader(DbDataReader inner) { _inner = inner; }

		public override int Depth { get { return _inner.Depth; } }
		public override int FieldCount { get { return _inner.FieldCount; } }
		public override bool HasRows { get { return _inner.HasRows; } }
		public override bool IsClosed { get { return _inner.IsClosed; } }
		public override int RecordsAffected { get { return _inner.RecordsAffected; } }
		public override object this[int ordinal] { get { return _inner[ordinal]; } }
		public override object this[string name] { get { return _inner[name]; } }
		public override bool Read() { return _inner.Read(); }
		public override bool NextResult() { return _inner.NextResult(); }
		public override void Close() { _inner.Close(); }
		public override DataTable GetSchemaTable() { return _inner.GetSchemaTable(); }
		public override IEnumerator GetEnumerator() { return new DbEnumerator(this); }
		public override string GetName(int ordinal) { return _inner.GetName(ordinal); }
		public override int GetOrdinal(string name) { return _inner.GetOrdinal(name); }
		public override string GetDataTypeName(int ordinal) { return _inner.GetDataTypeName(ordinal); }
		public override Type GetFieldType(int ordinal) { return _inner.GetFieldType(ordinal); }
		public override object GetValue(int ordinal) { return _inner.GetValue(ordinal); }
		public override int GetValues(object[] values) { return _inner.GetValues(values); }
		public override bool IsDBNull(int ordinal) { return _inner.IsDBNull(ordinal); }
		/// <summary>
		/// These typed getters convert the value with Convert, where the real reader throws
		/// InvalidCastException when the column's type does not match.
		/// </summary>
		public override bool GetBoolean(int ordinal) { return Convert.ToBoolean(GetValue(ordinal)); }
		public override byte GetByte(int ordinal) { return Convert.ToByte(GetValue(ordinal)); }
		public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length) { return _inner.GetBytes(ordinal, dataOffset, buffer, bufferOffset, length); }
		public override char GetChar(int ordinal) { return Convert.ToChar(GetValue(ordinal)); }
		public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length) { return _inner.GetChars(ordinal, dataOffset, buffer, bufferOffset, length); }
		public override DateTime GetDateTime(int ordinal) { return Convert.ToDateTime(GetValue(ordinal)); }
		public override decimal GetDecimal(int ordinal) { return Convert.ToDecimal(GetValue(ordinal)); }
		public override double GetDouble(int ordinal) { return Convert.ToDouble(GetValue(ordinal)); }
		public override float GetFloat(int ordinal) { return Convert.ToSingle(GetValue(ordinal)); }
		public override Guid GetGuid(int ordinal) { return _inner.GetGuid(ordinal); }
		public override short GetInt16(int ordinal) { return Convert.ToInt16(GetValue(ordinal)); }
		public override int GetInt32(int ordinal) { return Convert.ToInt32(GetValue(ordinal)); }
		public override long GetInt64(int ordinal) { return Convert.ToInt64(GetValue(ordinal)); }
		public override string GetString(int ordinal) { return Convert.ToString(GetValue(ordinal)); }
	}

	public sealed class OleDbDataAdapter : DbDataAdapter
	{
		public new OleDbCommand SelectCommand
		{
			get { return (OleDbCommand)((IDbDataAdapter)this).SelectCommand; }
			set { ((IDbDataAdapter)this).SelectCommand = value; }
		}
	}
}
