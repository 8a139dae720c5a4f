/*
 * Base page for every page in the site. It provides skin loading with a per-host licence check,
 * login checking backed by the session and a cookie, loading a user from the Access database into
 * the session, ranged file streaming, and error redirects. Pages call CheckLogin in Page_Init,
 * which fills oNVCollUserSession from the session, before Page_Load calls LoadSkin. LoadUser
 * stores the user record under the "FilesUserInfo" session key, and CheckLogin reads it back from
 * there.
 */
using System;
using System.Text;
using System.Collections.Specialized;

namespace RalroZo.FilesNet
{
	/// <summary>
	///		FilesPage 的摘要说明。
	/// </summary>
	public class FilesPage : System.Web.UI.Page
	{
		/// <summary>
		/// The session user record found by CheckLogin; it is left null when that record was
		/// missing or incomplete.
		/// </summary>
		protected System.Collections.Specialized.NameValueCollection  oNVCollUserSession;

		/// <summary>
		/// Fixed text that LicenceKey mixes with the host name.
		/// </summary>
		private const string sLicenceData="RalroZo FilesNet based on .net framework 1.1, powered by www.RalroZo.example, webteam presented";
		/// <summary>
		/// Script added after the skin control when no configured licence key matches the host.
		/// </summary>
		private const string sMsgUnlicenced="<script language=\"javascript\">\r\n<!--\r\nfunction setTitle(){\r\n\tvar sTxt=\" (未注册版本，RalroZo.example 提供)\";\r\n\tif(top.document.title.indexOf(sTxt)<0) top.document.title += sTxt;\r\n\twindow.setTimeout(\"setTitle()\",10000);\r\n}\r\nsetTitle();\r\n//-->\r\n</script>";

		//由主机名计算许可证
		private static string LicenceKey(string host,string data){
			// Builds a 32-character key that depends only on host and data: data is repeated or
			// cut to exactly 64 characters, and mixed with the first 64 characters of host
			// followed by data.
			int lo,hi;
			char[] dataChars,mixChars;
			System.Text.StringBuilder sb=new System.Text.StringBuilder(data);
			// Repeats data until it holds at least 64 characters: a 30-character data string is
			// appended twice, giving 90 characters before trimming.
			for(int i=1;i<64d/sb.Length;i++)
				sb.Append(data);
			data=sb.Remove(64,sb.Length-64).ToString();
			dataChars=data.ToCharArray();
			mixChars=(host+data).ToCharArray(0,64);
			// Each of the 16 rounds reads four positions starting at 4k and writes two at 2k. The
			// write positions never run ahead of unread ones, so every round reads only original
			// characters.
			for(int k=0;k<16;k++){
				lo=(mixChars[4*k]&dataChars[4*k] | mixChars[4*k+1]&dataChars[4*k+1]) ^ (mixChars[4*k+2]|dataChars[4*k+2]) & (mixChars[4*k+3]|dataChars[4*k+3]);
				// The masked value is split into a high byte and a low byte. Each byte is then
				// shifted by an amount that depends on the round, giving two output characters.
				lo=lo&24415|16448;
				hi=lo>>8;
				if(hi==64)
					hi+=1+k;
				else if(hi>90)
					hi-=k+5;
				lo&=255;
				if(lo==64)
					lo+=1+k;
				else if(lo>90)
					lo-=k+5;
				mixChars[2*k]=System.Convert.ToChar(hi);
				mixChars[2*k+1]=System.Convert.ToChar(lo);
			}
			// Only the 32 characters written by the rounds are returned.
			return new string(mixChars).Substring(0,32);
		}

		//加载皮肤控件并验证许可证
		internal void LoadSkin(string controlFile){
			// Clears the page's controls so the skin control is the only content, followed by the
			// optional licence script.
			this.Controls.Clear();
			string skins=System.Configuration.ConfigurationSettings.AppSettings["FilesSkins"];
			string[] arrSkin=skins.Split(';');
			int skinId=0;
			// FilesSkins holds ';'-separated entries. The cookie's skin index is forced into the
			// range of valid entries, so with two entries a stored 5 becomes 1.
			if(Request.Cookies!=null && Request.Cookies["FilesNetInfo"]!=null)
				skinId=Math.Min( Math.Max( Skins.Str.Fix(Request.Cookies["FilesNetInfo"].Values["skin"],0),0 ),arrSkin.GetUpperBound(0));	//有效皮肤在0-skins.Count()之间
			// The skin directory is the part of the entry after its last '|', or the whole entry
			// when it has no '|'.
			string skinDir=arrSkin[skinId].Substring(arrSkin[skinId].LastIndexOf('|')+1);
			string host=(string.Compare(Request.Url.Host,0,"www.",0,4,true)==0)?Request.Url.Host.Substring(4).ToLower():Request.Url.Host.ToLower();
			System.Web.UI.Control ctrl=LoadControl("./skin/"+skinDir+"/"+controlFile);
			this.Controls.Add(ctrl);
			// Skipped for loopback requests. Wrapping both the FilesLicence list and the key in
			// '|' makes only a whole '|'-separated entry count as a match.
			if(!Request.Url.IsLoopback && ("|"+System.Configuration.ConfigurationSettings.AppSettings["FilesLicence"]+"|").IndexOf("|"+LicenceKey(host,sLicenceData)+"|") < 0){
				System.Web.UI.WebControls.Literal literal = new System.Web.UI.WebControls.Literal();
				literal.Text = sMsgUnlicenced;
				this.Controls.Add(literal);
			}
		}

