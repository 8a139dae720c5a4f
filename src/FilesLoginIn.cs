/*
 * Renders the login page's skin control without a login check.
 */
using System;
using System.Data.OleDb;
using System.Web;
using System.Web.UI;

namespace RalroZo.FilesNet
{
	public class FilesLoginIn : FilesPage
	{
		protected void Page_Load(object sender, EventArgs e)
		{
			LoadSkin();
		}
	}
}
