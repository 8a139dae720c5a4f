#region Namespaces Importing

using System;
using System.Data;
using System.Data.OleDb;
using System.Data.Common;
using System.ComponentModel;

#endregion

namespace RalroZo.FilesNet.Data
{
    /// <summary>
    /// 简单轻量级数据库操作类 OleDb数据库连接类
    /// <para>说明：</para>
    /// <para> 1 可以连接基于OLE DB数据源，(说白了就是像Access、SqlServer、MySQL和Oracle等等)</para>
    /// <para></para>
    /// <para> 2 可以实现用超过一个连接并发访问数据库</para>
    /// <para></para>
    /// <para> 3 计算并记录SQL语句执行次数</para>
    /// <para></para>
    /// <para> 4 方便的执行SQL语句，获得DataSet和DataReader结果集，获得第一行第一列记录数据</para>
    /// <para></para>
    /// <para> 5 数据库事务处理</para>
    /// <para></para>
    /// <para> 6 通过DatabaseException事件和LastException属性，实现执行SQL语句中错误信息的处理</para>
    /// </summary>
    /// <example>
    /// <para> 创建对象OleDbExec 后可以使用如下方法</para>
    /// <para> </para>
    /// <para> 1 DataSet ExecDataset(string commandText)：字符串SQL语句获得结果集DataSet</para>
    /// <para> </para>
    /// <para> 2 int ExecNoneQuery(string commandText) ：执行SQL语句，返回影响的纪录数</para>
    /// <para> </para>
    /// <para> 3 OleDbDataReader  ExecReader(string commandText)：执行SQL语句，返回一个数据阅读器</para>
    /// <para> </para>
    /// <para> 4 object ExecScalar(string commandText) ：执行SQL语句，返回SQL 结果集中第一行的第一列</para>
    /// <para> </para>
    /// <para>有关使用事务处理示例说明 ，请看微软文档说明：</para>
    /// <para> 1 OledbTransaction.commit方法</para>
    /// <para></para>
    /// <para> 2 OledbTransaction.Rollback方法</para>
    /// </example>
    public sealed class OleDbExec : IDatabaseExec, IDisposable
    {
        /// <summary>
        /// 版本
        /// </summary>
        private readonly string version = "1.1.5052.60208";

        /// <summary>
        /// 数据库连接类 连接类
        /// </summary>
        private System.Data.OleDb.OleDbConnection myConnection;

        /// <summary>
        /// OleDbCommand
        /// </summary>
        private System.Data.OleDb.OleDbCommand myCommand;

        /// <summary>
        /// 连接类实例是否由自己创建
        /// </summary>
        private bool myblnSelfCreatedConnection;

        /// <summary>
        /// 连接字符串
        /// </summary>
        private string myConnectionString;

        /// <summary>
        /// 数据库访问错误对象
        /// </summary>
        private Exception myLastException;

        /// <summary>
        /// 在执行方法中发生错误时激发事件
        /// </summary>
        private DatabaseExecExceptionEventHandler myDatabaseException;

        #region 事务处理相关
        /// <summary>
        /// DataAdapter
        /// </summary>
        private System.Data.OleDb.OleDbDataAdapter myDataAdapter = null;

        /// <summary>
        /// Transaction
        /// </summary>
        private System.Data.OleDb.OleDbTransaction myTransaction = null;

        /// <summary>
        /// 事务处理
        /// </summary>
        private bool myBoolTransact = false;
        

        /// <summary>
        /// 上一次执行SQL语句是否正确执行结束
        /// </summary>
        private bool myBoolSQLResult = true;

        /// <summary>
        /// oledbTransaction 中的错误语句的个数
        /// </summary>
        private int iTransactionErrorCount = 0;

        /// <summary>
        /// 数据库执行命令的次数
        /// </summary>
        private int myIntQueryTimes = 0;
        #endregion

