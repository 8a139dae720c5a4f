/*
 * Lists the users in the FilesUser table one page at a time for grade "1" users, and deletes the
 * users posted in the UserID form value. The total user count is cached in the application entry
 * FilesUserCount, which all requests share. It is read from the database only when it is missing
 * or below 1, lowered after deletes, and replaced when a page yields fewer rows than expected. The
 * page number comes from p and the page size from the UserManagePageSize setting, and together
 * they choose the rows shown.
 */
using System;
using System.Collections.Specialized;
using System.Data;
using System.Web.UI.WebControls;
using System.Configuration;

namespace RalroZo.FilesNet
{
/// <summary>
/// FilesUser 的摘要说明。
/// </summary>
public class UCFilesUser : Skins
{
	#region Prpperties

	/// <summary>
	/// 当前页码
	/// </summary>
	public int CurPage
	{
		get
		{
			return m_CurPage;
		}
	}

	private int m_SiUserCount;
	/// <summary>
	/// 数据库存储的用户总数
	/// </summary>
	public int UserCount
	{
		get
		{
			return m_SiUserCount;
		}
	}

	private int m_PageSize;
	/// <summary>
	/// 页面大小
	/// </summary>
	public int PageSize
	{
		get
		{
			return m_PageSize;
		}
	}

	private int m_PageCount;
	/// <summary>
	/// 页总数
	/// </summary>
	public int PageCount
	{
		get
		{
			return m_PageCount;
		}
	}

	#endregion

	#region UserType
	/// <summary>
	/// 显示用户类型
	/// </summary>
	public string UserType(string str)
	{
		// Grade "1" is shown as administrator, "0" as normal user, and any other value as
		// read-only user.
		switch(str)
		{
			case "1": return "管理员";
			case "0": return "普通用户";
			default: return "只读用户";
		}
	}
	#endregion

	private int m_CurPage;
	private int m_ReadCount;
	private NameValueCollection m_UserSession = null;
	private Repeater FilesUsers = null;

	protected void Page_Load(object sender, System.EventArgs e)
	{
		m_CurPage = Math.Max(Str.Fix(Request.QueryString["p"],1),1);
		// The page size defaults to 20 and is held between 2 and 200.
		m_PageSize = Math.Min(200,Math.Max(2,Str.Fix(ConfigurationSettings.AppSettings["UserManagePageSize"],20)));

		m_UserSession = Session["FilesUserInfo"] as NameValueCollection;
		if (m_UserSession == null)
		{
			Response.Redirect("FilesLogin.aspx?ref="+Str.UrlEnc(Request.Url.PathAndQuery));
		}
		if (m_UserSession["SpbUserGrade"] != "1")
		{
			ShowErrorInfo("noUserAuthorization");
		}
		else
		{
			// 创建控件
			FilesUsers = this.FindControl("FilesUsers") as Repeater;
		}

		// FilesUsers is looked up only for grade "1", so other users skip everything below.
		if(FilesUsers!=null)
		{
			InitConn();

			object oRetValue;
			if (Application["FilesUserCount"] is int)
				m_SiUserCount =  Convert.ToInt32(Application["FilesUserCount"]);
			else
				m_SiUserCount = 0;
			if (m_SiUserCount<1)
			{
				oRetValue = m_oDBExec.ExecScalar("Select Count(*) from FilesUser");
				if (oRetValue != null)
				{
					m_SiUserCount = Convert.ToInt32(oRetValue);
					Application.Lock();
					Application["FilesUserCount"] = m_SiUserCount;
					Application.UnLock();
				}
				else
				{
					DisposeConn();
					ShowErrorInfo("errReadDB");
				}
			}
			if (Request.RequestType == "POST")
			{
				string _qString = Request.Form["UserID"];
				if (_qString!=null && _qString.Trim()!="")
				{
					// Posted IDs are comma-separated. Single quotes are doubled, and each comma
					// becomes another OR condition. Example: "a,b" gives where SpbUserID='a' or
					// SpbUserID='b'.
					_qString = "Delete from FilesUser where SpbUserID='"+_qString.Replace("'","''").Replace(",", "' or SpbUserID='")+"'";
					int iRet = m_oDBExec.ExecNoneQuery(_qString);
					// The deleted row count is subtracted from the cached total; a negative return
					// leaves the total unchanged.
					if (iRet > -1)
					{
						m_SiUserCount = m_SiUserCount-iRet;
						Application.Lock();
						Application["FilesUserCount"] = m_SiUserCount;
						Application.UnLock();
						Response.Write("<!--删除用户数："+iRet+" 人-->\r\n");
					}
				}
			}

			// Rounds up. Example: 45 users at 20 per page give 2, and since 2.25 > 2 one more page
			// is added, for 3. With no users, PageCount is 0 and the current page becomes 0.
			m_PageCount=m_SiUserCount/m_PageSize;
			if ((double)m_SiUserCount/m_PageSize > m_PageCount)	//如果还多出一点不到一整页
				m_PageCount++;
			if (m_CurPage>m_PageCount) m_CurPage = m_PageCount;

			m_ReadCount = 0;
			// Reads the first CurPage*PageSize rows, and the loop below skips the rows of earlier
			// pages, so the repeater binds to what remains. Example: page 3 of size 20 reads 60
			// rows, skips 40 and shows up to 20.
			IDataReader dr = m_oDBExec.ExecReader("Select top "+(m_CurPage*m_PageSize).ToString()+" SpbUserID,SpbUserGrade,UserFileType,UserRootDir,UserMaxFileSize/1024 as MaxFileSize from FilesUser");
			
			if (dr != null)
			{
				while (m_ReadCount < ( (m_CurPage-1)*m_PageSize) && dr.Read()) 
				{
					m_ReadCount ++;
				}

				FilesUsers.DataSource = dr;
				FilesUsers.DataBind();

				dr.Close();			
			}
			DisposeConn();

			// m_ReadCount counts the skipped rows plus each repeater item, when
			// FilesUsers_ItemCreated is attached. A smaller count than expected means the cached
			// total is out of date, so it is replaced.
			if (m_ReadCount < Math.Min(m_SiUserCount,(m_CurPage)*m_PageSize))	//估计中途有人删除了一些用户，所以修改一下总登录数
			{
				Application.Lock();
				Application["FilesUserCount"] = m_ReadCount;
				Application.UnLock();
			}
		}
		precessTime = (DateTime.Now.TimeOfDay.Subtract(startTime)).TotalMilliseconds.ToString();
	}

    protected void FilesUsers_ItemCreated(object sender, System.Web.UI.WebControls.RepeaterItemEventArgs e)
    {
        m_ReadCount++;
    }
}
}
