using System;
using System.Web;
using System.ComponentModel;
using System.Data.Common;
using System.Data.SqlClient;
using System.Data;

namespace RalroZo.FilesNet.Data
{
	/// <summary>
	/// IDatabaseExec 接口定义
	/// </summary>
	public interface IDatabaseExec : IDisposable
	{
		#region 属性定义
		/// <summary>
		/// 获取或设置数据库的连接字符串
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Always)]
		[Description("获取或设置数据库的连接字符串")]
		[Browsable(false)]
		string ConnectionString
		{
			get;
			// Writable while Connection is read-only, so the connection string is the only way
			// through this interface to point at another database.
			set;
		}
		/// <summary>
		/// 获取数据库连接对象
		/// </summary>
		[Browsable(false)]
		[Description("获取数据库连接对象")]
		[EditorBrowsable(EditorBrowsableState.Always)]
		IDbConnection Connection
		{
			get;
		}
		/// <summary>
		/// 获取IDataAdapter对象
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Always)]
		[Description("获取IDataAdapter对象")]
		[Browsable(false)]
		DbDataAdapter DataAdapter
		{
			// Typed as DbDataAdapter rather than IDataAdapter because only the DbDataAdapter class
			// offers the Fill overloads that take startRecord and maxRecords, which is what the
			// paging ExecDataSet signature needs.
			get;
		}
		/// <summary>
		/// 指示或指定如何解释 CommandText 属性。
		/// </summary>
		[Description("指示或指定如何解释 CommandText 属性。")]
		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Always)]
		CommandType CommandType
		{
			// With StoredProcedure, CommandText is read as a procedure name rather than a
			// statement. With TableDirect, it is read as a table name. The setting has to match
			// the commandText passed to the Exec methods.
			get;
			set;
		}
		/// <summary>
		/// 获取本次连接打开后执行过的最后一次查询语句
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Always)]
		[Description("获取本次连接打开后执行过的最后一次查询语句")]
		[Browsable(false)]
		string LastCommandText
		{
			get;
		}
		/// <summary>
		/// 获取最后一次SQL语句是否成功执行
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Always)]
		[Browsable(false)]
		[Description("获取最后一次SQL语句是否成功执行")]
		bool ExecResult
		{
			// Covers only the most recent statement. A later successful call overwrites an earlier
			// failure, so read it straight after the call it refers to.
			get;
		}
		/// <summary>
		/// 获取本次连接打开后的最后一个错误信息
		/// </summary>
		[Description("获取本次连接打开后的最后一个错误信息")]
		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Always)]
		Exception LastException
		{
			// The Exec methods report failure only through their return values: null, false or
			// int.MinValue. The cause must be read here or taken from the DatabaseException event.
			get;
		}
		/// <summary>
		/// 获取当前数据库连接状态是否已打开
		/// </summary>
		[Description("获取当前数据库连接状态是否已打开")]
		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Always)]
		bool Opened
		{
			// Open() also returns true when the connection is already open, so this does not have
			// to be checked before calling it.
			get;
		}
		/// <summary>
		/// 获取执行数据库操作时使用的参数信息
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Always)]
		[Browsable(false)]
		[Description("获取执行数据库操作时使用的参数信息")]
		IDataParameterCollection Parameters
		{
			// A non-generic IList whose items are added as object. A parameter of the wrong
			// provider type is therefore not caught at compile time, only when the command runs.
			get;
		}
		/// <summary>
		/// 获取已执行SQL语句次数
		/// </summary>
		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Always)]
		[Description("获取已执行SQL语句次数")]
		int QueryTimes
		{
			get;
		}
		/// <summary>
		/// 返回当前事务处理过程中的异常数目，未启动事务时返回-1
		/// </summary>
		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Always)]
		[Description("返回当前事务处理过程中的异常数目，未启动事务时返回-1")]
		int TransactionErrorCount
		{
			// -1 is reserved for "no transaction", so 0 means a transaction is running with no
			// errors so far. Callers must test for -1 before treating the value as a count.
			get;
		}
		string Version
		{
			get;
		}
		#endregion
		#region 方法定义
		/// <summary>
		/// 启动一个事务
		/// </summary>
		/// <returns>返回的是事务是否已顺利启动，如果有错误或事务已启动，该方法返回 false</returns>
		bool BeginTrans();
		/// <summary>
		/// 调用关闭与数据源的连接
		/// </summary>
		/// <returns>如果顺利关闭则返回true，如果调用该方法前未打开过连接，或在关闭期间出现异常则返回false</returns>
		bool Close();
		/// <summary>
		/// 提交一个事务
		/// </summary>
		/// <returns>返回是否已顺利提交事务。如果提交事务出错则返回false，并且自动进行回滚操作</returns>
		bool CommitTrans();
		/// <summary>
		/// 执行查询并生成DataSet，清空此前的查询结果集（使用System.Data.DataSet类返回查询结果集）
		/// </summary>
		/// <param name="commandText">要执行的SQL语句</param>
		/// <returns>查询结果集，如果发生异常则返回null</returns>
		[EditorBrowsable(EditorBrowsableState.Never)]
		DataSet ExecDataset(string commandText);
		/// <summary>
		/// 执行查询并生成DataSet，不清空此前的查询结果集（使用System.Data.DataSet类返回查询结果集）
		/// </summary>
		/// <param name="commandText">要执行的SQL语句</param>
		/// <param name="dataSet">用于传回查询结果的DataSet对象。如果参数过程中传入的DataSet为空则不执行查询，直接返回</param>
		/// <returns>是否执行成功</returns>
		[EditorBrowsable(EditorBrowsableState.Never)]
		bool ExecDataset(string commandText,DataSet dataSet);
		/// <summary>
		/// 执行查询并生成DataSet，不清空此前的查询结果集（使用System.Data.DataSet类返回查询结果集）
		/// </summary>
		/// <param name="commandText">要执行的SQL语句</param>
		/// <param name="dataSet">用于传回查询结果的DataSet对象。如果参数过程中传入的DataSet为空则不执行查询，直接返回</param>
		/// <param name="tableName">dataSet中的查询结果集表名</param>
		/// <returns>是否执行成功</returns>
		[EditorBrowsable(EditorBrowsableState.Never)]
		bool ExecDataset(string commandText,DataSet dataSet,string tableName);
		/// <summary>
		/// 执行查询并生成DataSet，不清空此前的查询结果集（使用System.Data.DataSet类返回查询结果集）
		/// </summary>
		/// <param name="commandText">要执行的SQL语句</param>
		/// <param name="dataSet">用于传回查询结果的DataSet对象的地址</param>
		/// <param name="tableName">dataSet中的查询结果集表名</param>
		/// <returns>是否执行成功</returns>
		[EditorBrowsable(EditorBrowsableState.Never)]
		bool ExecDataset(string commandText,out DataSet dataSet,string tableName);
		/// <summary>
		/// 执行查询并生成DataSet，清空此前的查询结果集（使用System.Data.DataSet类返回查询结果集）
		/// </summary>
		/// <param name="commandText">要执行的SQL语句</param>
		/// <returns>查询结果集，如果发生异常则返回null</returns>
		DataSet ExecDataSet(string commandText);
		/// <summary>
		/// 执行查询并生成DataSet，不清空此前的查询结果集（使用System.Data.DataSet类返回查询结果集）
		/// </summary>
		/// <param name="commandText">要执行的SQL语句</param>
		/// <param name="dataSet">用于传回查询结果的DataSet对象。如果参数过程中传入的DataSet为空则不执行查询，直接返回</param>
		/// <returns>是否执行成功</returns>
		bool ExecDataSet(string commandText,DataSet dataSet);
		/// <summary>
		/// 执行查询并生成DataSet，不清空此前的查询结果集（使用System.Data.DataSet类返回查询结果集）
		/// </summary>
		/// <param name="commandText">要执行的SQL语句</param>
		/// <param name="dataSet">用于传回查询结果的DataSet对象。如果参数过程中传入的DataSet为空则不执行查询，直接返回</param>
		/// <param name="tableName">dataSet中的查询结果集表名</param>
		/// <returns>是否执行成功</returns>
		bool ExecDataSet(string commandText,DataSet dataSet,string tableName);
		/// <summary>
		/// 执行查询并生成DataSet，不清空此前的查询结果集（使用System.Data.DataSet类返回查询结果集）
		/// </summary>
		/// <param name="commandText">要执行的SQL语句</param>
		/// <param name="dataSet">用于传回查询结果的DataSet对象的地址</param>
		/// <param name="tableName">dataSet中的查询结果集表名</param>
		/// <returns>是否执行成功</returns>
		bool ExecDataSet(string commandText,out DataSet dataSet,string tableName);
		/// <summary>
		/// 分页查询并生成DataSet，不清空此前的查询结果集（使用System.Data.DataSet类返回查询结果集）
		/// </summary>
		/// <param name="commandText">要执行的SQL语句</param>
		/// <param name="dataSet">用于传回查询结果的DataSet对象</param>
		/// <param name="tableName">dataSet中的查询结果集表名</param>
		/// <param name="startRecord">每页起始记录数</param>
		/// <param name="maxRecords">每页记录数</param>
		/// <returns>是否执行成功</returns>
		bool ExecDataSet(string commandText,DataSet dataSet,string tableName,int startRecord,int maxRecords);
		/// <summary>
		/// 执行查询并生成DataTable
		/// </summary>
		/// <param name="commandText">要执行的SQL语句</param>
		/// <returns>查询结果中的DataTable对象，如果结果为空则返回null</returns>
		DataTable ExecDataTable(string commandText);
		/// <summary>
		/// 执行查询并生成DataTable
		/// </summary>
		/// <param name="commandText">要执行的SQL语句</param>
		/// <param name="dataTable">将查询结果添加进此DataTable对象</param>
		/// <returns>如果执行成功则返回true，否则返回false</returns>
		bool ExecDataTable(string commandText,DataTable dataTable);
		/// <summary>
		/// 执行更改数据库操作的SQL语句（如INSERT、DELETE或UPDATE等）
		/// </summary>
		/// <param name="commandText">要执行的SQL语句</param>
		/// <returns>成功则返回受影响的行数，否则返回Int.MinValue</returns>
		int ExecNoneQuery(string commandText);
		/// <summary>
		/// 执行查询并生成IDataReader
		/// </summary>
		/// <param name="commandText">要执行的非更改数据库操作的SQL语句</param>
		/// <returns>执行成功则返回数据记录集对象IDataReader，否则返回null</returns>
		IDataReader ExecReader(string commandText);
		/// <summary>
		/// 执行查询查询结果的第一行第一列
		/// </summary>
		/// <param name="commandText">要执行的SQL语句</param>
		/// <returns>返回查询结果的第一行第一列的值，如果发生异常或结果集为空则传回null</returns>
		Object ExecScalar(string commandText);
		/// <summary>
		/// 打开数据库连接
		/// </summary>
		/// <returns>打开数据库成功或数据库已经打开则返回true，否则返回false</returns>
		bool Open();
		/// <summary>
		/// 回滚事务处理
		/// </summary>
		/// <returns>返回是否已顺利回滚事务。如果回滚事务出错则返回false</returns>
		bool RollbackTrans();
		#endregion
		#region 事件定义
		/// <summary>
		/// 异常发生时触发该事件
		/// </summary>
		event DatabaseExecExceptionEventHandler DatabaseException;
		#endregion
	}

	#region 其他
	/// <summary>
	/// DatabaseConnection 对象异常发生时所触发的事件委托声明。
	/// </summary>
	public delegate void DatabaseExecExceptionEventHandler(Object sender,Exception e);
	#endregion
}
