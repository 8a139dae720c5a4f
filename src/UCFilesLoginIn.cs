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

			bool bCodeValidate = ConfigurationSettings.AppSettings["EnableLoginCode"] == "1" ;

			if( Request.RequestType == "POST" ) {
				string cUserName = Request.Form["UserName"] ;
				string cUserPwd = Request.Form["UserPwd"] ;

				if( bCodeValidate ) {
					string LoginCode = Request.Form["LoginCode"] ;
					string cSessionCode = Session["FilesUserRndCode"] as string ;
					if( ( cSessionCode != null ) && ( LoginCode == cSessionCode ) )
						Session.Remove("FilesUserRndCode");
					else
						ShowErrorInfo("errLoginCode");
				}

				if( ( cUserName != null ) && ( cUserPwd != null ) && ( Str.CheckUserName(cUserName,2,12) ) )
				{
					InitConn();
					System.Data.IDataReader cDr = m_oDBExec.ExecReader("select SpbUserID,SpbUserPwd,SpbUserGrade,UserFileType,UserRootDir,UserDefaultDir,UserMaxFileSize,UserDirPageSize,UserFilePageSize from FilesUser where SpbUserID='" + cUserName.Replace("'","''")+"'");
					if( cDr != null )
					{
						if( cDr.Read() ) {
							if( cDr["SpbUserPwd"].ToString() == FormsAuthentication.HashPasswordForStoringInConfigFile(cUserPwd,"MD5") ) {
								//写Cookie
								HttpCookie cookie1 = new HttpCookie("RalroZoFilesNetInfo");
								cookie1["SpbUserId"] = cDr["SpbUserID"].ToString() ;
								cookie1["SpbUserPwd"] = cDr["SpbUserPwd"].ToString();
								cookie1.HttpOnly = true ;
								Response.Cookies.Add(cookie1);

								NameValueCollection cTm = new NameValueCollection() ;
								cTm["SpbUserID"] = cDr["SpbUserID"].ToString() ;
								cTm["SpbUserPwd"] = cDr["SpbUserPwd"].ToString();
								cTm["SpbUserGrade"] = cDr["SpbUserGrade"].ToString() ;
								cTm["UserFileType"] = cDr["UserFileType"].ToString() ;
								cTm["UserRootDir"] = ( cDr.GetInt32(2) == 1 ? "/" : cDr["UserRootDir"].ToString().ToLower() );
								cTm["UserDefaultDir"] = cDr["UserDefaultDir"].ToString().ToLower();
								if( cTm["UserDefaultDir"].IndexOf(cTm["UserRootDir"]) != 0 )
									cTm["UserDefaultDir"] = cTm["UserRootDir"] ;
								cTm["UserMaxFileSize"] = cDr["UserMaxFileSize"].ToString();
								cTm["UserDirPageSize"] = cDr["UserDirPageSize"].ToString();
								cTm["UserFilePageSize"] = cDr["UserFilePageSize"].ToString();
							
								cDr.Close();
								DisposeConn();
								Session["FilesUserInfo"] =  cTm;
								if( RefUrl == "" || RefUrl == "FilesExplorer.aspx" )
									refUrl = "FilesExplorer.aspx?path=" + Str.UrlEnc(cTm["UserDefaultDir"]);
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
				cTmpCtrl = this.FindControl("FilesLoginCode");
				if( cTmpCtrl != null )
					cTmpCtrl.Visible = false ;
			}
			this.precessTime = ( ( DateTime.Now.TimeOfDay ).Subtract(startTime) ).TotalMilliseconds.ToString() ;
		}
	}
}