        #region 重载实现构造方法
        /// <summary>
        /// 不带参数的构造函数
        /// <para>使用该方式使用数据库后不会自动关闭，需要手动关闭</para>
        /// <para>数据库连接串需要使用属性ConnectionString赋值</para>
        /// <para>如果连接串发生改变可以手动调用Close()方法关闭连接</para>
        /// <para>如果连接串发生改变，在连接打开的情况下修改ConnecttionString会引发异常</para>
        /// <para>需要重新打开连接，可以先关闭Close()当前连接然后直接打开Open()使用新的连接串建立连接</para>
        /// </summary>
        public OleDbExec()
        {
            // ConnectionString must be assigned before Open. The connection is self-created, so
            // Close and Dispose will close and dispose it.
            this.myConnectionString = "";
            this.myConnection = new System.Data.OleDb.OleDbConnection();
            this.myblnSelfCreatedConnection = true;
            // One command object is reused by every Exec call. CommandType, Parameters and the
            // attached transaction therefore persist from one call to the next.
            this.myCommand = myConnection.CreateCommand();
        }
        /// <summary>
        /// 带有一个连接串参数的构造函数，使用该方式使用数据库后会自动关闭
        /// </summary>
        /// <param name="connectionString">数据库连接串</param>
        public OleDbExec(string connectionString)
        {
            this.myConnectionString = connectionString;
            this.myConnection = new System.Data.OleDb.OleDbConnection(myConnectionString);
            this.myblnSelfCreatedConnection = true;
            // The connection is not opened here. Call Open before ExecNoneQuery, ExecReader,
            // ExecScalar or BeginTrans.
            this.myCommand = this.myConnection.CreateCommand();
        }

        /// <summary>
        /// 带有一个连接类（已经打开的连接）参数的构造函数
        /// </summary>
        /// <param name="connection">以经打开的数据库连接类OledbConnection对象</param>
        public OleDbExec(System.Data.OleDb.OleDbConnection connection)
        {
            this.myConnectionString = connection.ConnectionString;
            this.myConnection = connection;
            // The caller owns this connection, so Close leaves it open and Dispose does not
            // dispose it. Only the command created here is disposed.
            this.myblnSelfCreatedConnection = false;
            this.myCommand = this.myConnection.CreateCommand();
        }
        #endregion

        /// <summary>
        /// 自动运行析构函数
        /// </summary>
        ~OleDbExec()
        {
            // The finalizer passes false, so no managed objects are touched. They may already have
            // been finalized at this point.
            Dispose(false);
        }
       
        #region 自身属性
        /// <summary>
        /// 获取或设置执行的SQL的类型(指示是SQL语句、表名还是存储过程)
        /// </summary>
        public System.Data.CommandType CommandType
        {
            get
            {
                return this.myCommand.CommandType;
            }
            set
            {
                // The type stays in effect for all later Exec calls until it is set again.
                this.myCommand.CommandType = value;
            }
        }

        
        /// <summary>
        /// 连接字符串
        /// </summary>
        public string ConnectionString
        {
            get
            {
                return this.myConnectionString;
            }
            set
            {
                // 在连接已经打开的情况下尝试修改此属性，抛出异常
                if (this.Opened)
                {
                    // Changing the string of an open connection is refused. Call Close first, then
                    // set it and Open again.
                    throw new DBConnectionStringPropertyReadOnlyException("数据库连接已打开的情况下，ConnectionString属性只读");
                }
                else
                {
                    // 将连接串赋值给连接对象 连接字符串修改
                    myConnection.ConnectionString=myConnectionString=value;
                }
            }
        }
        /// <summary>
        /// 连接数据库
        /// </summary>
        public System.Data.OleDb.OleDbConnection Connection
        {
            get
            {
                return this.myConnection;
            }
        }

        /// <summary>
        /// 连接数据库
        /// </summary>
        System.Data.IDbConnection IDatabaseExec.Connection
        {
            get
            {
                return this.Connection;
            }
        }

        /// <summary>
        /// DataAdapter用于自定义操作
        /// <para>使用DataAdapter可以对第三方控件绑定的数据源进行修改，提交等操作</para>
        /// </summary>
        public System.Data.OleDb.OleDbDataAdapter DataAdapter
        {
            get
            {
                if (this.myDataAdapter == null)
                {
                   // Created on demand. The Exec methods create and reuse this same instance and
                   // replace its SelectCommand on each call.
                   myDataAdapter = new System.Data.OleDb.OleDbDataAdapter();
                }
                return myDataAdapter;
            }
        }

        /// <summary>
        /// DataAdapter用于自定义操作
        /// <para>使用DataAdapter可以对第三方控件绑定的数据源进行修改，提交等操作</para>
        /// </summary>
        System.Data.Common.DbDataAdapter IDatabaseExec.DataAdapter
        {
			get
			{
				return this.DataAdapter;
			}
        }
        /// <summary>
        /// 上一个命令是否正常执行
        /// </summary>
        public bool ExecResult
        {
            get
            {
                return myBoolSQLResult;
            }
        }

        /// <summary>
        /// 执行当前连接对象命令CommandText属性中的内容
        /// </summary>
        public string LastCommandText
        {
            get
            {
                // Every Exec method writes into the same command, so this is the text of the most
                // recent call, whether or not it succeeded.
                return this.myCommand.CommandText;
            }
        }

        /// <summary>
        /// 返回最后一次发生的数据库错误
        /// </summary>
        public System.Exception LastException
        {
            get
            {
                return this.myLastException;
            }
        }

