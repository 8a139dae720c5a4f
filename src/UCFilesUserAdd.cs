/*
 * Handles an administrator's add-user form. Page_Load reads and normalizes every posted field into
 * private fields, then requires a session user collection (otherwise redirecting to the login
 * page) whose SpbUserGrade is "1". On POST the fields are validated in order, and the first
 * failure stops with a message in FormItemErrInfo. When all checks pass, one FilesUser row is
 * inserted with an MD5-hashed password, the cached Application user count is bumped, and the
 * browser goes back to the user list. A non-POST request only hides the FormItemErr control.
 */
using System;
using System.Collections.Specialized;
using System.Web.Security;

namespace RalroZo.FilesNet
{
	/// <summary>
	/// UCFilesUserAdd 的用户控件。用于在线文件浏览和管理对添加用户的处理
	/// </summary>
	public class UCFilesUserAdd : Skins
	{
		#region	属性成员

		private int _CurPage;
		/// <summary>
		/// 用户管理列表当前页码
		/// </summary>
		public int CurPage
		{
			get
			{
				return _CurPage;
			}
		}

		private string _FormItemErrInfo = "";
		/// <summary>
		/// 表单提交错误信息
		/// </summary>
		public string FormItemErrInfo
		{
			get
			{
				return _FormItemErrInfo;
			}
		}

		/// <summary>
		/// 添加的用户ID
		/// </summary>
		public string UserID
		{
			get
			{
				return _UserID;
			}
		}
		private string _UserID;
		/// <summary>
		/// 添加的用户密码
		/// </summary>
		public string UserPwd
		{
			get
			{
				return _UserPwd;
			}
		}
		private string _UserPwd;

		/// <summary>
		/// 添加的用户可用的文件类型
		/// </summary>
		public string UserFileType
		{
			get
			{
				return _UserFileType!=""? _UserFileType : "*";
			}
		}
		private string _UserFileType;
		/// <summary>
		/// 添加的用户管理区域根目录
		/// </summary>
		public string UserRootDir
		{
			get
			{
				return _UserRootDir!=""? _UserRootDir : "/";
			}
		}
		private string _UserRootDir;
		/// <summary>
		/// 添加的用户默认目录
		/// </summary>
		public string UserDefaultDir
		{
			get
			{
				return _UserDefaultDir!=""? _UserDefaultDir : "/";
			}
		}
		private string _UserDefaultDir;

		private string _UserType;
		private int _UserMaxFileSize;
		/// <summary>
		/// 添加的用户上传文件大小限制，单位KB
		/// </summary>
		public int MaxFileSize
		{
			get
			{
				// _UserMaxFileSize holds bytes, so this converts back to KB: 204800 gives 200, and
				// a negative value shows 200.
				return _UserMaxFileSize>=0? _UserMaxFileSize/1024:200;	//200KB
			}
		}
		private int _UserDirPageSize;
		/// <summary>
		/// 添加的用户文件浏览时目录列表每页显示的数量
		/// </summary>
		public int DirPageSize
		{
			get
			{
				return _UserDirPageSize;
			}
		}
		private int _UserFilePageSize;
		/// <summary>
		/// 添加的用户文件浏览时文件列表每页显示的数量
		/// </summary>
		public int FilePageSize
		{
			get
			{
				return _UserFilePageSize;
			}
		}

