/*
 * Wraps one SqlConnection and a single reused SqlCommand to run SQL Server queries. Failures are
 * reported through return values, ExecResult, LastException and the DatabaseException event rather
 * than by throwing. Every Exec method writes its text into that shared command, and the data
 * adapter uses the same command as its SelectCommand. As a result, Parameters, CommandType and any
 * running transaction carry over to whichever call comes next. The usual order is Open, optionally
 * BeginTrans, the Exec calls, then CommitTrans or RollbackTrans, then Close or Dispose. Every
 * error goes through SavingDatabaseException, and the error count it keeps decides whether
 * CommitTrans commits or rolls back.
 */
namespace RalroZo.FilesNet.Data
{
    #region Using Directives

    using System;
    using System.Data;
    using System.Data.SqlClient;
    using System.ComponentModel;
    using System.Data.Common;

    #endregion

    /// <summary>
    /// SQL Server 数据库上下文
    /// </summary>
    /// <example>
    ///   <code>
    /// // 创建数据库操作对象
    /// SqlExec dbContext = new SqlExec("Server=localhost;Database=Northwind;Trusted_Connection=yes");                 
    /// // 打开数据库
    /// dbContext.Open();
    /// // 提交只读查询
    /// dbContext.ExecDataSet("SELECT * FROM Order Details WHERE Quantity &lt; 10",dataSet,"LowOrdr");
    /// // 关闭数据库
    /// dbContext.Close();
    /// // 对查询结果进行操作
    /// dataGrid1.DataSource = dataSet.Tables["LowOrdr"].DefaultView;
    /// dataGrid1.DataBind();
    /// </code>
    /// </example> 
	/// <exclude />
	public sealed class SqlExec : IDatabaseExec, IDisposable
	{
		#region 字段

		//数据库连接对象
		private SqlConnection connection;

		//执行命令对象
		private SqlCommand command = null;

		//是否需要释放数据库连接对象
		private bool autoClose;
                        
		//数据库连接串
		private String connectionString;

        //数据库适配器
        private SqlDataAdapter dataAdapter = null;

        //数据库事务对象
        private SqlTransaction transaction = null;

		//是否已经开始transaction
		private bool transactionStarted = false;
		/// <summary>
		/// 上次执行是否成功
		/// </summary>
		private bool execResult = true;

		//transaction执行中的错误数
		private int dbTransactionErrors = 0;

		//数据库连接出错信息
		private Exception lastException;

		//数据库访问次数
		private int queryTimes = 0;

		/// <summary>
		/// 类本身的版本号
		/// </summary>
		private readonly String version = "1.1.5052.60208";

		//DatabaseException 事件
		private DatabaseExecExceptionEventHandler databaseException;

		#endregion

		#region 构造方法

		/// <summary>
		/// Starts with an empty connection string, so ConnectionString must be set before Open.
		/// autoClose is true, so this instance owns the connection: Close closes it and Dispose
		/// disposes it.
		/// </summary>
		public SqlExec()
		{
			connectionString = "";
			connection = new SqlConnection();
			autoClose = true;
			command = connection.CreateCommand();
		}

		/// <summary>
		/// The connection is built from the given string and owned by this instance, like the
		/// parameterless form.
		/// </summary>
		public SqlExec(string connectionString)
		{
			this.connectionString = connectionString;
			connection = new SqlConnection(this.connectionString);
			autoClose = true;
			command = connection.CreateCommand();
		}

		/// <summary>
		/// Wraps a connection supplied by the caller. Because autoClose is false, Close leaves it
		/// open and Dispose does not dispose it. Its connection string is copied only so that
		/// ConnectionString can read it back.
		/// </summary>
		public SqlExec(SqlConnection connection)
		{
			this.connectionString = connection.ConnectionString;
			this.connection = connection;
			autoClose = false;
			command = this.connection.CreateCommand();
		}

