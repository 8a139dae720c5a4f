/*
 * Sends a file download to a logged-in user. The requested virtual path arrives in the "key" query
 * value. It is screened, then checked against the user's root directory read from the Access
 * database, and streamed through the shared SendFile. Every failure goes through ShowErrorInfo,
 * which redirects to the error page with an error code.
 */
using System;
using System.Configuration;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Data.OleDb;

namespace RalroZo.FilesNet
{
	public class FilesDown : FilesPage
	{
		protected void Page_Init(object sender, EventArgs e)
		{
			CheckLogin();
		}
		protected void Page_Load(object sender, EventArgs e)
		{
			string sFileDir=Request.QueryString["key"];
			// Rejects a missing or blank key, drive colons, backslashes, characters not allowed in
			// file names, a trailing slash and any ".." path segment, so only a forward-slash path
			// to a file gets through.
			if(sFileDir==null || sFileDir.Trim()=="" || sFileDir.IndexOf(':')>-1 || sFileDir.IndexOf('\\')>-1 || sFileDir.IndexOf('<')>-1
				|| sFileDir.IndexOf('>')>-1 || sFileDir.IndexOf('|')>-1 || sFileDir.IndexOf('"')>-1 || sFileDir.IndexOf('?')>-1 || sFileDir.IndexOf('*')>-1 || sFileDir[sFileDir.Length-1]=='/' || Array.IndexOf(sFileDir.Split('/'),"..")>-1){
				ShowErrorInfo("errPath");
			}
			else{
				// The database path comes from the FilesDBPath app setting, mapped to a physical
				// path; a result of two characters or fewer is treated as a configuration error.
				string DBPath=Request.MapPath(System.Configuration.ConfigurationSettings.AppSettings["FilesDBPath"]);
				if(DBPath!=null && DBPath.Length>2){
					OleDbConnection DBX=new OleDbConnection("provider=microsoft.jet.oledb.4.0;Data Source="+DBPath);
					DBX.Open();
					OleDbCommand SQL=new OleDbCommand();
					SQL.Connection=DBX;
					SQL.CommandText="select UserRootDir from FilesUser where SpbUserID=?";
					SQL.Parameters.Add(new OleDbParameter("SpbUserID",oNVCollUserSession["SpbUserID"]));
					object oValue=SQL.ExecuteScalar();
					SQL.Dispose();
					DBX.Close();
					DBX.Dispose();
					if(oValue is string){
						// Case-insensitive prefix check over the root's length: with root
						// "/files/a", a key of "/Files/A/x.txt" matches.
						if(string.Compare(sFileDir,0,(string)oValue,0,((string)oValue).Length,true)==0){
							string filePath=Request.MapPath(sFileDir);
							if(!SendFile(filePath))
								ShowErrorInfo("errFilePath");
						}
						else{
							ShowErrorInfo("noFileAuthorization");
						}
					}else{
						// A null or DBNull result, such as no row for the session user, is not a
						// string, so the user is sent to the logout page.
						Response.Redirect("FilesLoginOut.aspx");  //管理数据库中没有用户名
					}
				}
				else{
					ShowErrorInfo("errDBPathConf");
				}
			}
		}
	}
}
