/*
 * Saves files posted to the page into the current directory, after the same session and
 * root-directory checks the other pages use. Each file is reported as a row of the upFileInfo
 * table, which is bound to the upFilesInfo repeater. Users whose grade is not 1 are limited to
 * types in UserFileType and to files smaller than UserMaxFileSize. Users of grade 1 have neither
 * limit and, through the RarExtract form value, can have uploaded .rar files unpacked by
 * FilesRar.exe into the same directory. When no files are posted, the page only hides the result
 * list and, for users whose grade is not 1, the RarExtract option.
 */
using System;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Diagnostics;
using System.Collections.Specialized;

namespace RalroZo.FilesNet
{
/// <summary>
/// FilesUpload 的摘要说明。
/// </summary>
public class UCFilesUpload : Skins
{
	#region Prpperties

	private string m_CurrentPath = null;
	/// <summary>
	/// 当前路径
	/// </summary>
	protected string CurrentPath
	{
		get {return m_CurrentPath;}
	}

	private int m_iUploadCount = 0;
	/// <summary>
	/// 上传文件成功计数
	/// </summary>
	protected int UploadCount
	{
		get
		{
			return m_iUploadCount;
		}
	}

	private int m_iUpFailCount = 0;
	/// <summary>
	/// 上传文件失败计数
	/// </summary>
	protected int UpFailCount
	{
		get 
		{
			return m_iUpFailCount;
		}
	}

	private int m_MaxFileSize = 0;
	/// <summary>
	/// 可以上传最大文件尺寸，是字节！
	/// </summary>
	protected int MaxFileSize
	{
		get
		{
			return m_MaxFileSize;
		}
	}


	/// <summary>
	/// Columns are added only when files were posted, so on other requests the table has none.
	/// </summary>
	protected DataTable oDTable = new DataTable("upFileInfo");
	/// <summary>
	/// 允许上传的文件类型
	/// </summary>
	protected string AuthFileType
	{
		get
		{
			return m_UserSession["UserFileType"];
		}
	}
	private DataColumn oDSubColumn = null;
	private DataRow oDSubRow = null;

	#endregion

	/// <summary>
	/// Set in Page_Load and read by AuthFileType, so it holds a value only after the session check.
	/// </summary>
	NameValueCollection m_UserSession = null;

