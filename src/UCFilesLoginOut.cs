/*
 * Signs a user out. It resolves a return URL the same way as the login page, and removes
 * FilesUserCount from application state while holding the application lock. It then expires the
 * login cookie by sending a cookie of the same name whose expiry is the current time.
 */
using System;
using System.Web;
using System.Web.Security;

namespace RalroZo.FilesNet
{
	public class UCFilesLoginOut : Skins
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

			Application.Lock();
			Application.Remove("FilesUserCount");
			Application.UnLock();

			if( Request.Cookies["RalroZoFilesNetInfo"] != null ) {
				HttpCookie cookie = new HttpCookie("RalroZoFilesNetInfo");
				cookie.Expires = DateTime.Now ;
				Response.Cookies.Add(cookie);
			}
		}
	}
}
