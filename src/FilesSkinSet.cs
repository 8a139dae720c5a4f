/*
 * Skin switcher. When "act" is "setSkin", it stores the chosen skin index in a one-year cookie and
 * sends the browser back to the referring page. Every other request redirects to
 * FilesExplorer.aspx.
 */
using System;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace RalroZo.FilesNet
{
	/// <summary>
	///		FilesSkinSet 的摘要说明。
	/// </summary>
	public class FilesSkinSet : FilesPage
	{
		/// <summary>
		/// Falls back to FilesExplorer.aspx when the browser sends no referrer.
		/// </summary>
		public string BackUrl
		{
			get{ return (Request.UrlReferrer==null)?"FilesExplorer.aspx":Request.UrlReferrer.PathAndQuery; }
		}

		protected void Page_Load(object sender, EventArgs e)
		{
			// The loop body runs at most once. If act is present but not "setSkin", break leads to
			// the default redirect.
			for(;Request.QueryString["act"]!=null;){
				if(Request.QueryString["act"]=="setSkin"){ //切换皮肤
					int skinId=Math.Max(Skins.Str.Fix(Request.QueryString["id"],0),0);
					string []arrSkin=System.Configuration.ConfigurationSettings.AppSettings["FilesSkins"].Split(';');
					// An id past the last FilesSkins entry falls back to the last entry, and a
					// negative id was already raised to 0.
					skinId=Math.Min(skinId,arrSkin.GetUpperBound(0)); //选择的皮肤不存在

					System.Web.HttpCookie hoCookie = new System.Web.HttpCookie("FilesNetInfo");
					hoCookie.Values["skin"]=skinId.ToString();
					hoCookie.Expires =	DateTime.Now.AddDays(365);
					Response.Cookies.Add(hoCookie);

					// Response.Redirect ends the response, so the later redirects run only when
					// there is no referrer.
					if(Request.UrlReferrer!=null)
						Response.Redirect(Request.UrlReferrer.PathAndQuery);
					Response.Redirect("FilesExplorer.aspx");
				}
				break;
			}
			Response.Redirect("FilesExplorer.aspx");
		}
	}
}