        /// <summary>
        /// 连接是否已经建立的属性
        /// <para>在调用Open方法后，访问数据库连接之前需要检查Opened属性判断连接是否已经打开</para>
        /// </summary>
        public bool Opened
        {
            get
            {
                // A broken connection cannot be used again until it is closed. Closing it here,
                // ignoring any error, makes Opened report false and lets a later Open reconnect.
                if ((this.myConnection.State & System.Data.ConnectionState.Broken) == System.Data.ConnectionState.Broken)
                {
                    try
                    {
                        this.myConnection.Close();
                    }
                    catch
                    {
                    }
                    return false;
                }
                else
                {
                    return (this.myConnection.State & System.Data.ConnectionState.Open) == System.Data.ConnectionState.Open;
                }
            }
        }

        /// <summary>
        /// 参数
        /// </summary>
        public System.Data.OleDb.OleDbParameterCollection Parameters
        {
            get
            {
                // This collection belongs to the shared command and no Exec method clears it.
                // Parameters added for one statement are sent with the next unless they are
                // removed.
                return this.myCommand.Parameters;
            }
        }

        /// <summary>
        /// 参数
        /// </summary>
        System.Data.IDataParameterCollection IDatabaseExec.Parameters
        {
            get
            {
                return this.Parameters;
            }
        }

        /// <summary>
        /// 连接被访问的次数统计
        /// </summary>
        public int QueryTimes
        {
            get
            {
                return this.myIntQueryTimes;
            }
        }

        /// <summary>
        /// 在事务处理中出错的语句的数量
        /// </summary>
        public int TransactionErrorCount
        {
            get
            {
                if (!this.myBoolTransact)
                {
                    // The value -1 means no transaction is active. Zero or more is the number of
                    // failures since BeginTrans.
                    return  -1;
                }
                else
                {
                    return this.iTransactionErrorCount;
                }
            }
        }

        /// <summary>
        /// 版本
        /// </summary>
        public string Version
        {
            get
            {
                return this.version;
            }
        }
        #endregion

       
        /// <summary>
        /// 开始事务
        /// </summary>
        public bool BeginTrans()
        {
            // Nested transactions are not supported. A second BeginTrans while one is active
            // returns false and leaves the first one untouched.
            if (myBoolTransact)
            {
                return false;
            }
            try
            {
                // The connection must already be open. Otherwise BeginTransaction throws, the
                // error goes through HandleException, and false is returned.
                myTransaction = myConnection.BeginTransaction();
                // Attaching the transaction to the shared command makes every later Exec call run
                // inside it. This includes DataAdapter fills, since they use this same command as
                // SelectCommand.
                myCommand.Transaction = myTransaction;

                iTransactionErrorCount = 0;
                myBoolTransact = true;
                return true;
            }
            catch (Exception exce)
            {
                HandleException(exce);
                return false;
            }
        }

        /// <summary>
        /// 关闭数据库连接
        /// </summary>
        public bool Close()
        {
            bool executeresult = true;

            if (this.Opened)
            {
                try
                {
                    if (this.myblnSelfCreatedConnection && (this.myConnection.State & System.Data.ConnectionState.Open) == System.Data.ConnectionState.Open)
                    {
                        this.myConnection.Close();
                    }
                    executeresult = false;
                }
                catch (Exception exce)
                {
                    HandleException(exce);
                }
                // The execution counter restarts at zero whenever an open connection goes through
                // Close, even when closing threw.
                this.myIntQueryTimes = 0;
            }
            // The flag is inverted on return. The result is true only when the connection was open
            // and closing did not throw. A connection that was already closed or broken gives
            // false. A connection passed in by the caller is not closed, yet this still returns
            // true.
            return !executeresult;
        }

        /// <summary>
        /// 提交事务
        /// </summary>
        public bool CommitTrans()
        {
            bool executeresult = false;

            if (this.myBoolTransact)
            {
                // Any statement that failed while the transaction was open forces a rollback here
                // instead of a commit, and this method then returns false. That includes a failed
                // Fill, reader, scalar or non-query call.
                if (this.iTransactionErrorCount > 0)
                {
                    // 如果事务处理过程中出现错误，回滚
                    RollbackTrans();
                }
                else
                {
                    // 提交事务
                    try
                    {
                        myTransaction.Commit();
                        executeresult = true;
                    }
                    catch (Exception exce)
                    {
                        HandleException(exce);
                    }
                }
                // The command is detached and the flag cleared even when Commit threw, so a new
                // BeginTrans is always possible afterwards.
                this.myCommand.Transaction = null;
                this.myBoolTransact = false;
            }
            return executeresult;
        }


