/*
 * Runs each data class directly against fresh database files in a per-test temporary folder.
 * OleDbExec and OdbcExec both go through the same open, close, reopen and dispose sequence, and
 * OdbcExec also goes through a nested BeginTrans.
 */
using System;
using System.IO;
using RalroZo.FilesNet.Data;
using Xunit;

namespace FilesNet.Tests
{
	/// <summary>The data classes on their own: OleDbExec through the OleDb stand-in, OdbcExec through unixODBC's SQLite driver.</summary>
	public class DataExecTests : IDisposable
	{
		/// <summary>
		/// xUnit builds a new instance for each test, so every test gets its own folder, which
		/// Dispose then removes.
		/// </summary>
		readonly string dir = Path.Combine(Path.GetTempPath(), "filesnet-data-" + Guid.NewGuid().ToString("N"));

		public DataExecTests() { Directory.CreateDirectory(dir); }
		public void Dispose() { Directory.Delete(dir, true); }

		string Db(string name)
		{
			string file = Path.Combine(dir, name);
			// Each database starts out as an empty file.
			File.WriteAllBytes(file, new byte[0]);
			return file;
		}

		[Theory]
		[InlineData("OleDbExec", "provider=microsoft.jet.oledb.4.0;Data Source=")]
		[InlineData("OdbcExec", "Driver=SQLite3;Database=")]
		public void ExecWithoutConnectionStringClosesAndTakesANewOne(string kind, string prefix)
		{
			IDatabaseExec exec = kind == "OleDbExec" ? (IDatabaseExec)new OleDbExec() : new OdbcExec();
			exec.ConnectionString = prefix + Db("a.db");
			Assert.True(exec.Open());
			Assert.True(exec.Close());
			Assert.False(exec.Opened);
			exec.ConnectionString = prefix + Db("b.db");
			Assert.True(exec.Open());
			var connection = exec.Connection;
			exec.Dispose();
			// Dispose must close the connection that was left open.
			Assert.Equal(System.Data.ConnectionState.Closed, connection.State);
		}

		[Fact]
		public void SecondBeginTransKeepsTheOpenTransactionToCommit()
		{
			string db = Db("t.db");
			using (var exec = new OdbcExec("Driver=SQLite3;Database=" + db))
			{
				Assert.True(exec.Open());
				exec.ExecNoneQuery("create table t (n integer)");
				Assert.True(exec.BeginTrans());
				Assert.Equal(1, exec.ExecNoneQuery("insert into t values (1)"));
				// A second BeginTrans returns false while a transaction is open; the commit still
				// keeps the insert, as the count through a new connection shows.
				Assert.False(exec.BeginTrans());
				Assert.True(exec.CommitTrans());
			}
			using (var exec = new OdbcExec("Driver=SQLite3;Database=" + db))
			{
				Assert.True(exec.Open());
				Assert.Equal(1L, Convert.ToInt64(exec.ExecScalar("select count(*) from t")));
			}
		}
	}
}