        /// <summary>
        /// 析构方法
        /// </summary>
        ~SqlExec()
        {
            // Dispose(false) releases nothing. Only an explicit Dispose closes the connection and
            // frees the command and the adapter.
            Dispose(false);
        }

		#endregion

        #region 属性

        /// <summary>
        /// The value is stored on the shared command, so setting StoredProcedure affects every
        /// later Exec call until it is changed back.
        /// </summary>
        public CommandType CommandType
        {
            get
            {
                return command.CommandType;
            }
            set
            {
                command.CommandType = value;
            }
        }

        public string ConnectionString
        {
            get
            {
                return connectionString;
            }

            // Checking Opened first also closes a broken connection, so a broken connection still
            // accepts a new string.
            set
            {
                if (Opened)
                {
                    throw new DBConnectionStringPropertyReadOnlyException("数据库连接已打开的情况下，ConnectionString属性只读");
                }
                // Both the field and the live connection are assigned, so the getter always
                // matches the string the connection will use.
                connection.ConnectionString = connectionString = value;
            }
        }

        /// <summary>
        /// 数据库连接对象
        /// </summary>
        public SqlConnection Connection
        {
            get
            {
                return connection;
            }
        }

        IDbConnection IDatabaseExec.Connection
        {
            get
            {
                return Connection;
            }
        }

        /// <summary>
        /// 数据库适配器
        /// </summary>
        public SqlDataAdapter DataAdapter
        {
            get
            {
                // Created on first use. The Exec methods create it the same way and point its
                // SelectCommand at the shared command, so a caller who configures it early gets
                // the instance those methods use.
                if (dataAdapter == null)
                {
                    dataAdapter = new SqlDataAdapter();
                }
                return dataAdapter;
            }
        }

        DbDataAdapter IDatabaseExec.DataAdapter
        {
            get
            {
                return DataAdapter;
            }
        }

        /// <summary>
        /// 上次执行是否成功
        /// </summary>
        /// <value>上次执行是否成功</value>
        public bool ExecResult
        {
            get
            {
                // Only the Exec methods set this. Open, Close and the transaction calls leave it
                // unchanged.
                return execResult;
            }
        }

        /// <summary>
        /// 最近一次提交的命令
        /// </summary>
        /// <value>最近一次提交的命令</value>
        public string LastCommandText
        {
            get
            {
                // Read back from the shared command, so it shows the text of the most recent Exec
                // call even when that call failed.
                return command.CommandText;
            }
        }

        /// <summary>
        /// 上次的异常对象
        /// </summary>
        /// <value>上次的异常对象</value>
        public Exception LastException
        {
            get
            {
                // Never cleared by a later success, so it may describe an older failure than the
                // last call.
                return lastException;
            }
        }

        /// <summary>
        /// 数据库连接是否已经打开
        /// </summary>
        /// <returns>如果数据库连接已经打开则返回<code>true</code>，否则返回 <code>false</code> </returns>
        public bool Opened
        {
            get
            {
                // Bit test on the state flags. A broken connection is closed here so that a later
                // Open can reopen it; any error from that Close is ignored and the property
                // reports false.
                if ((connection.State & ConnectionState.Broken) == ConnectionState.Broken)
                {
                    try
                    {
                        connection.Close();
                    }
                    catch { };

                    return false;
                }
                else
                {
                    return (connection.State & ConnectionState.Open) == ConnectionState.Open;
                }
            }
        }

        /// <summary>
        /// 命令的参数
        /// </summary>
        public SqlParameterCollection Parameters
        {
            get
            {
                return command.Parameters;
            }
        }

        IDataParameterCollection IDatabaseExec.Parameters
        {
            get
            {
                return Parameters;
            }
        }

        /// <summary>
        /// 数据库访问次数
        /// </summary>
        public int QueryTimes
        {
            get
            {
                return queryTimes;
            }
        }