        /// <summary>
        /// 清理所有资源
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// 释放资源
        /// </summary>
        private void Dispose(bool disposing)
        {
            // Close runs before the connection is disposed, so a self-created connection is closed
            // and the query counter reset first. The shared command and any adapter that was
            // created are always disposed.
            if (disposing)
            {
                this.Close();

                if (this.myblnSelfCreatedConnection)
                {
                    myConnection.Dispose();
                }
                this.myCommand.Dispose();
                if (myDataAdapter != null)
                {
                    myDataAdapter.Dispose();
                }
            }
        }

        #region 执行方法
        /// <summary>
        /// 执行一个命令并返回一个DataSet(该方法已经过时，使用该方法，下个版本中将被移除)
        /// <para></para>
        /// <para>DataSet是SystemData.dll中定义的一种通用的数据访问类，它的结构类似于数据库，包含表（Table）、
        /// 列（Column）、记录（Row）、约束（Constraint）和关系（Relation）等对象。</para>
        /// <para>关于对象集DataSet，微软提供有非常完整的部署和升级文档，详见安装文件中的说明</para>
        /// </summary>
        /// <param name="commandText">SQL语句</param>
        /// <returns>返回SQL中查询获得的数据，返回类型为System.Data.DataSet</returns>
        /// <example>调用示例：
        /// <para> OracleUtility.OraConnection myconnection = new OracleUtility.OraConnection("fundsdbconnstringprd");</para> 
        /// <para> DataSet dataset= myconnection.ExecDataset(sqlstring);</para>
        /// <para> ...</para>
        /// </example>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public System.Data.DataSet ExecDataset(string commandText)
        {
            return this.ExecDataSet(commandText);
        }

        /// <summary>
        /// 执行一个命令并返回一个DataSet(该方法已经过时，使用该方法，下个版本中将被移除)
        /// <para>DataSet是SystemData.dll中定义的一种通用的数据访问类，它的结构类似于数据库，包含表（Table）、
        /// 列（Column）、记录（Row）、约束（Constraint）和关系（Relation）等对象。</para>
        /// <para>关于对象集DataSet，微软提供有非常完整的部署和升级文档，详见安装文件中的说明</para>
        /// </summary>
        /// <param name="commandText">SQL语句</param>
        /// <param name="dataSet">存储结果集的DataSet,返回值</param>
        /// <example>调用示例：
        /// <para> OracleUtility.OraConnection myconnection = new OracleUtility.OraConnection("fundsdbconnstringprd");</para> 
        /// <para> DataSet dataset;</para>
        /// <para> myconnection.ExecDataset(sqlstring,out dataset);</para>
        /// <para> ...</para>
        /// </example>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool ExecDataset(string commandText, System.Data.DataSet dataSet)
        {
            return this.ExecDataSet(commandText, dataSet);
        }

        /// <summary>
        /// 执行一个命令并返回一个DataSet(该方法已经过时，使用该方法，下个版本中将被移除)
        /// <para>DataSet是SystemData.dll中定义的一种通用的数据访问类，它的结构类似于数据库，包含表（Table）、
        /// 列（Column）、记录（Row）、约束（Constraint）和关系（Relation）等对象。</para>
        /// <para>关于对象集DataSet，微软提供有非常完整的部署和升级文档，详见安装文件中的说明</para>
        /// </summary>
        /// <param name="commandText">SQL语句</param>
        /// <param name="dataSet">存储结果集的DataSet,返回值</param>
        /// <param name="tableName">DataSetTable的名字</param>
        /// <returns>是否执行成功(成功true/不成功false)</returns>
        /// <example>调用示例：
        /// <para> OracleUtility.OraConnection myconnection = new OracleUtility.OraConnection("fundsdbconnstringprd");</para> 
        /// <para> DataSet dataset;</para>
        /// <para> myconnection.ExecDataset(sqlstring, dataset,"tablename");</para>
        /// <para> ...</para>
        /// </example>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool ExecDataset(string commandText, System.Data.DataSet dataSet, string tableName)
        {
            return this.ExecDataSet(commandText, dataSet, tableName);
        }

