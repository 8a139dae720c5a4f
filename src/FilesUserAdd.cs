/*
 * User-adding page. Page_Init sends visitors with no valid session or login cookie to the login
 * page. Page_Load then renders the skin control named after the page.
 */
using System;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Data.OleDb;
using System.Configuration.Assemblies;

namespace RalroZo.FilesNet
{
	/// <summary>
	///		FilesUserAdd 的摘要说明。
	/// </summary>
	public class FilesUserAdd : FilesPage
	{
		protected void Page_Init(object sender, EventArgs e)
		{
			CheckLogin();
		}
		protected void Page_Load(object sender, EventArgs e)
		{
			LoadSkin();
		}
	}
}
