/*
 * Lets an administrator edit any user. Page_Load requires a session user collection with
 * SpbUserGrade "1". A POST that carries UserID is validated like the add-user form and runs one
 * UPDATE keyed only on SpbUserID, redirecting to the list page when exactly one row changes. Other
 * requests read the "id" query value and load that FilesUser row into the private fields, which
 * the properties and GetCheckAttr feed to the form. Problems are reported through FormItemErrInfo
 * or ShowErrorInfo.
 */
using System;
using System.Collections.Specialized;
using System.Text;
using System.Data;
using System.Web.Security;

namespace RalroZo.FilesNet
{
	/// <summary>
	/// UCFilesUserModify 的用户控件。用于在线文件浏览和管理对用户修改的处理
	/// </summary>
	public class UCFilesUserModify : Skins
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
		/// 要修改的用户ID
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
		/// 要修改的用户密码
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
		/// 要修改的用户可用的文件类型
		/// </summary>
		public string UserFileType
		{
			get
			{
				return _UserFileType;
			}
		}
		private string _UserFileType;
		/// <summary>
		/// 要修改的用户管理区域根目录
		/// </summary>
		public string UserRootDir
		{
			get
			{
				return _UserRootDir;
			}
		}
		private string _UserRootDir;
		/// <summary>
		/// 要修改的用户默认目录
		/// </summary>
		public string UserDefaultDir
		{
			get
			{
				return _UserDefaultDir;
			}
		}
		private string _UserDefaultDir;

		private string _UserType;
		/// <summary>
		/// 要修改的用户类型选择项的选中属性值
		/// </summary>
		protected string GetCheckAttr(int iType)
		{
			// Marks the radio button whose type matches. With _UserType "1", GetCheckAttr(1) gives
			// " checked" and GetCheckAttr(0) gives "".
			return _UserType!=iType.ToString()? "" : " checked";
		}

		private int _UserMaxFileSize;
		/// <summary>
		/// 要修改的用户上传文件大小限制，单位KB
		/// </summary>
		public int MaxFileSize
		{
			get
			{
				// Converts stored bytes to KB: 307200 shows 300, and a negative value shows 200.
				return _UserMaxFileSize>=0? _UserMaxFileSize/1024:200;	//200KB
			}
		}

		private int _UserDirPageSize;
		/// <summary>
		/// 要修改的用户文件浏览时目录列表每页显示的数量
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
		/// 要修改的用户文件浏览时文件列表每页显示的数量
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

			//错误控件
			cTmpCtrl = FindControl("FormItemErr");

			//获取用户信息
			_UserInfo = (NameValueCollection)Session["FilesUserInfo"];
			if (_UserInfo==null)
			{
				//未登录
				Response.Redirect("FilesLogin.aspx?ref="+Str.UrlEnc(Request.Url.PathAndQuery));
				return;
			}

