/*
 * Provides the base class for the site's skin user controls. It has two parts: a nested Str class
 * of static parsing, encoding and validation helpers, and per-request members that read the
 * signed-in user from the FilesUserInfo session collection, open and close a Jet database through
 * OleDb, and pass errors to the hosting FilesPage. Subclasses call InitConn before any query and
 * DisposeConn when done; if opening fails, InitConn stores the exception, disposes the connection
 * and reports errOpenDB. GetCurrentPath leans on Str.IsVirtualPath, so a path is used only when it
 * starts and ends with '/' and has no '..' segment.
 */
using System;
using System.Configuration;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.UI;

namespace RalroZo.FilesNet
{
	/// <summary>
	/// Skins 皮肤用户控件的基类。各页面的皮肤(.ascx)继承 UC* 类，UC* 类继承本类
	/// </summary>
	public class Skins : UserControl
	{
		#region	字符串工具
		/// <summary>
		/// 字符串处理与检验
		/// </summary>
		public class Str
		{
			//取整数，无效时返回默认值
			public static int Fix(string s, int d)
			{
				int i;
				// Spaces are trimmed first, so " 42 " gives 42, while "4.2", "" and null all give
				// d.
				return (s!=null && int.TryParse(s.Trim(), out i))? i : d;
			}

			//取数值，无效时返回默认值
			public static double CDbl(string s, double d)
			{
				double v;
				// The invariant culture makes "1.5" read the same on any server; Float allows a
				// sign, a decimal point and an exponent but no thousands separator, so "1,5" gives
				// d.
				return (s!=null && double.TryParse(s.Trim(), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out v))? v : d;
			}

			//URL编码(UTF-8)
			public static string UrlEnc(string s)
			{
				return HttpUtility.UrlEncode(s, Encoding.UTF8);
			}

			//JavaScript字符串参数编码，默认用于双引号内
			public static string JsParamEnc(string s)
			{
				return JsParamEnc(s, EnumScriptQuotationType.DoubleQuotation);
			}

			public static string JsParamEnc(string s, EnumScriptQuotationType quote)
			{
				if (s==null)
					return "";
				// Backslashes are doubled first so that the backslashes added by the later
				// replacements are not doubled again; < and > become \x3C and \x3E so the value
				// cannot close the surrounding script block.
				s = s.Replace("\\","\\\\").Replace("\r","\\r").Replace("\n","\\n").Replace("<","\\x3C").Replace(">","\\x3E");
				// Only the quote kind that delimits the literal is escaped; the other kind is left
				// as it is.
				return quote==EnumScriptQuotationType.SingleQuotation? s.Replace("'","\\'") : s.Replace("\"","\\\"");
			}

			//字节长度，非ASCII字符算2个
			public static int GetByteLength(string s)
			{
				int len = 0;
				// Counts UTF-16 units, with anything above 127 counting 2, so "ab中" measures 4; s
				// must not be null.
				foreach (char c in s)
					len += c>127? 2 : 1;
				return len;
			}

			//用户名只能由英文、数字、下划线和中文组成
			public static bool CheckUserName(string s, int min, int max)
			{
				// Allows only letters, digits, underscore and CJK ideographs from U+4E00 to
				// U+9FA5. Min and max bound the byte length from GetByteLength, so a name of two
				// ideographs measures 4.
				if (s==null || !Regex.IsMatch(s, "^[A-Za-z0-9_\u4e00-\u9fa5]+$"))
					return false;
				int len = GetByteLength(s);
				return len>=min && len<=max;
			}

			//站点的目录虚拟路径，如 /files/alice/
			public static bool IsVirtualPath(string s)
			{
				// Rejects a backslash, the other Windows-reserved characters and any '..' segment:
				// "/files/alice/../bob/" splits into a part equal to ".." and fails.
				return s!=null && s.StartsWith("/") && s.EndsWith("/") && s.IndexOfAny("\\:*?\"<>|".ToCharArray())<0
					&& Array.IndexOf(s.Split('/'), "..")<0;
			}

			//合法的文件或目录名(也可以是逗号连接的名称列表)
			public static bool IsRightName(string s)
			{
				// The character check covers the whole comma-joined list; then each part is
				// refused when it is "." or "..".
				if (s==null || s.Trim()=="" || s.IndexOfAny("\\/:*?\"<>|".ToCharArray())>-1)
					return false;
				foreach (string name in s.Split(','))
					if (name=="." || name=="..")
						return false;
				return true;
			}

			//去掉最后一个分隔符之后的部分(结尾的分隔符不计)
			public static string GetMainName(string s, char sep)
			{
				// A trailing separator is dropped first, so with '/' both "/files/a/b.txt" and
				// "/files/a/b/" give "/files/a"; when no separator is left the result is "".
				if (s.Length>0 && s[s.Length-1]==sep)
					s = s.Substring(0, s.Length-1);
				int i = s.LastIndexOf(sep);
				return i<0? "" : s.Substring(0, i);
			}

			//最后一个分隔符之后的部分
			public static string GetExtName(string s, char sep)
			{
				int i = s.LastIndexOf(sep);
				// With '.', "a.tar.gz" gives "gz"; a name that ends in the separator, or has none,
				// gives "".
				return i<0? "" : s.Substring(i+1);
			}

