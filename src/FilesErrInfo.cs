/*
 * Error page reached through ShowErrorInfo redirects; it renders its skin control without a login
 * check.
 */
using System;
using System.Web;
using System.Web.UI;

namespace RalroZo.FilesNet
{
	/// <summary>
	///		FilesErrInfo 的摘要说明。
	/// </summary>
	public class FilesErrInfo : FilesPage
	{
		protected void Page_Load(object sender, EventArgs e)
		{
			LoadSkin();
		}
	}
}
