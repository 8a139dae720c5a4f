namespace RalroZo.FilesNet
{
	/// <summary>
	/// 脚本字符串使用的引号类型
	/// </summary>
	public enum EnumScriptQuotationType : int
	{
		/// <summary>
		/// 双引号
		/// </summary>
		DoubleQuotation = 0,
		/// <summary>
		/// 单引号
		/// </summary>
		SingleQuotation = 1,
	}
}
