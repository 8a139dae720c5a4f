/*
 * Signs a user in against the FilesUser table and stores their settings in session. The return URL
 * is taken from the ref query value; failing that, from the referrer unless the referrer is this
 * page; otherwise FilesExplorer.aspx. It is reset to FilesExplorer.aspx whenever IsSiteUrl rejects
 * it. On POST the optional login code is checked and the submitted password is hashed and compared
 * with the stored value. On a match, a cookie and the session user record read by the other pages
 * are written before redirecting.
 */
using System;
using System.Configuration ;
using System.Collections.Specialized;
using System.Web;
using System.Web.Security;

namespace RalroZo.FilesNet
{
	public class UCFilesLoginIn : Skins
	{
		#region Private member
		string refUrl ;
		#endregion
		#region Protected propertys
		public string RefUrl
		{
			get
			{
				if( refUrl != null )
					return refUrl ;
				else
					return "";
			}
		}
		#endregion
		protected void Page_Load(object sender, System.EventArgs e)
		{
			refUrl = Request.QueryString["ref"] ;
			if( refUrl == null ) {
				if( Request.UrlReferrer!=null ) {
					refUrl = ( Request.Url.AbsolutePath == Request.UrlReferrer.AbsolutePath ? "FilesExplorer.aspx" : Request.UrlReferrer.PathAndQuery ) ;
				}
				else
					refUrl = "FilesExplorer.aspx" ;
			}
			if( !IsSiteUrl(refUrl) )
				refUrl = "FilesExplorer.aspx" ;

			// Setting EnableLoginCode to 1 in app settings turns on the code check.
			bool bCodeValidate = ConfigurationSettings.AppSettings["EnableLoginCode"] == "1" ;

			if( Request.RequestType == "POST" ) {
				string cUserName = Request.Form["UserName"] ;
				string cUserPwd = Request.Form["UserPwd"] ;

				if( bCodeValidate ) {
					string LoginCode = Request.Form["LoginCode"] ;
					string cSessionCode = Session["FilesUserRndCode"] as string ;
					// A matching code is removed from session, so each code works once.
					if( ( cSessionCode != null ) && ( LoginCode == cSessionCode ) )
						Session.Remove("FilesUserRndCode");
					else
						ShowErrorInfo("errLoginCode");
				}

				// The username must pass Str.CheckUserName with bounds 2 and 12 before any query
				// runs; single quotes are doubled in the query text.
				if( ( cUserName != null ) && ( cUserPwd != null ) && ( Str.CheckUserName(cUserName,2,12) ) )
				{
					InitConn();
					System.Data.IDataReader cDr = m_oDBExec.ExecReader("select SpbUserID,SpbUserPwd,SpbUserGrade,UserFileType,UserRootDir,UserDefaultDir,UserMaxFileSize,UserDirPageSize,UserFilePageSize from FilesUser where SpbUserID='" + cUserName.Replace("'","''")+"'");
					if( cDr != null )
					{
						if( cDr.Read() ) {
							// The stored value is compared with the MD5 hex digest of the
							// submitted password, as produced by
							// HashPasswordForStoringInConfigFile.
							if( cDr["SpbUserPwd"].ToString() == FormsAuthentication.HashPasswordForStoringInConfigFile(cUserPwd,"MD5") ) {
								//写Cookie
								HttpCookie cookie = new HttpCookie("RalroZoFilesNetInfo");
								cookie["SpbUserId"] = cDr["SpbUserID"].ToString() ;
								cookie["SpbUserPwd"] = cDr["SpbUserPwd"].ToString();
								cookie.HttpOnly = true ;
								Response.Cookies.Add(cookie);

								NameValueCollection cUserInfo = new NameValueCollection() ;
								cUserInfo["SpbUserID"] = cDr["SpbUserID"].ToString() ;
								cUserInfo["SpbUserPwd"] = cDr["SpbUserPwd"].ToString();
								cUserInfo["SpbUserGrade"] = cDr["SpbUserGrade"].ToString() ;
								cUserInfo["UserFileType"] = cDr["UserFileType"].ToString() ;
								// Column 2 of the select list is SpbUserGrade; grade 1 gets the
								// root "/", and other grades get their stored root in lowercase.
								cUserInfo["UserRootDir"] = ( cDr.GetInt32(2) == 1 ? "/" : cDr["UserRootDir"].ToString().ToLower() );
								cUserInfo["UserDefaultDir"] = cDr["UserDefaultDir"].ToString().ToLower();
								// Keeps the default directory inside the root: root "/a" with
								// default "/b/x" falls back to "/a". Both values are lowercased,
								// so this prefix test is consistent.
								if( cUserInfo["UserDefaultDir"].IndexOf(cUserInfo["UserRootDir"]) != 0 )
									cUserInfo["UserDefaultDir"] = cUserInfo["UserRootDir"] ;
								cUserInfo["UserMaxFileSize"] = cDr["UserMaxFileSize"].ToString();
								cUserInfo["UserDirPageSize"] = cDr["UserDirPageSize"].ToString();
								cUserInfo["UserFilePageSize"] = cDr["UserFilePageSize"].ToString();
							
								cDr.Close();
								DisposeConn();
								Session["FilesUserInfo"] =  cUserInfo;
								// When no specific target was given, the user lands on their
								// default directory.
								if( RefUrl == "" || RefUrl == "FilesExplorer.aspx" )
									refUrl = "FilesExplorer.aspx?path=" + Str.UrlEnc(cUserInfo["UserDefaultDir"]);
								Response.Redirect( RefUrl );
							}
							else
							{
								cDr.Close();
								cDr.Dispose() ;
								DisposeConn();
								ShowErrorInfo("errLoginIn");
							}
						}
						else
						{
							cDr.Close();
							cDr.Dispose() ;

							DisposeConn();
							ShowErrorInfo("errLoginIn");
						}
					}
					else
					{
						DisposeConn();
					}
				}
			}
			else if( ! bCodeValidate ) {
				// On GET without code validation, the login code field is hidden.
				cTmpCtrl = this.FindControl("FilesLoginCode");
				if( cTmpCtrl != null )
					cTmpCtrl.Visible = false ;
			}
			this.precessTime = ( ( DateTime.Now.TimeOfDay ).Subtract(startTime) ).TotalMilliseconds.ToString() ;
		}
	}
}
