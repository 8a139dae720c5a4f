/*
 * Logs the user out by clearing the session entries, then renders the page's skin control.
 */
using System;
using System.Web;
using System.Configuration.Assemblies;
using System.Web.UI;

namespace RalroZo.FilesNet
{
	public class FilesLoginOut : FilesPage
	{
		protected void Page_Load(object sender, EventArgs e)
		{
			// With FilesUserInfo gone, the next CheckLogin must rebuild it from the login cookie
			// or redirect to the login page.
			Session.Remove("FilesUserInfo");
			Session.Remove("FilesSubCont");
			LoadSkin();
		}
	}
}