        /// <summary>
        /// 执行一个命令并返回一个DataSet(该方法已经过时，使用该方法，下个版本中将被移除)
        /// <para>DataSet是SystemData.dll中定义的一种通用的数据访问类，它的结构类似于数据库，包含表（Table）、
        /// 列（Column）、记录（Row）、约束（Constraint）和关系（Relation）等对象。</para>
        /// <para>关于对象集DataSet，微软提供有非常完整的部署和升级文档，详见安装文件中的说明</para>
        /// </summary>
        /// <param name="commandText">SQL语句</param>
        /// <param name="dataSet">存储结果集的DataSet,返回值</param>
        /// <param name="tableName">DataSetTable的名字</param>
        /// <returns>是否执行成功(成功true/不成功false)</returns>
        /// <example>调用示例：
        /// <para> OracleUtility.OraConnection myconnection = new OracleUtility.OraConnection("fundsdbconnstringprd");</para> 
        /// <para> DataSet dataset;</para>
        /// <para> myconnection.ExecDataset(sqlstring, out dataset ,"tablename");</para>
        /// <para> ...</para>
        /// </example>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool ExecDataset(string commandText, out System.Data.DataSet dataSet,  string tableName)
        {
            return this.ExecDataSet(commandText, out dataSet, tableName);
        }

        /// <summary>
        /// 执行一个命令并返回一个DataSet
        /// <para>DataSet是SystemData.dll中定义的一种通用的数据访问类，它的结构类似于数据库，包含表（Table）、
        /// 列（Column）、记录（Row）、约束（Constraint）和关系（Relation）等对象。</para>
        /// <para>关于对象集DataSet，微软提供有非常完整的部署和升级文档，详见安装文件中的说明</para>
        /// </summary>
        /// <param name="commandText">SQL语句</param>
        /// <returns>返回SQL中查询获得的数据，返回类型为System.Data.DataSet</returns>
        /// <example>调用示例：
        /// <para> OracleUtility.OraConnection myconnection = new OracleUtility.OraConnection("fundsdbconnstringprd");</para> 
        /// <para> DataSet dataset= myconnection.ExecDataset(sqlstring);</para>
        /// <para> ...</para>
        /// </example>
        public System.Data.DataSet ExecDataSet(string commandText)
        {
            DataSet dataset = new System.Data.DataSet();
            // On failure the partly filled DataSet is disposed and null is returned. Callers must
            // check for null or read ExecResult.
            if (!this.ExecDataSet(commandText, dataset, null))
            {
                dataset.Dispose();
                dataset = null;
            }
            return dataset;
        }

        /// <summary>
        /// 执行一个命令并返回一个DataSet
        /// <para>DataSet是SystemData.dll中定义的一种通用的数据访问类，它的结构类似于数据库，包含表（Table）、
        /// 列（Column）、记录（Row）、约束（Constraint）和关系（Relation）等对象。</para>
        /// <para>关于对象集DataSet，微软提供有非常完整的部署和升级文档，详见安装文件中的说明</para>
        /// </summary>
        /// <param name="commandText">SQL语句</param>
        /// <param name="dataSet">存储结果集的DataSet,返回值</param>
        /// <returns>是否执行成功(成功true/不成功false)</returns>
        /// <example>调用示例：
        /// <para> DataSet dataset=new DataSet();</para> 
        /// <para> bool result= new OleDbExec(connectionString).ExecDataSet(sqlstring,dataset);</para>
        /// <para> ...</para>
        /// </example>
        public bool ExecDataSet(string commandText, System.Data.DataSet dataSet)
        {
            return ExecDataSet(commandText, dataSet, null);
        }

        /// <summary>
        /// 执行一个命令并返回一个DataSet
        /// <para>DataSet是SystemData.dll中定义的一种通用的数据访问类，它的结构类似于数据库，包含表（Table）、
        /// 列（Column）、记录（Row）、约束（Constraint）和关系（Relation）等对象。</para>
        /// <para>关于对象集DataSet，微软提供有非常完整的部署和升级文档，详见安装文件中的说明</para>
        /// </summary>
        /// <param name="commandText">SQL语句</param>
        /// <param name="dataSet">存储结果集的DataSet,返回值</param>
        /// <param name="tableName">DataSetTable的名字</param>
        /// <returns>是否执行成功(成功true/不成功false)</returns>
        /// <example>调用示例：
        /// <para> OracleUtility.OraConnection myconnection = new OracleUtility.OraConnection("fundsdbconnstringprd");</para> 
        /// <para> DataSet dataset;</para>
        /// <para> myconnection.ExecDataset(sqlstring, dataset, "tablename");</para>
        /// <para> ...</para>
        /// </example>
        public bool ExecDataSet(string commandText, System.Data.DataSet dataSet, string tableName)
        {
            // 将SQL语句加入command对象
            myCommand.CommandText = commandText;

            // 判断DataAdapter是否建立
            if (this.myDataAdapter == null)
            {
                // This adapter is the same instance the DataAdapter property exposes. Every Exec
                // call here overwrites its SelectCommand with the shared command.
                this.myDataAdapter = new System.Data.OleDb.OleDbDataAdapter();
            }

            // 将创建的command对象附加到DataAdapter
            myDataAdapter.SelectCommand = myCommand;
            try
            {
                // 判断表名称参数，为空直接填充DataSet
                if (tableName == null || tableName == "")
                {
                    // Fill opens a closed connection itself and closes it again afterwards. The
                    // DataSet and DataTable methods therefore work without Open, unlike
                    // ExecNoneQuery, ExecReader and ExecScalar.
                    this.myDataAdapter.Fill(dataSet);
                }
                else
                {
                    // DataAdapter填充dataset、表名称为 tablename 
                    this.myDataAdapter.Fill(dataSet,  tableName);
                }
                // 是否执行 为 执行正确
                myBoolSQLResult = true;
            }
            catch (Exception exce)
            {
                // 是否执行 为 执行不正确
                myBoolSQLResult = false;
                HandleException(exce);
            }
            // 统计数据库连接次数
            myIntQueryTimes++;
            // 执行过程中发生的错误返回false
            return myBoolSQLResult;
        }

