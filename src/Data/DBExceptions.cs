/*
 * Declares three exceptions for the data layer: a failed connection open, a failed database
 * command, and an attempt to change the connection string while the connection is open. Each
 * derives from ApplicationException and passes every constructor straight to the base class.
 */
namespace RalroZo.FilesNet.Data
{
	#region Using Directives

	using System;
	using System.Runtime.Serialization;

	#endregion

	/// <summary>
	/// 打开数据库连接时发生的异常
	/// </summary>
	public class DBOpenException : ApplicationException
	{
		/// <summary>
		/// Only this type supplies its own default message, which says the connection to the
		/// database could not be opened. The other two parameterless constructors keep the base
		/// default.
		/// </summary>
		public DBOpenException() : base("打开到数据库的连接失败！") {}
		
		public DBOpenException(string message) : base(message) {}

        /// <summary>
        /// The protected serialization constructor lets the runtime rebuild the exception from
        /// serialized data.
        /// </summary>
        protected DBOpenException(SerializationInfo serialization, StreamingContext streamingContext)
            : base(serialization, streamingContext) { }

		/// <summary>
		/// Keeps the underlying provider error as InnerException, so the original cause survives
		/// the wrapping.
		/// </summary>
		public DBOpenException(string message, Exception innerException) : base (message, innerException) {}
	}

	/// <summary>
	/// 执行数据库操作时发生的异常.
	/// </summary>
	public class DBCommandErrorException : ApplicationException
	{
		public DBCommandErrorException() : base() {}
		public DBCommandErrorException(string message) : base(message) {}

        protected DBCommandErrorException(SerializationInfo serialization, StreamingContext streamingContext)
            : base(serialization, streamingContext) { }

		public DBCommandErrorException(string message, Exception innerException) : base (message, innerException) {}
	}

	/// <summary>
	/// 数据库连接已打开时修改ConnectionString属性引发的异常。
	/// </summary>
	public class DBConnectionStringPropertyReadOnlyException : ApplicationException
	{
		public DBConnectionStringPropertyReadOnlyException() : base() {}
		public DBConnectionStringPropertyReadOnlyException(string message) : base(message) {}
        
		/// <summary>
		/// SqlExec throws this from its ConnectionString setter whenever Opened reports true.
		/// </summary>
		protected DBConnectionStringPropertyReadOnlyException(SerializationInfo serialization, StreamingContext streamingContext)
			: base(serialization, streamingContext)
		{
		}

		public DBConnectionStringPropertyReadOnlyException(string message, Exception innerException) : base (message, innerException) {}
    }
}
