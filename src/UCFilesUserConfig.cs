/*
 * Lets a signed-in user edit their own profile. Page_Load requires a session user collection whose
 * SpbUserID passes Str.CheckUserName, and redirects to login or logout otherwise. A GET loads the
 * user's FilesUser row through a data reader into the private fields the properties expose. A POST
 * validates the form and runs one UPDATE whose WHERE clause also matches the MD5 hash of the old
 * password, so exactly one affected row shows the old password was right. On success, the session
 * collection is refreshed with the new default directory and page sizes.
 */
using System;
using System.Collections.Specialized;
using System.Text;
using System.Data;
using System.Web.Security;

namespace RalroZo.FilesNet
{
	/// <summary>
	/// UCFilesUserConfig 的用户控件。用于在线文件浏览和管理对个人资料修改的处理
	/// </summary>
	public class UCFilesUserConfig : Skins
	{
		#region	属性成员

		private int _CurPage;
		/// <summary>
		/// 我的资料修改页当前页码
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

		private string _UserID;
		/// <summary>
		/// 修改的用户ID
		/// </summary>
		public string UserID
		{
			get
			{
				return _UserID;
			}
		}

		private string _UserPwd,_UserPwdOld;
		private string _UserType;
		/// <summary>
		/// 修改的用户类型名称
		/// </summary>
		protected string UserTypeName
		{
			get
			{
				// Grade "1" shows as administrator; any other value, including null, shows as an
				// ordinary user.
				return _UserType=="1"? "管理员" : "普通用户";
			}
		}
		/// <summary>
		/// 修改的用户类型
		/// </summary>
		protected string UserType
		{
			get
			{
				return _UserType;
			}
		}

		private string _UserFileType;
		/// <summary>
		/// 修改的用户可用的文件类型
		/// </summary>
		public string UserFileType
		{
			get
			{
				return _UserFileType!=""? _UserFileType : "*";
			}
		}
		private string _UserRootDir;
		/// <summary>
		/// 修改的用户管理区域根目录
		/// </summary>
		public string UserRootDir
		{
			get
			{
				return _UserRootDir;
			}
		}
		private string _UserDefaultDir;
		/// <summary>
		/// 修改的用户默认目录
		/// </summary>
		public string UserDefaultDir
		{
			get
			{
				return _UserDefaultDir;
			}
		}

		private int _UserMaxFileSize;
		/// <summary>
		/// 修改的用户上传文件大小限制，单位KB
		/// </summary>
		public int MaxFileSize
		{
			get
			{
				// The field is in bytes and is shown in KB, so 1048576 gives 1024. A negative
				// value shows 200.
				return _UserMaxFileSize>=0? _UserMaxFileSize/1024:200;	//200KB
			}
		}
		private int _UserDirPageSize;
		/// <summary>
		/// 修改的用户文件浏览时目录列表每页显示的数量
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
		/// 修改的用户文件浏览时文件列表每页显示的数量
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
			else if (_UserInfo["SpbUserID"]==null || !Str.CheckUserName(_UserInfo["SpbUserID"],2,12))
			{
				//重新登录
				Response.Redirect("FilesLoginOut.aspx?nTime="+nTime);
				return;
			}

			_UserID = _UserInfo["SpbUserID"];