			if (_UserInfo["SpbUserGrade"]!="1")
			{
				//权限不够
				ShowErrorInfo("noUserAuthorization");
			}
			else if (Request.RequestType=="POST" && Request.Form["UserID"]!=null)
			{
				string strSQL;

				//获取提交信息
				_UserID = Request.Form["UserID"].Trim();
				_UserPwd = Request.Form["UserPwd"]==null? "" : Request.Form["UserPwd"];
				// A missing or unknown type becomes grade "-1", which the UPDATE writes unquoted.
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
				_UserRootDir = Request.Form["UserRootDir"]==null? "" : Request.Form["UserRootDir"];
				_UserDefaultDir = Request.Form["UserDefaultDir"]==null? "" : Request.Form["UserDefaultDir"];
				// The fallback is 0, so a blank size is stored as 0 bytes. The int.MaxValue cap
				// keeps the cast from overflowing.
				_UserMaxFileSize = (int)Math.Min(Str.CDbl(Request.Form["MaxFileSize"],0)*1024,int.MaxValue);
				_UserDirPageSize = Math.Min(200,Math.Max(2,Str.Fix(Request.Form["DirPageSize"],20)));
				_UserFilePageSize = Math.Min(200,Math.Max(2,Str.Fix(Request.Form["FilePageSize"],20)));

				//验证表单
				if (Str.GetByteLength(_UserID)<3 || Str.GetByteLength(_UserID)>12)
				{
					_FormItemErrInfo = "用户名只能由3到12个英文或2-6个中文组成！";
				}
				else if (!Str.CheckUserName(_UserID,2,12))
				{
					_FormItemErrInfo = "您提交的用户名称含有特殊字符，请仔细检查！";
				}
				else if (_UserPwd!="" && (_UserPwd.Length<6 || _UserPwd.Length>32))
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
					int iExecCount;

					// No old password is needed here, since the WHERE clause matches only the ID.
					// Grade, file types, root and sizes are all overwritten.
					strSQL = _UserPwd!="" ?
						"update FilesUser set " +
						"SpbUserPwd='"	+FormsAuthentication.HashPasswordForStoringInConfigFile(_UserPwd,"MD5")+"'," +
						"SpbUserGrade="	+_UserType	+"," +
						"UserFileType='"+ _UserFileType.Replace("'","''")	+"'," +
						"UserRootDir='"	+ _UserRootDir.Replace("'","''")	+"'," +
						"UserDefaultDir='"+ _UserDefaultDir.Replace("'","''")	+"'," +
						"UserMaxFileSize="+ _UserMaxFileSize	+"," +
						"UserDirPageSize="+ _UserDirPageSize	+"," +
						"UserFilePageSize="+ _UserFilePageSize	+" " +
						"where SpbUserID='"+ _UserID.Replace("'","''") +"'"
						:
						"update FilesUser set " +
						"SpbUserGrade="	+_UserType	+"," +
						"UserFileType='"+ _UserFileType.Replace("'","''")	+"'," +
						"UserRootDir='"	+ _UserRootDir.Replace("'","''")	+"'," +
						"UserDefaultDir='"+ _UserDefaultDir.Replace("'","''")	+"'," +
						"UserMaxFileSize="+ _UserMaxFileSize	+"," +
						"UserDirPageSize="+ _UserDirPageSize	+"," +
						"UserFilePageSize="+ _UserFilePageSize	+" " +
						"where SpbUserID='"+ _UserID.Replace("'","''") +"'";

					InitConn();
					iExecCount = m_oDBExec.ExecNoneQuery(strSQL);
					if (iExecCount > int.MinValue)
					{
						// Zero rows means no user with that ID matched, so the page stays with a
						// message instead of redirecting.
						if (iExecCount==1)
						{
							DisposeConn();

							//修改控件显示
							if (cTmpCtrl!=null)
								cTmpCtrl.Visible = false;

							//跳转到用户管理页
							Response.Redirect("FilesUser.aspx?p="+CurPage);
						}
						else
						{
							DisposeConn();
							_FormItemErrInfo = "修改失败，可能该用户已被删除或未更改资料！";
						}
					}
					else
					{
						// LastException is read before DisposeConn. JsParamEnc with
						// SingleQuotation encodes it for the single-quoted alert string inside the
						// link.
						_FormItemErrInfo = "修改用户失败，执行SQL语句时<a href='javascript:void(0)' onclick=\"alert('详细错误信息：\\n\\n"+
							Str.JsParamEnc(Convert.ToString(m_oDBExec.LastException),EnumScriptQuotationType.SingleQuotation)+
							"')\">发生错误</a>！";

						DisposeConn();
					}
				}
			}
			else
			{
				// A missing "id" becomes an empty string, which then goes through CheckUserName
				// like any other value.
				_UserID = Request.QueryString["id"]==null? "" : Request.QueryString["id"].Trim();
				if (Str.CheckUserName(_UserID,2,12))
				{
					//读取用户资料
					IDataReader oReader;

					InitConn();
					// Columns are read by position, so this select order must match indices 0 to 7
					// below.
					oReader = m_oDBExec.ExecReader("select SpbUserID,SpbUserGrade,UserFileType,UserRootDir,UserDefaultDir,UserMaxFileSize,UserDirPageSize,UserFilePageSize from FilesUser where SpbUserID='"+ _UserID.Replace("'","''") +"'");
					if (oReader!=null)
					{
						if (oReader.Read())
						{
							//成功读取数据
							_UserID = oReader.GetString(0);
							_UserType = oReader.GetInt32(1).ToString();
							_UserFileType = oReader.GetString(2);
							_UserRootDir = oReader.GetString(3);
							_UserDefaultDir = oReader.GetString(4);
							_UserMaxFileSize = oReader.GetInt32(5);
							_UserDirPageSize = oReader.GetInt32(6);
							_UserFilePageSize = oReader.GetInt32(7);
							oReader.Close();
							DisposeConn();

							//修改控件显示
							if (cTmpCtrl!=null)
								cTmpCtrl.Visible = false;
						}
						else
						{
							//数据不存在
							oReader.Close();
							oReader.Dispose();
							DisposeConn();
							// No matching row shows userNotExist after the reader and connection
							// are released.
							ShowErrorInfo("userNotExist");
						}
					}
					else
					{
						//读取数据失败
						DisposeConn();
						ShowErrorInfo("errReadDB");
					}
				}
				else
				{
					//用户ID错误
					ShowErrorInfo("errUserID");
				}
			}

			//页面执行时间
			precessTime = (DateTime.Now.TimeOfDay - startTime).TotalMilliseconds.ToString();
		}
		#endregion
	}
}