			//文件列表的过滤条件，不合法时为 *
			public static string GetRightFilter(string s)
			{
				// Unlike IsRightName, * and ? are still allowed because they act as wildcards; a
				// valid filter is returned trimmed.
				return (s==null || s.Trim()=="" || s.IndexOfAny("\\/:\"<>|".ToCharArray())>-1)? "*" : s.Trim();
			}

			//检查文件类型是否允许，types 如 txt|jpg，* 表示所有类型
			public static bool CheckFileType(string types, string fileName)
			{
				if (types==null || fileName==null)
					return false;
				string ext = GetExtName(fileName, '.');
				// Parts are trimmed and compared without case, so "txt| rar" accepts "A.TXT"; a
				// file name without an extension only passes a "*" part.
				foreach (string type in types.Split('|'))
					if (type.Trim()=="*" || (ext!="" && string.Compare(type.Trim(), ext, true)==0))
						return true;
				return false;
			}
		}
		#endregion

		#region	成员
		/// <summary>
		/// Set by InitConn and reset to null by DisposeConn, so null means no open connection.
		/// </summary>
		protected Data.IDatabaseExec m_oDBExec = null;
		protected Control cTmpCtrl;
		protected WebControls.SpbLabel cTmpSpbLbl;
		/// <summary>
		/// 控件创建时刻
		/// </summary>
		protected TimeSpan startTime = DateTime.Now.TimeOfDay;
		/// <summary>
		/// 页面执行时间(毫秒)
		/// </summary>
		public string precessTime = "0";

		/// <summary>
		/// 当前用户的默认目录
		/// </summary>
		public string DefaultPath
		{
			get
			{
				System.Collections.Specialized.NameValueCollection userInfo = Session["FilesUserInfo"] as System.Collections.Specialized.NameValueCollection;
				// Falls back to the root "/" when no one is signed in or the session has no
				// UserDefaultDir.
				return (userInfo!=null && userInfo["UserDefaultDir"]!=null)? userInfo["UserDefaultDir"] : "/";
			}
		}

		/// <summary>
		/// 当前页文件名
		/// </summary>
		public string SelfName
		{
			get
			{
				return System.IO.Path.GetFileName(Request.FilePath);
			}
		}

		/// <summary>
		/// 当前时间，用于避免缓存
		/// </summary>
		public long nTime
		{
			get
			{
				return DateTime.Now.Ticks;
			}
		}
		#endregion

		#region	方法
		//打开数据库连接
		protected void InitConn()
		{
			// The Jet provider opens the file named by the FilesDBPath app setting, mapped from a
			// virtual path to a disk path.
			m_oDBExec = new Data.OleDbExec("provider=microsoft.jet.oledb.4.0;Data Source="+Request.MapPath(ConfigurationSettings.AppSettings["FilesDBPath"]));
			if (!m_oDBExec.Open())
			{
				// The exception is stored before DisposeConn because DisposeConn drops the exec
				// object that holds LastException.
				StoreException(m_oDBExec.LastException);
				DisposeConn();
				ShowErrorInfo("errOpenDB");
			}
		}

		//关闭数据库连接
		protected void DisposeConn()
		{
			// Nulling the field makes a second call do nothing.
			if (m_oDBExec!=null)
			{
				m_oDBExec.Dispose();
				m_oDBExec = null;
			}
		}

		/// <summary>
		/// The cast throws InvalidCastException unless the control sits on a FilesPage.
		/// </summary>
		protected void ShowErrorInfo(string sErr)
		{
			((FilesPage)Page).ShowErrorInfo(sErr);
		}

		protected void StoreException(Exception e)
		{
			// Records the exception with the current page's file name and HTTP method.
			FilesSystem.StoreException(e, System.IO.Path.GetFileName(Request.FilePath), Request.HttpMethod);
		}

		//是否本站的地址：相对地址，或协议、主机和端口都与当前请求相同
		protected bool IsSiteUrl(string url)
		{
			Uri uri;
			// A relative url is resolved against the current request; then scheme, host and port
			// are compared. "FilesUser.aspx?p=2" passes, an absolute URL on another host does not,
			// and any backslash fails.
			return Uri.TryCreate(Request.Url, url, out uri) && uri.GetLeftPart(UriPartial.Authority)==Request.Url.GetLeftPart(UriPartial.Authority) && url.IndexOf('\\')<0;
		}

		//取当前目录的虚拟路径，以'/'结尾；无效时返回默认目录
		protected string GetCurrentPath(string path, string rootDir)
		{
			// The root directory also serves as the fallback.
			return GetCurrentPath(path, rootDir, rootDir);
		}

		protected string GetCurrentPath(string path, string rootDir, string defaultDir)
		{
			if (path!=null && path!="")
			{
				// The missing slash is added before validation, so "/files/alice" returns
				// "/files/alice/"; a null, empty or invalid path returns defaultDir.
				if (!path.EndsWith("/"))
					path += "/";
				if (Str.IsVirtualPath(path))
					return path;
			}
			return defaultDir;
		}
		#endregion
	}
}
