/*
 * Produces a numeric image code without requiring a login. Page_Load picks a random number with
 * the requested digit count and stores it in the session as "FilesUserRndCode". DrawRnd then
 * writes it to the response as a GIF, with noise lines in the requested colors.
 */
using System;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace RalroZo.FilesNet
{
	/// <summary>
	///		FilesRndCode 的摘要说明。
	/// </summary>
	public class FilesRndCode : FilesPage  
	{
		/// <summary>
		/// Created in Page_Load, so it must be set before DrawRnd uses it for line positions.
		/// </summary>
		Random rnd;

		//绘图
		private bool DrawRnd(string num,Color codecr,Color bgcr,int width,int height){
			int x,y,w,h;
			Bitmap map=new Bitmap(width,height);
			Graphics g=Graphics.FromImage(map);
			g.Clear(bgcr);
			// Draws five two-segment noise lines from random start points in the code color.
			for(int i=0;i<5;i++){
				x=rnd.Next(width);
				y=rnd.Next(height);
				w=rnd.Next(8,17);
				h=rnd.Next(8,17);
				// An odd draw becomes positive and an even draw negative: 13 gives 13/2=6, and 12
				// gives -12/2=-6. Each segment therefore moves 4 to 8 pixels in either direction.
				w=(w%2*2-1)*w/2;
				h=(h%2*2-1)*h/2;
				g.DrawLine(new Pen(codecr),x,y,x+w,y+h);
				x+=w;
				y+=h;
				w=rnd.Next(8,17);
				h=rnd.Next(8,17);
				w=(w%2*2-1)*w/2;
				h=(h%2*2-1)*h/2;
				g.DrawLine(new Pen(codecr),x,y,x+w,y+h);
			}
			g.DrawString(num,new Font("Arial",9,FontStyle.Bold),new SolidBrush(codecr),1,1);
			g.Dispose();
			Response.ContentType="image/gif";
			map.Save(Response.OutputStream,ImageFormat.Gif);
			map.Dispose();
			return true;
		}

		//处理入口
		protected void Page_Load(object sender, EventArgs e)
		{
			rnd=new Random();
			// The digit count from "n" is held between 2 and 9.
			int num=Math.Min(9,Math.Max(Skins.Str.Fix(Request.QueryString["n"],0),2));	//数字位数[2-9]
			long FtColor=System.Convert.ToInt64(Math.Min(uint.MaxValue,Math.Max(Skins.Str.CDbl(Request.QueryString["ftcolor"],0),0)));
			// Colors are held between 0 and uint.MaxValue, and only the low 24 bits become RGB.
			// The background default gives 255 for each channel, which is white.
			long BgColor=System.Convert.ToInt64(Math.Min(uint.MaxValue,Math.Max(Skins.Str.CDbl(Request.QueryString["bgcolor"],4294967295),0)));
			// For 4 digits, min is 1000 and max is 9999.
			int min=System.Convert.ToInt32(Math.Pow(10,(num-1)));
			int max=System.Convert.ToInt32(Math.Pow(10,num)-1);
			// Width is num*7.2 rounded, plus 5: 4 digits give 29+5=34 pixels. The height is fixed
			// at 18.
			int fontSize=System.Convert.ToInt32(num*7.2)+5;	//ASCII五号字体，对应像素7.2，额外分配5
			byte[] rndBytes=new byte[4];
			new System.Security.Cryptography.RNGCryptoServiceProvider().GetBytes(rndBytes);
			// The remainder is taken over max-min, so the code falls in min to max-1, 1000 to 9998
			// for 4 digits.
			string sRand=(min+(int)(BitConverter.ToUInt32(rndBytes,0)%(uint)(max-min))).ToString();
			Session["FilesUserRndCode"]=sRand;
			DrawRnd(sRand,Color.FromArgb(System.Convert.ToInt32(FtColor>>16&0xff), System.Convert.ToInt32(FtColor>>8&0xff), System.Convert.ToInt32(FtColor&0xff)),Color.FromArgb(System.Convert.ToInt32(BgColor>>16&0xff), System.Convert.ToInt32(BgColor>>8&0xff), System.Convert.ToInt32(BgColor&0xff)),fontSize,18);
		}
	}
}	