	protected void Page_Load(object sender, System.EventArgs e)
	{
		#region 检查权限
		m_UserSession = Session["FilesUserInfo"] as NameValueCollection;
		if (m_UserSession == null)
		{
			Response.Redirect("FilesLogin.aspx?ref="+Str.UrlEnc(Request.Url.PathAndQuery));
		}
		if (m_UserSession["SpbUserGrade"] == "-1")
		{
			ShowErrorInfo("noFileAuthorization");
			return;
		}
        
		if (m_UserSession["SpbUserGrade"] == "1")
		{
			// Grade "1" gets int.MaxValue. Other users get UserMaxFileSize through Str.Fix, with a
			// default of 204800 bytes and a floor of 0.
			m_MaxFileSize = int.MaxValue;
		}
		else
		{
			m_MaxFileSize = Math.Min(Math.Max(Str.Fix(m_UserSession["UserMaxFileSize"],204800),0),int.MaxValue);
		}
		// A POST reads path from the form; other requests read it from the query string.
		m_CurrentPath = GetCurrentPath(Request.HttpMethod=="POST"?Request.Form["path"]:Request.QueryString["path"], m_UserSession["UserRootDir"]);
		if (Str.Fix(m_UserSession["SpbUserGrade"],0)!=1 && m_CurrentPath.ToLower().IndexOf(m_UserSession["UserRootDir"].ToLower())!=0)
		{
			ShowErrorInfo("noDirAuthorization");
			return;
		}
		#endregion

		HttpFileCollection hFiles = Request.Files;
		if (hFiles!=null && hFiles.Count>0)
		{
			int iFileNum = hFiles.Count;
			bool bRarExtract;
			string filename;
			Process _oProcess = null;
			ProcessStartInfo _ProcessInfo = null;

			// Unpacking is set up only for grade 1 with RarExtract "true". Otherwise _oProcess and
			// _ProcessInfo stay null, and bRarExtract guards every later use.
			if (Str.Fix(m_UserSession["SpbUserGrade"],0)==1 && Request.Form["RarExtract"]=="true")
			{
				bRarExtract = true;
				_oProcess = new Process();
				_ProcessInfo = new ProcessStartInfo(Request.MapPath("FilesRar.exe"));
				_ProcessInfo.RedirectStandardOutput = false;
				_oProcess.StartInfo = _ProcessInfo;
			}
			else
			{
				bRarExtract = false;
			}

			oDSubColumn = new DataColumn();
			oDSubColumn.DataType = Type.GetType("System.Int32");
			oDSubColumn.ColumnName = "upNum";
			oDSubColumn.AutoIncrement = true;
			oDSubColumn.AutoIncrementSeed = 1;
			oDSubColumn.AutoIncrementStep = 1;
			oDTable.Columns.Add(oDSubColumn);
			oDSubColumn = new DataColumn();
			oDSubColumn.DataType = Type.GetType("System.String");
            oDSubColumn.ColumnName = "sourceFile";
			oDTable.Columns.Add(oDSubColumn);
			oDSubColumn = new DataColumn();
			oDSubColumn.DataType = Type.GetType("System.String");
			oDSubColumn.ColumnName = "destFile";
			oDTable.Columns.Add(oDSubColumn);
			oDSubColumn = new DataColumn();
			oDSubColumn.DataType = Type.GetType("System.String");
			oDSubColumn.ColumnName = "upState";
			oDTable.Columns.Add(oDSubColumn);
            oDSubColumn = new DataColumn();
            oDSubColumn.DataType = Type.GetType("System.String");
            oDSubColumn.ColumnName = "fileSize";
            oDTable.Columns.Add(oDSubColumn);
            
			for (int i=0; i<iFileNum; i++)
			{
				HttpPostedFile hPostedFile = hFiles[i];
				// A file whose type the user may not upload is skipped, with no row and no failure
				// count.
				if (m_UserSession["SpbUserGrade"] == "1" || Str.CheckFileType(m_UserSession["UserFileType"], hPostedFile.FileName))
				{
					// An empty file, or for grades other than 1 a file of MaxFileSize bytes or
					// more, goes to the failure row below. Example: with a limit of 204800, a file
					// of exactly 204800 bytes fails because the test is strict.
					if (hPostedFile.ContentLength>0 && (m_UserSession["SpbUserGrade"] == "1" || hPostedFile.ContentLength < m_MaxFileSize))
					{
						// The client's name has '/' turned into '\\' before it goes through
						// Str.GetExtName with '\\'; an empty result falls back to the full posted
						// name.
						filename = Str.GetExtName(hPostedFile.FileName.Replace('/','\\'),'\\');
						if (filename == "")
						{
							filename = hPostedFile.FileName;
						}
						filename = Request.MapPath(m_CurrentPath+filename);

						oDSubRow = oDTable.NewRow();
						oDSubRow["sourceFile"] = hPostedFile.FileName;
						// destFile shows the virtual path: the current path plus the saved file
						// name.
						oDSubRow["destFile"] = m_CurrentPath+System.IO.Path.GetFileName(filename);
						try
						{
							hPostedFile.SaveAs(filename);
							oDSubRow["upState"] = "√";
							m_iUploadCount++;
						}
						catch(Exception ex)
						{
							oDSubRow["upState"] = "×";
							m_iUpFailCount ++;
							StoreException(ex);
						}
						oDSubRow["fileSize"] = hPostedFile.ContentLength.ToString();
						oDTable.Rows.Add(oDSubRow);

						// Unpacking reuses the one Process object. Close releases it right after
						// Start, so the upload does not wait for extraction to finish.
						if (bRarExtract && hPostedFile.FileName.Length>4 && hPostedFile.FileName.Substring(hPostedFile.FileName.Length-4,4).ToLower()==".rar")
						{
							try
							{
								_ProcessInfo.Arguments="x -p- -o+ -- \""+filename+"\" \""+Request.MapPath(m_CurrentPath)+"\"";
								_oProcess.Start();
								_oProcess.Close();
							}
							catch(Exception ex)
							{
								StoreException(ex);
							}
						}
					}
					else
					{
						m_iUpFailCount++;
						oDSubRow = oDTable.NewRow();
						oDSubRow["sourceFile"] = hPostedFile.FileName;
						oDSubRow["destFile"] = "....";
						oDSubRow["upState"] = "×";
						// A size at or above MaxFileSize is wrapped in red font markup for the
						// listing; an empty file keeps a plain 0.
						if (hPostedFile.ContentLength < m_MaxFileSize)
						{
							oDSubRow["fileSize"] = hPostedFile.ContentLength.ToString();
						}
						else
						{
							oDSubRow["fileSize"] = "<font color='#FF3333'>"+hPostedFile.ContentLength.ToString()+"</font>";
						}
						oDTable.Rows.Add(oDSubRow);
					}
				}
			}
			if (bRarExtract)
				_oProcess.Dispose();

			// Results are bound only when the page has a Repeater named upFilesInfo; the upload
			// form is then hidden.
			Control _oUpFilesInfo = this.FindControl("upFilesInfo");
			if (_oUpFilesInfo is Repeater)
			{
				Repeater _oRepeater = (Repeater)_oUpFilesInfo;
				_oRepeater.DataSource=oDTable;
				_oRepeater.DataBind();
			}
			Control _oFormUpload = this.FindControl("formUpload");
			if (_oFormUpload != null)
			{
				_oFormUpload.Visible=false;
			}
		}
		else
		{
			if (Str.Fix(m_UserSession["SpbUserGrade"],0)!=1)
			{
				Control _oRarExtract = this.FindControl("RarExtract");
				if (_oRarExtract != null)
				{
					_oRarExtract.Visible=false;
				}
			}
			Control _oRepeaterInfo = this.FindControl("upFilesInfo");
			if (_oRepeaterInfo != null)
			{
				_oRepeaterInfo.Visible=false;
			}
		}
        precessTime = (DateTime.Now.TimeOfDay.Subtract(startTime)).TotalMilliseconds.ToString();
	}

	/// <summary>
	/// Disposes the last column object built and the table after rendering.
	/// </summary>
	protected void Page_UnLoad(object sender, System.EventArgs e)
	{
		if (oDSubColumn!=null)
		{
			oDSubColumn.Dispose();
		}
		oDTable.Dispose();
	}
}
}