        /// <summary>
        /// 执行一个命令并返回一个DataSet
        /// <para>DataSet是SystemData.dll中定义的一种通用的数据访问类，它的结构类似于数据库，包含表（Table）、
        /// 列（Column）、记录（Row）、约束（Constraint）和关系（Relation）等对象。</para>
        /// <para>关于对象集DataSet，微软提供有非常完整的部署和升级文档，详见安装文件中的说明</para>
        /// </summary>
        /// <param name="commandText">SQL语句</param>
        /// <param name="dataSet">存储结果集的DataSet,返回值</param>
        /// <param name="tableName">DataSetTable的名字</param>
        /// <returns>是否执行成功(成功true/不成功false)</returns>
        /// <example>调用示例：
        /// <para> OracleUtility.OraConnection myconnection = new OracleUtility.OraConnection("fundsdbconnstringprd");</para> 
        /// <para> DataSet dataset;</para>
        /// <para> myconnection.ExecDataset(sqlstring, out dataset, "tablename");</para>
        /// <para> ...</para>
        /// </example>
        public bool ExecDataSet(string commandText, out System.Data.DataSet dataSet, string tableName)
        {
            // Unlike ExecDataSet(string), the out DataSet is always created. On failure the caller
            // gets an empty or partly filled set, and only the returned flag tells which case
            // applies.
            dataSet = new System.Data.DataSet();
            return this.ExecDataset(commandText, dataSet, tableName);
        }

        /// <summary>
        /// 执行一个命令并返回一个DataSet
        /// <para>DataSet是SystemData.dll中定义的一种通用的数据访问类，它的结构类似于数据库，包含表（Table）、
        /// 列（Column）、记录（Row）、约束（Constraint）和关系（Relation）等对象。</para>
        /// <para>关于对象集DataSet，微软提供有非常完整的部署和升级文档，详见安装文件中的说明</para>
        /// </summary>
        /// <param name="commandText">SQL语句</param>
        /// <param name="dataSet">存储结果集的DataSet,返回值</param>
        /// <param name="tableName">DataSetTable的名字</param>
        /// <param name="startRecord">开始记录的索引</param>
        /// <param name="maxRecords">最大记录数</param>
        /// <returns>是否执行成功(成功true/不成功false)</returns>
        /// <example>调用示例：
        /// <para> OracleUtility.OraConnection myconnection = new OracleUtility.OraConnection("fundsdbconnstringprd");</para> 
        /// <para> DataSet dataset;</para>
        /// <para> myconnection.ExecDataset(sqlstring, dataset, "tablename");</para>
        /// <para> ...</para>
        /// </example>
        public bool ExecDataSet(string commandText, System.Data.DataSet dataSet, string tableName, int startRecord, int maxRecords)
        {
            // 将SQL语句加入command对象
            myCommand.CommandText = commandText;

            // 判断DataAdapter是否存在
            if (this.myDataAdapter == null)
            {
                // 不存在，创建对象
                myDataAdapter = new System.Data.OleDb.OleDbDataAdapter();
            }

            // 将创建的command对象附加到DataAdapter
            myDataAdapter.SelectCommand = myCommand;
            try
            {
                // startRecord is a zero-based row index and maxRecords a row count, where 0 means
                // no limit. With 20 and 10, the rows at index 20 to 29 go into the table named
                // tableName.
                myDataAdapter.Fill(dataSet, startRecord, maxRecords, tableName);
                // 是否执行 为 执行正确
                myBoolSQLResult = true;
            }
            catch (Exception exce)
            {
                // 是否执行 为 执行不正确
                myBoolSQLResult = false;
                HandleException(exce);
            }
            // 统计数据库连接次数
            myIntQueryTimes++;
            // 执行过程中发生的错误返回false
            return myBoolSQLResult;
        }