        /// <summary>
        /// Transaction执行中的错误个数
        /// </summary>
        /// <value>Transaction执行中的错误个数</value>
        public int TransactionErrorCount
        {
            get
            {
                // -1 means no transaction is running, which keeps it distinct from a running
                // transaction with zero errors.
                if (!transactionStarted)
                {
                    return -1;
                }
                else
                {
                    return dbTransactionErrors;
                }
            }
        }

        /// <summary>
        /// 类本身的版本号
        /// </summary>
        /// <value>类本身的版本号</value>
        public String Version
        {
            get
            {
                return version;
            }
        }

        #endregion

        #region 方法

        /// <summary>
        /// 开始一个Transaction
        /// </summary>
        /// <returns>
        /// 如果已经开始一个Transaction返回<code>false</code> ，否则返回<code>true</code> 
        /// </returns>
        public bool BeginTrans()
        {
            // A second BeginTrans returns false and leaves the running transaction untouched.
            if (transactionStarted)
            {
                return false;
            }
            try
            {
                // SqlConnection.BeginTransaction throws on a closed connection. That failure is
                // caught below, so Open must come first.
                transaction = connection.BeginTransaction();
                // SqlClient requires a command on a connection with a pending transaction to carry
                // that transaction. Setting it here enlists every later Exec call, including
                // adapter fills.
                command.Transaction = transaction;
                // SavingDatabaseException counts errors even outside a transaction, so the count
                // is reset here to cover only this transaction.
                dbTransactionErrors = 0;
                transactionStarted = true;
                return true;
            }
            catch (Exception e)
            {
            	// The failure is recorded, but transactionStarted stays false, so
            	// TransactionErrorCount still returns -1.
            	SavingDatabaseException(e);
                return false;
            }

        }

        /// <summary>
        /// 关闭数据库连接
        /// </summary>
        public bool Close()
        {
            // result ends up inverted. The method returns true only when the connection was seen
            // as open and no exception occurred; an already closed connection returns false.
            Boolean result = true;

            if (Opened)
            {
                try
                {
                    // With a caller-supplied connection (autoClose false) nothing is closed, yet
                    // the method still reports success and resets the query counter.
                    if (autoClose && ((connection.State & ConnectionState.Open) == ConnectionState.Open))
                    {
                        connection.Close();
                    }
                    result = false;
                }
                catch (Exception e)
                {
                   SavingDatabaseException(e);
                }

                // The counter is reset only on this branch, that is, only when the connection was
                // seen as open.
                queryTimes = 0;//每次关闭数据连接就将查询计数重置

            }

            return !result;

        }

        /// <summary>
        /// 将 Transaction 提交 
        /// </summary>
        /// <returns>
        /// 如果没有出错则返回<code>true</code> 
        /// </returns>
        public bool CommitTrans()
        {
            bool result = false;

            if (transactionStarted)
            {
                // Any recorded error since BeginTrans turns the commit into a rollback and returns
                // false. For example, one failed ExecNoneQuery sets dbTransactionErrors to 1, so
                // the transaction is rolled back.
                if (dbTransactionErrors > 0)
                {
                    RollbackTrans();
                }
                else
                {
                    try
                    {
                        transaction.Commit();
                        result = true;
                    }
                    catch (Exception e)
                    {
                        SavingDatabaseException(e);
                    }
                }
                // Cleared even after a failed commit, so later commands run outside any
                // transaction and BeginTrans can start a new one. After RollbackTrans this repeats
                // what it already did.
                command.Transaction = null;
                transactionStarted = false;

            }

            return result;

        }

		#endregion

        #region Dispose

