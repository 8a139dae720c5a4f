/*
 * Serves file-manager actions on the directory named by the path query value. It first checks the
 * FilesUserInfo session login and, for users whose grade is not 1, that the path lies under the
 * user's root directory. A GET request acts on one entry named by key: delete, rename, create a
 * file or directory, or start FilesRar.exe on the current directory. A POST request acts on
 * comma-separated lists of entries from the form. copy and cut only record the selection in the
 * FilesSubCont session entry, paste replays it into the current directory, and del and ext delete
 * or unpack the listed entries. Failures go to StoreException and, for single-entry actions, to
 * ShowErrorInfo with a message key.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Collections.Specialized;

namespace RalroZo.FilesNet
{
public class UCFilesOper : Skins
{
    #region Prpperties
	/// <summary>
	/// Stays null until Page_Load resolves the request path; until then CurPath falls back to
	/// DefaultPath, so reading it earlier gives the default rather than null.
	/// </summary>
	private string m_CurPath = null;
	/// <summary>
	/// 当前路径，以'/'结尾
	/// </summary>
    public string CurPath
    { 
        get
        {
            if (m_CurPath != null) return m_CurPath;
            return DefaultPath;

        }
    }

	/// <summary>
	/// Physical path of the entry being acted on. GET sets it from CurPath plus key. POST first
	/// sets it to the current directory, and the del and ext loops then overwrite it with each
	/// listed file, so after a POST it holds the last file handled.
	/// </summary>
	private string m_SourcePath = null;
	/// <summary>
	/// 对象的绝对物理路径 
	/// </summary>
    public string SourcePath
    {
        get
        {
            if (m_SourcePath != null) return m_SourcePath;
            return Request.MapPath(DefaultPath);
        }
    }

    /// <summary>
    /// Set only on GET requests, from the key query value; KeyStr turns a null into an empty string
    /// so callers can concatenate it.
    /// </summary>
    private string m_KeyStr = null;
    public string KeyStr
    {
        get 
        {
            if (m_KeyStr != null) return m_KeyStr;
            return "";
        }
    }

    /// <summary>
    /// Page numbers for the file and directory lists, read from the f and d query values and kept
    /// at 1 or more.
    /// </summary>
    private int m_FilePage = 1;
    private int m_DirPage = 1;
    /// <summary>
    /// Filled only by the ren and renDir actions, so NewName is null for every other request.
    /// </summary>
    private string m_NewName = null;

	public string NewName
	{
		get {return m_NewName;}
	}
	public int DirPage
    {
        get { return m_DirPage; }
    }
    public int FilePage
    {
        get { return m_FilePage; }
    }

    #endregion
    protected void Page_Load(object sender, System.EventArgs e)
    {
        #region 权限检查
        // Session entry written at login; its keys SpbUserGrade, UserRootDir and UserFileType
        // drive every permission check below.
        NameValueCollection _userSession = Session["FilesUserInfo"] as NameValueCollection;
        if (_userSession == null)
        {
            // Response.Redirect with one argument ends the response by throwing
            // ThreadAbortException, so the missing session is not read further.
            Response.Redirect("FilesLogin.aspx?ref=" + Str.UrlEnc(Request.Url.PathAndQuery));
        }
        // A grade of "-1" denies all file access.
        if (_userSession["SpbUserGrade"] == "-1")
            ShowErrorInfo("noFileAuthorization");
        #endregion
        #region 初始化
		bool _SetReadOnly = false;

        // The resolved path is later joined directly with entry names, so it has to end with '/',
        // as the CurPath comment states.
        m_CurPath = GetCurrentPath( Request.QueryString["path"], _userSession["UserRootDir"]);
        // Users whose grade is not 1 may only work inside their root: the resolved path must begin
        // with UserRootDir, compared case-insensitively. Example: root "/up/tom/" and path
        // "/up/tom/docs/" give IndexOf 0 and pass; path "/up/ann/" gives -1 and fails.
        if (Str.Fix(_userSession["SpbUserGrade"],0)!=1 && m_CurPath.ToLower().IndexOf(_userSession["UserRootDir"].ToLower()) != 0)
        {
            ShowErrorInfo("noDirAuthorization");
        }
        // Math.Max keeps the page at 1 even when the query holds 0 or a negative number.
        m_FilePage = Math.Max(1,Str.Fix(Request.QueryString["f"],1));
        m_DirPage = Math.Max(1,Str.Fix(Request.QueryString["d"],1));
        #endregion
        DirectoryInfo _oDirectoryInfo;
        #region Get请求
        // Any method other than POST, HEAD included, takes the single-entry branch.
        if (Request.HttpMethod != "POST")
        {
            m_KeyStr = Request.QueryString["key"];
            // Every GET action needs a key naming one entry in the current directory, and
            // Str.IsRightName must accept it before it is mapped.
            if (m_KeyStr == null || !Str.IsRightName(m_KeyStr))
                ShowErrorInfo("errPath");

            try
            {
                // MapPath throws on a path it cannot map, and that is reported as errPath.
                m_SourcePath = Request.MapPath(m_CurPath + m_KeyStr);
            }
            catch(Exception ex)
            {
                StoreException(ex);
                ShowErrorInfo("errPath");
            }
            // A missing or unknown act value matches no case, so the request changes nothing on
            // disk.
            switch(Request.QueryString["act"])
            {
                #region 几种操作的代码
                case "del":	//删除文件
                    if (File.Exists(m_SourcePath))
                    {
                        try
                        {
                            FileAttributes _oFileAttributes = File.GetAttributes(m_SourcePath);
							// A read-only file cannot be deleted, so the flag is cleared first;
							// XOR removes it because the test just showed it is set.
							if ((_oFileAttributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
							{
								File.SetAttributes(m_SourcePath, _oFileAttributes^FileAttributes.ReadOnly);
							}
                            File.Delete(m_SourcePath);
                        }
                        catch(Exception ex)
                        {
                            StoreException(ex);
                            ShowErrorInfo("errDelFile");
                        }
                    }
                    else
                        ShowErrorInfo("fileNotExist");
                    break;
                case "delDir":	//删除目录
                    _oDirectoryInfo = new DirectoryInfo(m_SourcePath);
                    if (_oDirectoryInfo.Exists)
                    {
                        try
                        {
                            FileAttributes _DirAttributes = _oDirectoryInfo.Attributes;
							if ((_DirAttributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
							{
								_oDirectoryInfo.Attributes = _DirAttributes^FileAttributes.ReadOnly;
							}
							// Delete(true) removes the directory with all its contents. Only the
							// top directory's read-only flag is cleared beforehand, so a read-only
							// entry inside can still make the call end in errDelDir.
							_oDirectoryInfo.Delete(true);
                        }
                        catch(Exception ex)
                        {
                            StoreException(ex);
                            ShowErrorInfo("errDelDir");
                        }
                    }
                    else
                        ShowErrorInfo("dirNotExist");
                    break;
                case "ren":     //改名,改路径吧:)
                    if (File.Exists(m_SourcePath) == true)
                    {
                        // The new name is appended to the current path in the same way as key, and
                        // it must also pass Str.IsRightName.
                        m_NewName = Request.QueryString["newName"];
                        if (m_NewName == null || !Str.IsRightName(m_NewName))
                            ShowErrorInfo("errFileName");
                        string _sTargetPath = Request.MapPath(m_CurPath + m_NewName);
						// For users whose grade is not 1, the new name must carry a type allowed
						// by UserFileType, so a rename cannot turn a file into a type the user may
						// not hold.
						if (Str.Fix(_userSession["SpbUserGrade"],0)!=1 && !Str.CheckFileType(_userSession["UserFileType"],m_NewName))
						{
							ShowErrorInfo("errFileType");
						}
                        // File.Move throws when the target exists, so an existing name is reported
                        // as renFileExist before the move is tried.
                        if (! File.Exists(_sTargetPath))
                        {
                            try
                            {
                                File.Move(m_SourcePath, _sTargetPath);
                            }
                            catch (Exception ex)
                            {
                                StoreException(ex);
                                ShowErrorInfo("errRenFile");
                            }
                        }
                        else
                            ShowErrorInfo("renFileExist");
                    }
                    else
                        ShowErrorInfo("fileNotExist");
                    break;
                case "renDir":     //改名,改路径吧:)
                    _oDirectoryInfo = new DirectoryInfo(m_SourcePath);
                    if (_oDirectoryInfo.Exists == true)
                    {
                        m_NewName = Request.QueryString["newName"];
                        if (m_NewName == null || !Str.IsRightName(m_NewName))
                            ShowErrorInfo("errDirName");
                        string _sTargetPath = Request.MapPath(m_CurPath + m_NewName);
                        // Directory names are not checked against UserFileType. Only an existing
                        // directory of that name is tested here, and a file of that name makes
                        // MoveTo throw into errRenDir.
                        if (! Directory.Exists(_sTargetPath))
                        {
                            try
                            {
                                _oDirectoryInfo.MoveTo(_sTargetPath);
                            }
                            catch (Exception ex)
                            {
                                StoreException(ex);
                                ShowErrorInfo("errRenDir");
                            }
                        }
                        else
                            ShowErrorInfo("renDirExist");
                    }
                    else
                        ShowErrorInfo("dirNotExist");
                    break;
                case "creFile": //新建文件
					// For users whose grade is not 1, the new file's name must carry an allowed
					// type; creDir applies no such check.
					if (Str.Fix(_userSession["SpbUserGrade"],0)!=1 && !Str.CheckFileType(_userSession["UserFileType"],m_KeyStr))
					{
						ShowErrorInfo("errFileType");
					}
                    // The parent is the current directory itself, because m_SourcePath already
                    // points at the new entry inside it.
                    _oDirectoryInfo=new DirectoryInfo(Request.MapPath(m_CurPath));
                    if (_oDirectoryInfo.Exists == true)
                    {
                        try
                        {
							FileAttributes _DirAttributes = _oDirectoryInfo.Attributes;
							// Clears the parent's read-only flag for the create and records this
							// in _SetReadOnly, so the original attributes are put back afterwards.
							if ((_DirAttributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
							{
								_oDirectoryInfo.Attributes = _DirAttributes^FileAttributes.ReadOnly;
								_SetReadOnly = true;
							}
							FileInfo _oFileInfo = new FileInfo(m_SourcePath);
							if (_oFileInfo.Exists == true)
							{
								ShowErrorInfo("creFileExists");
							}
							else
							{
								// Create returns an open stream; closing it at once leaves an
								// empty file and frees the handle.
								_oFileInfo.Create().Close();
							}
							// The saved attributes are restored only when no step above has
							// thrown.
							if (_SetReadOnly == true)
							{
								_oDirectoryInfo.Attributes = _DirAttributes;
							}
                        }
                        catch (System.Threading.ThreadAbortException)
                        {
                        }
                        catch(Exception ex)
                        {
                            // ThreadAbortException is caught by the empty handler above, so it is
                            // neither stored nor reported as errCreFile.
                            StoreException(ex);
                            ShowErrorInfo("errCreFile");
                        }
                    }
                    else
                        ShowErrorInfo("dirNotExist");
                    break;
                case "creDir":	//新建目录
                    _oDirectoryInfo=new DirectoryInfo(Request.MapPath(m_CurPath));
                    if (_oDirectoryInfo.Exists==true)
                    {
                        try
                        {
							FileAttributes _DirAttributes = _oDirectoryInfo.Attributes;
							if ((_DirAttributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
							{
								_oDirectoryInfo.Attributes = _DirAttributes^FileAttributes.ReadOnly;
								_SetReadOnly = true;
							}
							// If a directory with the key's name already exists, it is reported as
							// creDirExists and nothing is created.
							if (Directory.Exists(m_SourcePath) == true)
							{
								ShowErrorInfo("creDirExists");
							}
							else
							{
								DirectoryEx.Mkdir(m_SourcePath);
							}
							if (_SetReadOnly == true)
							{
								_oDirectoryInfo.Attributes = _DirAttributes;
							}
                        }
                        catch (System.Threading.ThreadAbortException)
                        {
                        }
                        catch(Exception ex)
                        {
                            StoreException(ex);
                            ShowErrorInfo("errCreDir");
                        }
                    }
                    else
                        ShowErrorInfo("curDirNotExist");
                    break;
				case "rar":
					try
					{
						// Starts FilesRar.exe from the page's folder. Its arguments are a -r, an
						// archive path made of the current directory plus key, and the current
						// directory itself, so the archive is written inside the directory being
						// packed.
						Process _oProcess = Process.Start(Request.MapPath("FilesRar.exe"),"a -r -- \""+Request.MapPath(m_CurPath)+Path.DirectorySeparatorChar+m_KeyStr+"\" \""+Request.MapPath(m_CurPath)+"\"");
                        // Close and Dispose release the Process object right after Start without
                        // waiting, so the request ends while the packer may still be running, and
                        // its result is never checked.
                        _oProcess.Close();
                        _oProcess.Dispose();
					}
					catch(Exception ex)
					{
						// Failures here are only stored; no error message is shown.
						StoreException(ex);
					}
					break;
                #endregion
            }
        }
        #endregion
        #region Post请求
        else
        {
            try
            {
                // POST actions work on the current directory itself; the entry names come from the
                // form.
                m_SourcePath = Request.MapPath(m_CurPath);
            }
            catch(Exception ex)
            {
                StoreException(ex);
                ShowErrorInfo("errPath");
            }
            // If the current directory does not exist, the POST does nothing.
            if (Directory.Exists(m_SourcePath))
            {
                string _sSubFile;
                int i;
                #region 剪切和复制
                switch(Request.Form["act"])
                {
                    case "copy":
                    case "cut":
                        // copy and cut touch no files. They store the source directory, the
                        // selected names and the action for a later paste. A list that fails
                        // Str.IsRightName is stored as null and is skipped at paste time.
                        NameValueCollection _oSessionValue = new NameValueCollection();
                        _oSessionValue["SourcePath"] = m_CurPath;
                        _oSessionValue["SubDir"] = Str.IsRightName(Request.Form["SubDir"]) ? Request.Form["SubDir"] : null;
                        _oSessionValue["SubFile"] = Str.IsRightName(Request.Form["SubFile"]) ? Request.Form["SubFile"] : null;
                        _oSessionValue["act"] = Request.Form["act"];
                        Session["FilesSubCont"] = _oSessionValue;
                        break;
                    case "paste":
                        // A paste without a prior copy or cut does nothing.
                        if ((Session["FilesSubCont"] as NameValueCollection)==null)
                        {
                            break;
                        }
                        _oSessionValue = (NameValueCollection)Session["FilesSubCont"];
                        if (_oSessionValue["SourcePath"]!=null)
                        {
                            string[] _sSubFileSource = null;
                            i=0;
                            _sSubFile = _oSessionValue["SubFile"];
                            if (_sSubFile != null)
                            {
                                // The selected names arrive as one comma-separated string.
                                // GetUpperBound(0) is the last index, which is why these loops use
                                // <=.
                                _sSubFileSource = _sSubFile.Split(',');
                                int _iUpperBound1D=_sSubFileSource.GetUpperBound(0);
                                if (_oSessionValue["act"]=="cut")
                                {
                                    for (i = 0; i <= _iUpperBound1D; i++)
                                    {
                                        try
                                        {
                                            // Before mapping, each name has "ec" turned into a
                                            // comma and then "es" into "e", so a name can carry a
                                            // comma through the list. Example: "aecb" becomes
                                            // "a,b" and "nesw" becomes "new". File.Move throws if
                                            // the target exists; the error is stored and the loop
                                            // goes on.
                                            File.Move(Request.MapPath(_oSessionValue["SourcePath"]+_sSubFileSource[i].Replace("ec",",").Replace("es","e")),Request.MapPath(m_CurPath+_sSubFileSource[i].Replace("ec",",").Replace("es","e")));
                                        }
                                        catch(Exception ex)
                                        {
                                            StoreException(ex);
                                        }
                                    }
                                }
                                else
                                {
                                    for (i = 0; i <= _iUpperBound1D; i++)
                                    {
                                        try
                                        {
                                            // Copy skips any name whose target file already
                                            // exists, so nothing is overwritten.
                                            if (! File.Exists(Request.MapPath(m_CurPath+_sSubFileSource[i].Replace("ec",",").Replace("es","e"))))
                                            {
                                                File.Copy(Request.MapPath(_oSessionValue["SourcePath"]+_sSubFileSource[i].Replace("ec",",").Replace("es","e")),Request.MapPath(m_CurPath+_sSubFileSource[i].Replace("ec",",").Replace("es","e")));
                                            }
                                        }
                                        catch(Exception ex)
                                        {
                                            StoreException(ex);
                                        }
                                    }
                                }
                            }
                            _sSubFile = _oSessionValue["SubDir"];
                            if (_sSubFile != null)
                            {
                                _sSubFileSource = _sSubFile.Split(',');
                                int _iUpperBound1D=_sSubFileSource.GetUpperBound(0);
                                if (_oSessionValue["act"]=="cut")
                                {
                                    for (i = 0; i <= _iUpperBound1D; i++)
                                    {
                                        _oDirectoryInfo=new DirectoryInfo(Request.MapPath(_oSessionValue["SourcePath"]+_sSubFileSource[i].Replace("ec",",").Replace("es","e")));
                                        // A cut directory is moved only when its source exists and
                                        // no directory of that name is already in the current
                                        // directory.
                                        if (_oDirectoryInfo.Exists && ! Directory.Exists(Request.MapPath(m_CurPath+_sSubFileSource[i].Replace("ec",",").Replace("es","e"))))
                                        {
                                            try
                                            {
                                                _oDirectoryInfo.MoveTo(Request.MapPath(m_CurPath+_sSubFileSource[i].Replace("ec",",").Replace("es","e")));
                                            }
                                            catch(Exception ex)
                                            {
                                                StoreException(ex);
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    for (i = 0; i <= _iUpperBound1D; i++)
                                    {
                                        try
                                        {
                                            string _sSourcePath = Request.MapPath(_oSessionValue["SourcePath"]+_sSubFileSource[i].Replace("ec",",").Replace("es","e"));
                                            string _sTargetPath = Request.MapPath(m_CurPath+_sSubFileSource[i].Replace("ec",",").Replace("es","e"));
                                            // Copy is refused when the target path starts with the
                                            // source path, compared case-insensitively, which
                                            // stops a directory being copied into itself. Example:
                                            // source D:\site\a and target D:\site\a\a give IndexOf
                                            // 0, so the copy is skipped.
                                            if (_sTargetPath.ToLower().IndexOf(_sSourcePath.ToLower()) != 0 && ! Directory.Exists(_sTargetPath))
                                            {
                                                DirectoryEx.Copy(_sSourcePath, _sTargetPath);
                                            }
                                        }
                                        catch(Exception ex)
                                        {
                                            StoreException(ex);
                                        }
                                    }
                                }
                            }
                        }
                        // A cut selection is dropped once pasted, since its sources have moved. A
                        // copy selection stays in the session and can be pasted again.
                        if (_oSessionValue["act"]=="cut")
                            Session.Remove("FilesSubCont");
                        break;
                    case "del":
                        #region 删除目录
                        // del removes the listed directories first and the listed files second;
                        // each whole list must pass Str.IsRightName.
                        _sSubFile = Request.Form["SubDir"];
                        if (_sSubFile != null && Str.IsRightName(_sSubFile))
                        {
                            string[] _sSubFileSource = _sSubFile.Split(',');
                            for (i = 0; i < _sSubFileSource.GetLength(0); i++)
                            {
                                // Empty entries, such as the one a trailing comma leaves in
                                // "a,b,", are skipped.
                                if (_sSubFileSource[i]!="")
                                {
                                    try
                                    {
                                        _oDirectoryInfo=new DirectoryInfo(Request.MapPath(m_CurPath+_sSubFileSource[i].Replace("ec",",").Replace("es","e")));
                                        if (_oDirectoryInfo.Exists)
                                        {
                                            FileAttributes _DirAttributes = _oDirectoryInfo.Attributes;
											if ((_DirAttributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
											{
												_oDirectoryInfo.Attributes = _DirAttributes^FileAttributes.ReadOnly;
											}
											// When one directory fails, the error is stored and
											// the loop moves on to the next name.
											_oDirectoryInfo.Delete(true);
                                        }
                                    }
                                    catch(Exception ex)
                                    {
                                        StoreException(ex);
                                    }
                                }
                            }
                        }
                        #endregion
                        #region 删除文件
                        _sSubFile = Request.Form["SubFile"];
                        if (_sSubFile != null && Str.IsRightName(_sSubFile))
                        {
                            string[] _sSubFileSource = _sSubFile.Split(',');
                            for (i = 0; i < _sSubFileSource.GetLength(0); i++)
                            {
                                if (_sSubFileSource[i]!="")
                                {
                                    try
                                    {
                                        m_SourcePath = Request.MapPath(m_CurPath+_sSubFileSource[i].Replace("ec",",").Replace("es","e"));
                                        FileAttributes _oFileAttributes = File.GetAttributes(m_SourcePath);
										if ((_oFileAttributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
										{
											File.SetAttributes(m_SourcePath, _oFileAttributes^FileAttributes.ReadOnly);
										}
                                        try
                                        {
                                            // Errors from Delete itself are swallowed by the inner
                                            // empty catch and never stored, unlike errors from
                                            // reading or changing the attributes.
                                            File.Delete(m_SourcePath);
                                        }
                                        catch{}
                                    }				
                                    catch(Exception ex)
                                    {
                                        StoreException(ex);
                                    }
                                }
                            }
                        }
                        #endregion
                        break;
                    case "ext":
                        // Unpacking is limited to users whose grade is 1.
                        if (Str.Fix(_userSession["SpbUserGrade"],0)!=1)
                        {
                            ShowErrorInfo("noRarExtAuthorization");
                        }
                        _sSubFile = Request.Form["SubFile"];
                        if (_sSubFile != null && Str.IsRightName(_sSubFile))
                        {
							// _ProcessInfo is the object held by StartInfo, so setting its
							// Arguments inside the loop changes what the next Start runs. One
							// Process object serves every archive, and Close frees it after each
							// Start without waiting.
							Process _oProcess = new Process();
							ProcessStartInfo _ProcessInfo = _oProcess.StartInfo;
							_ProcessInfo.FileName = Request.MapPath("FilesRar.exe");
							_ProcessInfo.RedirectStandardOutput = false;
							_oProcess.StartInfo = _ProcessInfo;
                            string[] _sSubFileSource = _sSubFile.Split(',');
                            for (i = 0; i < _sSubFileSource.GetLength(0); i++)
                            {
                                // Names of four characters or fewer cannot hold a name plus ".rar"
                                // and are skipped. The rest are tested on the last four characters
                                // of the mapped path, case-insensitively.
                                if (_sSubFileSource[i].Length>4)
                                {
                                    try
                                    {
                                        m_SourcePath = Request.MapPath(m_CurPath+_sSubFileSource[i].Replace("ec",",").Replace("es","e"));
                                        if (m_SourcePath.Substring(m_SourcePath.Length-4,4).ToLower()==".rar")
                                        {
											// The arguments are x -p- -o+, the archive path, and
											// the current directory as the destination.
											_ProcessInfo.Arguments = "x -p- -o+ -- \""+m_SourcePath+"\" \""+Request.MapPath(m_CurPath)+"\"";
											_oProcess.Start();
                                            _oProcess.Close();
                                        }
                                    }				
                                    catch(Exception ex)
                                    {
                                        StoreException(ex);
                                    }
                                }
                            }
							_oProcess.Dispose();
                        }
                        break;
                }
                #endregion
            }
		}
		#endregion
		// precessTime holds the milliseconds elapsed since startTime, measured as time of day, as
		// text.
		precessTime = (DateTime.Now.TimeOfDay.Subtract(startTime)).TotalMilliseconds.ToString();
	}
}
}