		internal void LoadSkin(){
			// Names the control after the running page, so "/app/FilesIndex.aspx" loads
			// "FilesIndex.ascx" from the current skin.
			string hPageFile=System.IO.Path.GetFileNameWithoutExtension(Request.CurrentExecutionFilePath)+".ascx";
			LoadSkin(hPageFile);
		}

		//校验用户
		internal void CheckLogin(){
			// A session record is accepted only if all of its nine fields are present and the user
			// id passes CheckUserName with limits 2 and 12. Otherwise the record is removed from
			// the session.
			bool isNeedLogin=true;
			//检测用户信息[session]
			oNVCollUserSession=Session["FilesUserInfo"] as System.Collections.Specialized.NameValueCollection;
			if(oNVCollUserSession!=null){
				if( oNVCollUserSession["SpbUserID"]==null || !Skins.Str.CheckUserName(oNVCollUserSession["SpbUserID"],2,12)
					|| oNVCollUserSession["SpbUserPwd"]==null || oNVCollUserSession["SpbUserGrade"]==null
					|| oNVCollUserSession["UserFileType"]==null || oNVCollUserSession["UserRootDir"]==null || oNVCollUserSession["UserDefaultDir"]==null
					|| oNVCollUserSession["UserMaxFileSize"]==null || oNVCollUserSession["UserDirPageSize"]==null || oNVCollUserSession["UserFilePageSize"]==null){
						//把不标准的信息去掉[未完整或刚刷新过]
						oNVCollUserSession=null;
						Session.Remove("FilesUserInfo");
				}
				else
					isNeedLogin=false;
			}
			//检测用户cookies
			if(isNeedLogin){
				// This login cookie is separate from the "FilesNetInfo" skin cookie. A successful
				// LoadUser writes a fresh session record.
				System.Web.HttpCookie hoCookie=Request.Cookies["RalroZoFilesNetInfo"];
				string SpbUserId,SpbUserPwd;
				if(hoCookie!=null && hoCookie.HasKeys){
					SpbUserId=hoCookie.Values["SpbUserId"];
					SpbUserPwd=hoCookie.Values["SpbUserPwd"];
					if(SpbUserId!=null && Skins.Str.CheckUserName(SpbUserId,2,12) && SpbUserPwd!=null && LoadUser(SpbUserId,SpbUserPwd))
						isNeedLogin=false;
				}
			}
			// The ref value carries the current path and query for the login page.
			if(isNeedLogin){ //无法验证用户信息，转入用户登陆
				Response.Redirect("FilesLogin.aspx?ref="+Skins.Str.UrlEnc(Request.Url.PathAndQuery));
			}
		}

		//数据库检验用户信息并建立用户session
		internal bool LoadUser(string SpbUserId,string SpbUserPwd){
			// SpbUserID,SpbUserPwd,SpbUserGrade,UserFileType,UserRootDir,UserDefaultDir,UserMaxFileSize,UserDirPageSize,UserFilePageSize
			string DBPath=Request.MapPath(System.Configuration.ConfigurationSettings.AppSettings["FilesDBPath"]);
			bool ok=false;
			if(DBPath!=null && DBPath.Length>2){
				// Returns false without touching the session when the database path setting maps
				// to two characters or fewer.
				Data.IDatabaseExec DBX=new Data.OleDbExec("provider=microsoft.jet.oledb.4.0;Data Source="+DBPath);
				if(!DBX.Open()){
					StoreException(DBX.LastException);
					DBX.Dispose();
					ShowErrorInfo("errOpenDB");
				}
				System.Data.IDataReader rs=DBX.ExecReader("select SpbUserID,SpbUserPwd,SpbUserGrade,UserFileType,UserRootDir,UserDefaultDir,UserMaxFileSize,UserDirPageSize,UserFilePageSize from FilesUser where SpbUserID='"+SpbUserId.Replace("'","''")+"'");
				if(rs==null){
					StoreException(DBX.LastException);
					DBX.Dispose();
					ShowErrorInfo("errReadDB");
				}
				// Requires a row for the id whose stored password string equals the given one
				// exactly. If either check fails, the method returns false.
				if(rs.Read() && rs["SpbUserPwd"].ToString()==SpbUserPwd){
					//建立用户属性列表
					System.Collections.Specialized.NameValueCollection hoNVCollUserSession = new System.Collections.Specialized.NameValueCollection();
					hoNVCollUserSession["SpbUserID"] = rs["SpbUserID"].ToString();
					hoNVCollUserSession["SpbUserPwd"] = rs["SpbUserPwd"].ToString();
					hoNVCollUserSession["SpbUserGrade"] = rs["SpbUserGrade"].ToString();
					hoNVCollUserSession["UserFileType"] = rs["UserFileType"].ToString();
					// Column 2 is SpbUserGrade: grade 1 gets "/" as its root, and any other grade
					// uses its stored root, lowercased.
					hoNVCollUserSession["UserRootDir"] = rs.GetInt32(2)==1?"/":rs["UserRootDir"].ToString().ToLower();
					hoNVCollUserSession["UserDefaultDir"] = rs["UserDefaultDir"].ToString().ToLower();
					// A default directory outside the root falls back to the root: with root
					// "/home/a", a default of "/other" becomes "/home/a".
					if(hoNVCollUserSession["UserDefaultDir"].IndexOf(hoNVCollUserSession["UserRootDir"])!=0)
						hoNVCollUserSession["UserDefaultDir"]=hoNVCollUserSession["UserRootDir"];
					hoNVCollUserSession["UserMaxFileSize"] = rs["UserMaxFileSize"].ToString();
					hoNVCollUserSession["UserDirPageSize"] = rs["UserDirPageSize"].ToString();
					hoNVCollUserSession["UserFilePageSize"] = rs["UserFilePageSize"].ToString();
					Session["FilesUserInfo"] = hoNVCollUserSession;
					ok=true;
				}
				rs.Close();
				DBX.Dispose();
			}
			return ok;
		}