        /// <summary>
        /// 自动释放数据库连接
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // All cleanup has already run, so the finalizer, which would only call Dispose(false),
            // is skipped.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// 释放数据库连接.
        /// </summary>
        /// <param name="disposing">
        /// <list type="bullet">
        /// <item>
        /// 如果是手动释放则为<see langword="true"/>
        /// </item>
        /// <item>
        /// 如果是析构并操作释放管理对象则为<see langword="false"/>
        /// </item>
        /// </list>
        /// </param>
        /// <remarks>该方法是释放连接的核心算法。</remarks>
        void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Close comes first so an owned connection is closed before it is disposed.
                this.Close();
                if (autoClose)
                {
                    // A caller-supplied connection is left to the caller.
                    this.connection.Dispose();
                }
                // The command is created in every constructor, so it is always disposed. The
                // adapter exists only if some call created it.
                this.command.Dispose();

                if (dataAdapter != null)
                {
                    dataAdapter.Dispose();
                }
            }
            // no unmanaged resources to release
        }

        #endregion

        #region ExecDataSet(重载)

        /// <summary>
        /// These lower-case Dataset overloads only forward to ExecDataSet and are hidden from
        /// editor member lists.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public DataSet ExecDataset(string commandText)
        {
            return ExecDataSet(commandText);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public Boolean ExecDataset(string commandText, DataSet dataSet)
        {
            return ExecDataSet(commandText, dataSet);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public Boolean ExecDataset(string commandText, DataSet dataSet, string tableName)
        {
            return ExecDataSet(commandText, dataSet, tableName);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool ExecDataset(string commandText, out DataSet dataSet, string tableName)
        {
            return ExecDataSet(commandText, out dataSet, tableName);
        }

        /// <summary>
        /// 执行查询，将返回的数据记入一个新的数据集。
        /// </summary>
        /// <param name="commandText">要执行的查询语句</param>
        /// <returns>返回的数据集(如果执行查询出现错误则返回 <code>null</code>)</returns>
        public DataSet ExecDataSet(string commandText)
        {
            DataSet dataSet = new DataSet();
            // On failure the partly filled DataSet is disposed and null is returned, so callers
            // test for null.
            if (!ExecDataSet(commandText, dataSet, null))
            {
                dataSet.Dispose();
                dataSet = null;
            }
            return dataSet;
        }

        /// <summary>
        /// 执行查询，将返回的数据记入已建立的数据集。
        /// </summary>
        /// <param name="commandText">要执行的查询语句</param>
        /// <param name="dataSet">返回数据的数据集</param>
        /// <returns>
        /// 如果没有错误则返回<code>true</code> ，否则返回 <code>false</code> 
        /// </returns>
        public bool ExecDataSet(string commandText, DataSet dataSet)
        {
            return ExecDataSet(commandText, dataSet, null);
        }

        /// <summary>
        /// 执行查询，将返回的数据记入已建立的数据集。
        /// </summary>
        /// <param name="commandText">要执行的查询语句</param>
        /// <param name="dataSet">返回数据的数据集</param>
        /// <param name="tableName">返回数据的键值</param>
        /// <returns>
        /// 如果没有错误则返回<code>true</code> ，否则返回 <code>false</code> 
        /// </returns>
        public bool ExecDataSet(string commandText, DataSet dataSet, string tableName)
        {
            // The shared command keeps its Parameters, CommandType and Transaction from earlier
            // calls, and they apply to this query.
            command.CommandText = commandText;
			if (dataAdapter == null)
			{
				dataAdapter = new SqlDataAdapter();
			}
            // DbDataAdapter.Fill opens a closed connection itself and closes it again afterwards,
            // so this works without Open. Inside a transaction the connection must already be
            // open.
            dataAdapter.SelectCommand = command;
            try
            {
                // With no table name, Fill uses its default names (Table, Table1, and so on),
                // following the number of result sets.
                if (tableName == null || tableName == "")
                {
                    dataAdapter.Fill(dataSet);
                }
                else
                {
                    dataAdapter.Fill(dataSet, tableName);
                }
                execResult = true;
            }
            catch (Exception e)
            {
            	execResult = false;
            	SavingDatabaseException(e);
            }
            // Counted whether or not the query succeeded, so QueryTimes counts attempts.
            queryTimes++;
            return execResult;
        }

        /// <summary>
        /// 执行查询，将从指定记录开始共指定数量的记录返回的数据记入已建立的数据集。
        /// </summary>
        /// <param name="commandText">要执行的查询语句</param>
        /// <param name="dataSet">返回数据的数据集</param>
        /// <param name="tableName">返回数据的键值</param>
        /// <param name="startRecord">记录的起始位置</param>
        /// <param name="maxRecords">记录的数量</param>
        public bool ExecDataSet(string commandText, DataSet dataSet, string tableName, int startRecord, int maxRecords)
        {
            command.CommandText = commandText;
			if (dataAdapter == null)
			{
				dataAdapter = new SqlDataAdapter();
			}
            dataAdapter.SelectCommand = command;
            try
            {
                // Skips startRecord rows and loads at most maxRecords. For example, startRecord 20
                // and maxRecords 10 load rows 20 through 29, counting from zero.
                dataAdapter.Fill(dataSet, startRecord, maxRecords, tableName);
                execResult = true;
            }
            catch (Exception e)
            {
            	execResult = false;
            	SavingDatabaseException(e);
            }
            queryTimes++;
            return execResult;
        }

        /// <summary>
        /// 执行查询，将返回的数据记入一个新的DataSet，同时返回DataSet。
        /// </summary>
        /// <param name="commandText">要执行的查询语句</param>
        /// <param name="dataSet">返回数据的数据集</param>
        /// <param name="tableName">返回数据的键值</param>
        /// <returns>
        /// 如果没有错误则返回<code>true</code> ，否则返回 <code>false</code> 
        /// </returns>
        public bool ExecDataSet(string commandText, out DataSet dataSet, string tableName)
        {
            // The out parameter is always a new DataSet, even on failure, unlike
            // ExecDataSet(string), which returns null.
            dataSet = new DataSet();
            return ExecDataSet(commandText, dataSet, tableName);
        }

        #endregion

        #region ExecDataTable

        public DataTable ExecDataTable(string commandText)
        {
            DataTable dataTable=new DataTable();
            // Same pattern as ExecDataSet(string): a failure disposes the table and returns null.
            if(!this.ExecDataTable(commandText, dataTable))
            {
                dataTable.Dispose();
                dataTable=null;
            }
            return dataTable;
        }
        
        public bool ExecDataTable(string commandText, DataTable dataTable)
        {
            command.CommandText = commandText;
			if (dataAdapter == null)
			{
				dataAdapter = new SqlDataAdapter();
			}
            dataAdapter.SelectCommand = command;
            try
            {
                // Rows go into the given table. Fill adds any columns it lacks from the result
                // schema.
                dataAdapter.Fill(dataTable);
                execResult = true;
            }
            catch (Exception e)
            {
            	execResult = false;
            	SavingDatabaseException(e);
            }
            queryTimes++;            
            return execResult;
        }

        #endregion
        
        #region ExecNonQuery

        public int ExecNoneQuery(string commandText)
        {
            // Int32.MinValue marks failure. It cannot clash with -1, which ExecuteNonQuery returns
            // for statements that affect no rows.
            int returned = Int32.MinValue;
            command.CommandText = commandText;
            try
            {
                // Unlike the fill methods, this needs the connection already open; ExecuteNonQuery
                // throws on a closed connection, and that throw ends up as a recorded error.
                returned = command.ExecuteNonQuery();
                execResult = true;
            }
            catch (Exception e)
            {
            	execResult = false;
            	SavingDatabaseException(e);
            }
            queryTimes++;
            return returned;
        }

        #endregion

        #region ExecReader

        /// <summary>
        /// 执行查询语句并返回一个 <c>SqlDataReader</c> 对象
        /// </summary>
        /// <param name="commandText">SQL Server 查询语句</param>
        /// <returns>数据集(如果执行查询出现错误则返回 <code>null</code>)</returns>
        public SqlDataReader ExecReader(string commandText)
        {
            command.CommandText = commandText;
            SqlDataReader dataReader;
            try
            {
                // While the returned reader is open, the connection is busy with it. Unless
                // multiple active result sets are enabled, close it before the next Exec call on
                // this instance.
                dataReader = command.ExecuteReader();
                execResult = true;
            }
            catch (Exception e)
            {
            	execResult = false;
            	SavingDatabaseException(e);
            	dataReader = null;
            }
            queryTimes++;
            return dataReader;
        }

        IDataReader IDatabaseExec.ExecReader(string commandText)
        {
            return ExecReader(commandText);
        }

        #endregion
        
        /// <summary>
        /// 执行查询，并返回查询所返回的结果集中第一行的第一列。 忽略其他列或行。
        /// </summary>
        /// <param name="commandText">SQL Server 查询语句</param>
        /// <returns>返回一个对象代表错误码(如果执行查询出现错误则返回 <code>null</code>)</returns>
        public object ExecScalar(string commandText)
        {
            command.CommandText = commandText;
            object returned;
            try
            {
                // ExecuteScalar also returns null when the query yields no rows, so null alone
                // does not mean failure; check ExecResult.
                returned = command.ExecuteScalar();
                execResult = true;
            }
            catch (Exception e)
            {
            	execResult = false;
            	SavingDatabaseException(e);
            	returned = null;
            }
            queryTimes++;
            return returned;

        }

        /// <summary>
        /// 抛出DatabaseException事件
        /// </summary>
        /// <param name="e">引发的异常</param>
        private void FireDatabaseException(Exception e)
        {
            // Handlers run synchronously on the calling thread. One that throws propagates out of
            // whichever method hit the database error.
            if (databaseException != null)
            {
                databaseException(this, e);
            }
        }

        /// <summary>
        /// 打开数据库连接
        /// </summary>
        /// <returns>如果没有出错则返回<code>true</code> </returns>
        public bool Open()
        {
            // An open connection returns true without reopening. Opened first closes a broken
            // connection so it can be opened again here.
            if (!Opened)
            {
                bool result = false;
                try
                {
                    // An empty connection string makes Open throw. That is recorded like any other
                    // failure and returns false.
                    connection.Open();
                    result = true;
                }
                catch (Exception e)
                {
                	SavingDatabaseException(e);
                }

                return result;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// 取消对数据库的编辑操作
        /// </summary>
        public bool RollbackTrans()
        {
            bool result = false;
            if (transactionStarted)
            {
                try
                {
                    transaction.Rollback();
                    result = true;
                }
                catch (Exception e)
                {
                	SavingDatabaseException(e);
                }
                // Reset even when Rollback threw, so the instance never stays stuck in a
                // transaction state.
                command.Transaction = null;
                transactionStarted = false;
            }
            return result;
        }

        /// <summary>
        /// Records an error that occurred while accessing the database: increments the
        /// transaction error count, keeps the exception as <see cref="LastException"/> and
        /// raises the DatabaseException event. The exception is not re-thrown.
        /// </summary>
		private void SavingDatabaseException(Exception e)
		{
			// Incremented for every error, inside or outside a transaction. Only BeginTrans resets
			// it.
			dbTransactionErrors++;
			lastException = e;
			// The exception is stored before the event fires, so handlers can already read
			// LastException.
			FireDatabaseException(e);
		}

        /// <summary>
        /// 当Database出错时发生该事件.
        /// </summary>
        public event DatabaseExecExceptionEventHandler DatabaseException
		{
			// Handlers are stored in the private delegate field that FireDatabaseException
			// invokes.
			add
			{
				this.databaseException += value;
			}

			remove
			{
				this.databaseException -= value;
			}
		}
	}
}
