/*
 * Builds the values for the fatal-error page: the error type is the "e" query value passed through
 * Str.JsParamEnc, and the return address comes from "ref" or the referrer, falling back to
 * FilesExplorer.aspx when absent or rejected by IsSiteUrl.
 */
using System;

namespace RalroZo.FilesNet
{
	/// <summary>
	/// UCFilesErrInfo 的用户控件。用于在线文件浏览和管理中在发生致命性错误时的提示
	/// </summary>
	public class UCFilesErrInfo : Skins
	{
		#region	属性成员
		/// <summary>
		/// 错误类型
		/// </summary>
		public string ErrType
		{
			get
			{
				return Request.QueryString["e"]!=null? Str.JsParamEnc(Request.QueryString["e"]) : "";
			}
		}

		private string _RefUrl;
		/// <summary>
		/// 引用页地址
		/// </summary>
		public string RefUrl
		{
			get
			{
				return _RefUrl!=null? _RefUrl : "FilesExplorer.aspx";
			}
		}
		#endregion
		#region	页面加载事件处理
		protected void Page_Load(object sender, System.EventArgs e)
		{
			_RefUrl = Request.QueryString["ref"];
			// The "ref" query value takes priority; the referrer is used only when it is missing.
			if (_RefUrl==null && Request.UrlReferrer!=null)
				_RefUrl = Request.UrlReferrer.PathAndQuery;
			if (_RefUrl!=null && !IsSiteUrl(_RefUrl))
				_RefUrl = null;

			//页面执行时间
			precessTime = (DateTime.Now.TimeOfDay - startTime).TotalMilliseconds.ToString();
		}
		#endregion
	}
}
