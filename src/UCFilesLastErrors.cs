/*
 * Shows the shared exception cache to grade 1 users. It clears the cache when the form posts
 * act=ClearExceptions, and binds a single placeholder row when the cache is empty.
 */
using System;
using System.Collections.Specialized;
using System.Web.UI;
using System.Web.UI.WebControls;

 namespace RalroZo.FilesNet
{
	public class UCFilesLastErrors : Skins
	{
		#region Private members
		NameValueCollection userInfo;
		#endregion

		#region Protected propertys
		/// <summary>
		/// Reads through to FilesSystem.SystemExceptions, so clearing it here empties the cache
		/// that FilesSystem holds.
		/// </summary>
		protected FixedExceptionCache ExceptionCache
		{
			get
			{
				return FilesSystem.SystemExceptions ;
			}
		}

		#endregion

		#region Base events
		protected void Page_Load(object sender, System.EventArgs e)
		{
			userInfo = Session["FilesUserInfo"] as NameValueCollection ;
			if( userInfo == null ) {
				Response.Redirect("FilesLogin.aspx?ref="+Str.UrlEnc(Request.Url.PathAndQuery));
			}

			if( userInfo["SpbUserGrade"] != "1" ) 
			{
				ShowErrorInfo("noUserAuthorization");
			}

			if( Request.Form["act"] == "ClearExceptions")
			{
				ExceptionCache.Clear();
			}

			Repeater rExceptions = this.FindControl("FilesExceptions") as Repeater ;
			if( rExceptions != null )
			{
				// The placeholder row holds a message, the current time, an empty string and GET.
				if( ExceptionCache.Count > 0 )
					rExceptions.DataSource = ExceptionCache;
				else
					rExceptions.DataSource = new Object[] { new Object[]{"                目前暂时没有任何异常信息！",DateTime.Now,"","GET"} } ;
				rExceptions.DataBind();
			}
			this.precessTime = ( ( DateTime.Now.TimeOfDay ).Subtract(startTime) ).TotalMilliseconds.ToString();
		}
		#endregion
	}
}