		//下载文件，分开下载
		internal bool SendFile(string hoFilePath){
			System.IO.Stream hoStream=null;
			try{
				// Read-only open that still lets others read. Any failure here or later is logged
				// through StoreException and turns into a false result.
				hoStream = new System.IO.FileStream(hoFilePath,System.IO.FileMode.Open,System.IO.FileAccess.Read,System.IO.FileShare.Read);
				//使用断点续传的内核
				long Length = hoStream.Length;
				long StartPos = 0;
				if (Request.Headers["Range"] != null)
				{
					Response.StatusCode = 206;
					string Range = Request.Headers["Range"].Replace("bytes=","");
					// Only the start of the Range is used and the reply always runs to the end of
					// the file. For "bytes=100-" the start is 100. For "bytes=-500" on a 1000-byte
					// file the start is 500, giving "bytes 500-999/1000".
					StartPos = Range.IndexOf("-")>0 ? long.Parse(Range.Substring(0,Range.IndexOf("-"))) : Math.Max(0,Length-long.Parse(Range.Substring(1)));
					Response.AddHeader("Content-Range","bytes "+StartPos.ToString()+"-"+(Length-1).ToString()+"/" + Length.ToString());
				}
				Response.AddHeader("Content-Length",(Length-StartPos).ToString());
				Response.ContentType="application/octet-stream";
				// The file name is URL-encoded with '+' turned back into spaces.
				Response.AddHeader("Content-Disposition","attachment; filename=" + System.Text.Encoding.ASCII.GetString(System.Text.Encoding.UTF8.GetBytes(System.Web.HttpUtility.UrlEncode(System.IO.Path.GetFileName(hoFilePath)).Replace('+',' '))));
				int fetchLen=-1;
				byte [] curRead=new byte[10240];
				hoStream.Position=StartPos;
				Length-=StartPos;
				// Sends 10240-byte chunks, flushing each one. A client disconnect sets Length to
				// -1 to end the loop, and the method still returns true.
				while (Length>0){
					if (Response.IsClientConnected){
						fetchLen=hoStream.Read(curRead,0,curRead.Length);
						Response.OutputStream.Write(curRead,0,fetchLen);
						Response.Flush();
						curRead=new byte[10240];
						Length-=fetchLen;
					}
					else{
						Length=-1;
					}
				}
				return true;
			}
			catch(Exception e){
				StoreException(e);
				return false;
			}
			finally{
				if(hoStream!=null)
					hoStream.Close();
			}
		}

		//---------------重载方法开始
		protected void StoreException(Exception e){
			// Logs the exception with the page's file name and the HTTP method.
			FilesSystem.StoreException(e,System.IO.Path.GetFileName(Request.FilePath),Request.HttpMethod);
		}

		public void ShowErrorInfo(string sErr){
			string querystring=(Request.Url.Query==null)?"":Request.Url.Query;
			// The ref value is the page's file name plus its query: "/app/FilesDown.aspx?key=a"
			// gives "FilesDown.aspx?key=a".
			Response.Redirect("FilesErrInfo.aspx?e="+sErr+"&ref="+Skins.Str.UrlEnc(Request.FilePath.Substring(Request.FilePath.Replace("\\","/").LastIndexOf("/")+1)+querystring));
		}
	}
}
