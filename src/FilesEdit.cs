/*
 * Edit page. A posted "saveEdit" form that has both the key and fileCont fields swaps in the
 * FilesEditOK skin control. Any other request gets the page's default skin control.
 */
using System;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace RalroZo.FilesNet
{
	public class FilesEdit : FilesPage
	{
		protected void Page_Init(object sender, EventArgs e)
		{
			CheckLogin();
		}
		protected void Page_Load(object sender, EventArgs e)
		{
			if(Request.Form["act"]=="saveEdit"){
				string sFileKey=Request.Form["key"];
				string sFileContent=Request.Form["fileCont"];
				// If either field is missing, the normal edit view is shown again instead of the
				// confirmation control.
				if(sFileKey==null || sFileContent==null){
					LoadSkin();
					return;
				}
				LoadSkin("FilesEditOK.ascx");
			}
			else
				LoadSkin();
		}
	}
}