        /// <summary>
        /// 执行一个命令并返回一个DataTable数据类型
        /// <para>DataTable是SystemData.dll中定义的一种通用的数据访问类，它的结构类似于数据库，包含表（Table）、
        /// 列（Column）、记录（Row）、约束（Constraint）和关系（Relation）等对象。</para>
        /// <para>关于对象集DataSet，微软提供有非常完整的部署和升级文档，详见安装文件中的说明</para>
        /// </summary>
        /// <param name="commandText">SQL语句</param>
        /// <returns>返回SQL中查询获得的数据，返回类型为System.Data.DataTable</returns>
        public System.Data.DataTable ExecDataTable(string commandText)
        {
            // Same rule as ExecDataSet(string): on failure the table is disposed and null is
            // returned.
            DataTable datatable = new DataTable();
            if (!this.ExecDataTable(commandText, datatable))
            {
                datatable.Dispose();
                datatable = null;
            }
            return datatable;
        }

        /// <summary>
        /// 执行一个命令并返回一个DataTable数据类型
        /// <para>DataTable是SystemData.dll中定义的一种通用的数据访问类，它的结构类似于数据库，包含表（Table）、
        /// 列（Column）、记录（Row）、约束（Constraint）和关系（Relation）等对象。</para>
        /// <para>关于对象集DataSet，微软提供有非常完整的部署和升级文档，详见安装文件中的说明</para>
        /// </summary>
        /// <param name="commandText">SQL语句</param>
        /// <param name="dataTable">存储结果集的New DataTable(),返回值实参DataTable实验对象</param>
        /// <returns>是否执行成功(成功true/不成功false)</returns>
        public bool ExecDataTable(string commandText, System.Data.DataTable dataTable)
        {
            // 将SQL语句加入command对象
            myCommand.CommandText = commandText;
            // 判断DataAdapter是否存在
            if (this.myDataAdapter == null)
            {
                // 不存在，创建对象
                this.myDataAdapter = new System.Data.OleDb.OleDbDataAdapter();
            }
            // 将创建的command对象附加到DataAdapter
            myDataAdapter.SelectCommand = myCommand;
            try
            {
                this.myDataAdapter.Fill(dataTable);
                // 是否执行 为 执行正确
                myBoolSQLResult = true;
            }
            catch (Exception exce)
            {
                // 是否执行 为 执行不正确
                myBoolSQLResult = false;
                HandleException(exce);
            }
            // 统计数据库连接次数
            myIntQueryTimes++;
            // 执行过程中发生的错误返回false
            return myBoolSQLResult;
        }

        /// <summary>
        /// 执行传递的命令的字符串表达式，并返回受影响的行数
        /// <para>修改添加内容，看数据库中受到影响的条数  </para>
        /// </summary>
        /// <param name="commandText">命令的字符串</param>
        /// <returns>修改添加内容影响的行数</returns>
        public int ExecNoneQuery(string commandText)
        {
            // Int32.MinValue marks a failure. It cannot clash with -1, which ExecuteNonQuery
            // returns when a statement has no affected-row count, such as a SELECT.
            int returnresult = Int32.MinValue;
            myCommand.CommandText = commandText;
            try
            {
                returnresult = myCommand.ExecuteNonQuery();
                myBoolSQLResult = true;
            }
            catch (Exception exce)
            {
                myBoolSQLResult = false;
                HandleException(exce);
            }
            // The counter is raised on success and failure alike.
            myIntQueryTimes++;
            return returnresult;
        }

        /// <summary>
        /// 返回一个可用于读取数据的DataReader
        /// </summary>
        /// <param name="commandText">SQL语句</param>
        /// <returns>返回<see cref="OleDbDataReader"/>数据阅读器</returns>
        public System.Data.OleDb.OleDbDataReader ExecReader(string commandText)
        {
            myCommand.CommandText = commandText;
            System.Data.OleDb.OleDbDataReader datareader;
            try
            {
                // The connection must be open here. While the returned reader stays open it
                // occupies the connection, so it should be closed before another command runs.
                datareader = myCommand.ExecuteReader();
                myBoolSQLResult = true;
            }
            catch (Exception exce)
            {
                myBoolSQLResult = false;
                // On failure null is returned; ExecResult and LastException hold the outcome.
                datareader = null;
                HandleException(exce);
            }
            myIntQueryTimes++;
            return datareader;
        }