		private NameValueCollection _UserInfo;
		#endregion
		#region	页面加载事件处理
		protected void Page_Load(object sender, System.EventArgs e)
		{
			//获取当前页码
			_CurPage = Math.Max(Str.Fix(Request.QueryString["p"],1),1);

			//获取提交的添加用户表单
			_UserID = Request.Form["UserID"]==null? "" : Request.Form["UserID"].Trim();
			_UserPwd = Request.Form["UserPwd"]==null? "" : Request.Form["UserPwd"].Trim();
			// Anything other than "Admin" or "Normal", including a missing field, becomes grade
			// "-1" and is inserted as is. Only these three fixed strings reach the SQL unquoted as
			// the grade.
			switch (Request.Form["UserType"])
			{
				case "Admin":
					_UserType = "1";
					break;
				case "Normal":
					_UserType = "0";
					break;
				default:
					_UserType = "-1";
					break;
			}
			_UserFileType = Request.Form["UserFileType"]==null? "*" : Request.Form["UserFileType"].Trim();
			_UserRootDir = Request.Form["UserRootDir"]==null? "" : Request.Form["UserRootDir"].Trim();
			_UserDefaultDir = Request.Form["UserDefaultDir"]==null? "" : Request.Form["UserDefaultDir"].Trim();
			// The form gives KB and the field stores bytes, so 1.5 becomes 1536. Math.Min against
			// int.MaxValue keeps the cast to int from overflowing on huge inputs.
			_UserMaxFileSize = (int)Math.Min(Str.CDbl(Request.Form["MaxFileSize"],200)*1024,int.MaxValue);
			// Page sizes are clamped to 2..200: 500 becomes 200 and 0 becomes 2.
			_UserDirPageSize = Math.Min(200,Math.Max(2,Str.Fix(Request.Form["DirPageSize"],20)));
			_UserFilePageSize = Math.Min(200,Math.Max(2,Str.Fix(Request.Form["FilePageSize"],20)));

			//错误控件
			cTmpCtrl = FindControl("FormItemErr");

			//获取用户信息
			_UserInfo = Session["FilesUserInfo"] as NameValueCollection;
			if (_UserInfo==null)
			{
				//未登录
				Response.Redirect("FilesLogin.aspx?ref="+Str.UrlEnc(Request.Url.PathAndQuery));
				return;
			}

			// Only grade "1" may add users. Anyone else gets noUserAuthorization, and the form is
			// ignored.
			if (_UserInfo["SpbUserGrade"]!="1")
			{
				//权限不够
				ShowErrorInfo("noUserAuthorization");
			}
			else if (Request.RequestType=="POST")
			{
				string strSQL = "";

				// The name's byte length must be 3 to 12. According to the message, that means 3
				// to 12 English or 2 to 6 Chinese characters.
				if (Str.GetByteLength(_UserID)<3 || Str.GetByteLength(_UserID)>12)
				{
					_FormItemErrInfo = "用户名只能由3到12个英文或2-6个中文组成！";
				}
				else if (!Str.CheckUserName(_UserID,2,12))
				{
					_FormItemErrInfo = "您提交的用户名称含有特殊字符，请仔细检查！";
				}
				else if (_UserPwd.Length<6 || _UserPwd.Length>32)
				{
					_FormItemErrInfo = "您填写的用户密码不正确，请仔细检查！";
				}
				else if (_UserFileType=="")
				{
					_FormItemErrInfo = "您填写的用户文件类型不正确，请仔细检查！";
				}
				else if (!Str.IsVirtualPath(_UserRootDir))
				{
					_FormItemErrInfo = "您填写的用户管理目录不正确，请仔细检查！";
				}
				else if (!Str.IsVirtualPath(_UserDefaultDir))
				{
					_FormItemErrInfo = "您填写的用户默认目录不正确，请仔细检查！";
				}
				else if (string.Compare(_UserRootDir,0,_UserDefaultDir,0,_UserRootDir.Length,true)!=0)
				{
					_FormItemErrInfo = "用户默认目录必须是用户管理目录的一部分！";
				}
				else
				{
					// Text values have their single quotes doubled before being quoted. Numbers
					// come from int fields, and the grade comes from the switch above.
					strSQL = "insert into FilesUser (" +
						"SpbUserID," +
						"SpbUserPwd," +
						"SpbUserGrade," +
						"UserFileType," +
						"UserRootDir," +
						"UserDefaultDir," +
						"UserMaxFileSize," +
						"UserDirPageSize," +
						"UserFilePageSize" +
						") values (" +
						"'"+ _UserID.Replace("'","''")	+"'," +
						"'"+ FormsAuthentication.HashPasswordForStoringInConfigFile(_UserPwd,"MD5") +"'," +
						_UserType	+"," +
						"'"+ _UserFileType.Replace("'","''")	+"'," +
						"'"+ _UserRootDir.Replace("'","''")	+"'," +
						"'"+ _UserDefaultDir.Replace("'","''")	+"'," +
						_UserMaxFileSize	+"," +
						_UserDirPageSize	+"," +
						_UserFilePageSize +
						")";

					InitConn();
					// ExecNoneQuery returns the affected row count, or int.MinValue on failure.
					// Only a positive count is treated as success; a duplicate ID or any other
					// failure falls to the else branch.
					if (m_oDBExec.ExecNoneQuery(strSQL)>0)
					{
						DisposeConn();

						//修改控件显示
						if (cTmpCtrl!=null)
							cTmpCtrl.Visible = false;

						//更新应用程序中的变量
						if (Application["FilesUserCount"] is int)
						{
							Application.Lock();
							Application["FilesUserCount"] = Convert.ToInt32(Application["FilesUserCount"])+1;
							Application.UnLock();
						}
						//跳转到用户管理页
						Response.Redirect("FilesUser.aspx?p="+CurPage);
					}
					else
					{
						DisposeConn();
						_FormItemErrInfo = "添加用户失败，可能该用户已存在与数据库中！";
					}
				}
			}
			else
			{
				//修改控件显示
				if (cTmpCtrl!=null)
					cTmpCtrl.Visible = false;
			}

			//页面执行时间
			precessTime = (DateTime.Now.TimeOfDay - startTime).TotalMilliseconds.ToString();
		}
		#endregion
	}
}
