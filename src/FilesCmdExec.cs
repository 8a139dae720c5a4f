/*
 * Page that first requires a logged-in user through the shared CheckLogin, then renders the skin
 * control named after the page.
 */
using System;
using System.Web;

namespace RalroZo.FilesNet
{
	public class FilesCmdExec : FilesPage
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