        /// <summary>
        /// 返回一个用于读取数据的DataReader接口
        /// <para>假设sqlQueryString为一查询字符串</para>
        /// <para>  IDataReader myReader = DatabaseTableAdapter.ExecReader(sqlQueryString);</para>
        /// <para>  while (myReader.Read()) { </para>
        /// <para>    if (!(myReader["Account_id"] is DBNull))    Console.WriteLine(myReader["Account_id"].ToString());</para>
        /// <para>    if (!(myReader["AccountName"] is DBNull)) Console.WriteLine(myReader["AccountName"].ToString());</para>
        /// <para>  }... </para>
        /// </summary>
        /// <param name="commandText">SQL语句</param>
        /// <returns>System.Data.IDataReader</returns>
        System.Data.IDataReader IDatabaseExec.ExecReader(string commandText)
        {
            return this.ExecReader(commandText);
        }

        /// <summary>
        /// 执行SQL语句，并返回第一行第一列
        /// <para>在Sql 语句中加入条件判断修改不同状态，判断数据选择语句中没有数据等等，方便判断</para>
        /// </summary>
        /// <example>
        /// <para>判断数据库中此账号是否存在</para>
        /// <para>OleDbExec myconnection =new OleDbExec("fundsdbconnstringprd");</para> 
        /// <para>string sqlstring;</para>
        /// <para>sqlstring="select count('Account') as AccountCount FROM Account as a where a.AccountName='select zhanghao'";</para>
        /// <para>int count = Convert.ToInt32(myconnection.ExecScalar(sqlstring))</para>
        /// <para>if(count==0){</para>
        /// <para>    ...</para>
        /// <para>}else{</para>
        /// <para>    ...</para>
        /// <para>}</para>
        /// </example>
        /// <param name="commandText">SQL语句</param>
        /// <returns>SQL 结果集中第一行的第一列</returns>
        public object ExecScalar(string commandText)
        {
            myCommand.CommandText = commandText;
            object returnresult;
            try
            {
                returnresult = myCommand.ExecuteScalar();
                myBoolSQLResult = true;
            }
            catch (Exception exce)
            {
                myBoolSQLResult = false;
                // A null result is ambiguous. ExecuteScalar also returns null when the query
                // yields no rows, so ExecResult tells a failure apart from an empty result.
                returnresult = null;
                HandleException(exce);
            }
            myIntQueryTimes++;
            return returnresult;
        }

        /// <summary>
        /// 事件处理
        /// </summary>
        /// <param name="exception">发生的异常</param>
        private void HandleException(Exception exception)
        {
            // Every handled failure raises this counter, whether or not a transaction is active.
            // BeginTrans resets it to zero, so only failures after a transaction starts decide
            // whether CommitTrans commits or rolls back.
            iTransactionErrorCount++;

            // 保存最后一个异常
            myLastException = exception;
            // 事件发生
            this.OnExecException(exception);
        }
        #endregion

        /// <summary>
        /// 在连接未打开的情况下尝试打开连接
        /// </summary>
        /// <returns>执行是否正确，正确true</returns>
        public bool Open()
        {
            // Calling Open on a connection that is already open does nothing and returns true.
            if (!this.Opened)
            {
                bool flag = false;
                try
                {
                    myConnection.Open();
                    flag = true;
                }
                catch (Exception exce)
                {
                    HandleException(exce);
                }
                return flag;
            }
            return true;
        }

        /// <summary>
        /// 终止事务(本次事务将被取消)
        /// </summary>
        /// <returns>回滚事务是否成功 Rollback_Transaction</returns>
        public bool RollbackTrans()
        {
            bool executeresult = false;
            if (myBoolTransact)
            {
                try
                {
                    // The transaction state is cleared below even if Rollback throws, so a new
                    // transaction can begin afterwards.
                    myTransaction.Rollback();
                    executeresult = true;
                }
                catch (Exception exce)
                {
                    HandleException(exce);
                }
                myCommand.Transaction = null;
                myBoolTransact = false;
            }
            return executeresult;
        }

        #region 事件
        /// <summary>
        /// 数据库操作执行异常时触发的事件
        /// </summary>
        public event RalroZo.FilesNet.Data.DatabaseExecExceptionEventHandler DatabaseException
        {
            add
            {
                this.myDatabaseException += value;
            }
            remove
            {
                this.myDatabaseException -= value;
            }
        }

        /// <summary>
        /// 数据库发生异常时的触发事件
        /// </summary>
        /// <param name="ex">发生的异常</param>
        private void OnExecException(Exception ex)
        {
            // 数据库操作异常事件
            if (this.myDatabaseException != null)
            {
                // Handlers run synchronously with this instance as sender. An exception thrown by
                // a handler propagates out of the Exec method that failed, because this runs
                // inside its catch block.
                this.myDatabaseException(this, ex);
            }
        }
        #endregion
    }
}