			if (Request.RequestType=="POST")
			{
				//获取提交信息
				_UserPwd = Request.Form["UserPwd"]==null? "" : Request.Form["UserPwd"];
				_UserPwdOld = Request.Form["UserPwdOld"]==null? "" : Request.Form["UserPwdOld"];
				// UserType, UserFileType and UserRootDir are read and partly validated, but the
				// UPDATE below writes none of them. The ID and grade used come from the session.
				_UserType = Request.Form["UserType"]=="Admin"? "1" : "0";
				_UserFileType = Request.Form["UserFileType"]==null? "*" : Request.Form["UserFileType"];
				_UserRootDir = Request.Form["UserRootDir"]==null? "" : Request.Form["UserRootDir"].Trim();
				_UserDefaultDir = Request.Form["UserDefaultDir"]==null? "" : Request.Form["UserDefaultDir"];
				// The fallback here is 0, so a missing size becomes 0 bytes. The size is written
				// only when the session user's grade is "1".
				_UserMaxFileSize = (int)Math.Min(Str.CDbl(Request.Form["MaxFileSize"],0)*1024,int.MaxValue);
				_UserDirPageSize = Math.Min(200,Math.Max(2,Str.Fix(Request.Form["DirPageSize"],20)));
				_UserFilePageSize = Math.Min(200,Math.Max(2,Str.Fix(Request.Form["FilePageSize"],20)));
				
				//验证表单
				if (_UserPwdOld.Length<6 || _UserPwdOld.Length>32)
				{
					_FormItemErrInfo = "您填写的原密码不正确，请仔细检查！";
				}
				else if (_UserPwd!="" && (_UserPwd.Length<6 || _UserPwd.Length>32))
				{
					_FormItemErrInfo = "您填写的新密码不正确，请仔细检查！";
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
				else if (string.Compare(_UserInfo["UserRootDir"],0,_UserDefaultDir,0,_UserInfo["UserRootDir"].Length,true)!=0)
				{
					_FormItemErrInfo = "用户默认目录必须是用户管理目录的一部分！";
				}
				else
				{
					string strSQL;
					int iExecCount;

					// The two statements differ only in whether SpbUserPwd is set. For users whose
					// grade is not "1", UserMaxFileSize is assigned to itself, which leaves the
					// stored value unchanged.
					strSQL = _UserPwd!="" ? 
						"update FilesUser set " +
						"SpbUserPwd='"	+FormsAuthentication.HashPasswordForStoringInConfigFile(_UserPwd,"MD5")+"'," +
						"UserDefaultDir='"+ _UserDefaultDir.Replace("'","''")	+"'," +
						"UserMaxFileSize="+ (_UserInfo["SpbUserGrade"]=="1"? _UserMaxFileSize.ToString() : "UserMaxFileSize")	+"," +
						"UserDirPageSize="+ _UserDirPageSize	+"," +
						"UserFilePageSize="+ _UserFilePageSize +" " +
						"where " +
						"SpbUserID='"	+_UserID.Replace("'","''")	+"' " +
						"and SpbUserPwd='"+FormsAuthentication.HashPasswordForStoringInConfigFile(_UserPwdOld,"MD5")+"'" 
						:
						"update FilesUser set " +
						"UserDefaultDir='"+ _UserDefaultDir.Replace("'","''")	+"'," +
						"UserMaxFileSize="+ (_UserInfo["SpbUserGrade"]=="1"? _UserMaxFileSize.ToString() : "UserMaxFileSize")	+"," +
						"UserDirPageSize="+ _UserDirPageSize	+"," +
						"UserFilePageSize="+ _UserFilePageSize +" " +
						"where " +
						"SpbUserID='"	+_UserID.Replace("'","''")	+"' " +
						"and SpbUserPwd='"+FormsAuthentication.HashPasswordForStoringInConfigFile(_UserPwdOld,"MD5")+"'";

					InitConn();
					iExecCount = m_oDBExec.ExecNoneQuery(strSQL);
					// int.MinValue marks an execution failure and leads to errExecDB. Any other
					// value is a real row count.
					if (iExecCount > int.MinValue)
					{
						// Zero rows means the old password hash or the ID did not match, so the
						// message covers both cases.
						if (iExecCount==1)
						{
							DisposeConn();

							// The session copy is updated so later pages use the new directory and
							// page sizes without signing in again.
							_UserInfo["UserDefaultDir"] = _UserDefaultDir;
							_UserInfo["UserDirPageSize"] = _UserDirPageSize.ToString();
							_UserInfo["UserFilePageSize"] = _UserFilePageSize.ToString();

							_FormItemErrInfo = (_UserPwd=="")? "修改资料成功！" : "修改资料成功！请牢记您的新密码以便下次顺利登陆！";
						}
						else
						{
							DisposeConn();
							_FormItemErrInfo = "修改资料失败，可能您填写的信息不正确或未做任何修改！";
						}

                    }
					else
					{
						DisposeConn();
						ShowErrorInfo("errExecDB");
					}
				}
			}
			else if (Str.CheckUserName(_UserID,2,12))
			{
				//读取用户资料
				IDataReader oReader;

				InitConn();
				// Columns are read by position, so this select order must match the indices 0 to 7
				// below. The grade and the three sizes must be integer columns.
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
						// The reader is closed and disposed before DisposeConn, while the
						// connection it reads from is still open.
						oReader.Close();
						oReader.Dispose();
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
						// No row for the session's ID leaves the form unfilled and shows
						// userNotExist.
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

			//页面执行时间
			precessTime = (DateTime.Now.TimeOfDay - startTime).TotalMilliseconds.ToString();
		}
		#endregion
	}
}
