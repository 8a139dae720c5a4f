/*
 * Renders a paged listing of the subdirectories and files under a requested virtual path for the
 * signed-in user. Page_Load reads the session user record, redirecting to the login page when it
 * is absent. It then clamps page sizes and page numbers, resolves and maps the path, and shows or
 * hides skin panels by user grade and by whether the path lies under the user's root. When the
 * directory exists, the SubDirs repeater is bound to one page of folder names and the SubFiles
 * repeater to one page of FileInfo objects. The counts and page numbers computed along the way are
 * exposed as read-only properties.
 */
using System;
using System.IO;
using System.Collections.Specialized;
using System.Web.UI;
using System.Web.UI.WebControls;

 namespace RalroZo.FilesNet
{
	public class UCFilesIndex : Skins
	{
		#region Private members
		/// <summary>
		/// Requested page numbers are 1-based and are clamped into 1..page count once the entry
		/// counts are known.
		/// </summary>
		int curDirPage = 0;
		int curFilePage = 0;
		int dirCount,fileCount;
		int dirPageCount,filePageCount;
		/// <summary>
		/// Page sizes come from the user record and stay 0 until Page_Load clamps them.
		/// </summary>
		int filePageSize = 0;
		int dirPageSize = 0;
		/// <summary>
		/// Reused buffer that holds the directory paths first, then the file paths.
		/// </summary>
		string[] entries;
		string currentPath;
		string physicalPath;
		string fileFilter;
		Repeater listRepeater;
		NameValueCollection userInfo;
		#endregion

		#region Public propertys
		public string CurrentPath
		{
			get
			{
				if( currentPath != null )
					return currentPath ;
				else
					return "";
			}
		}

		public string ParentPath
		{
			get
			{
				// Falls back to the root "/" when the helper yields nothing, so the back link
				// never points at an empty path.
				if( Str.GetMainName(CurrentPath,'/') == "" )
					return "/";
				else
					return Str.GetMainName(CurrentPath,'/');
			}
		}


		public string UserRootPath
		{
			get
			{
				return userInfo["UserRootDir"] ;
			}
		}

		public string FileFilter
		{
			get
			{
				return fileFilter ;
			}
		}

		public string AuthFileType
		{
			get
			{
				return userInfo["UserFileType"] ;
			}
		}

		public int CurDirPage
		{
			get
			{
				return curDirPage ;
			}
		}

		public int CurFilePage
		{
			get
			{
				return curFilePage ;
			}
		}

		public int DirPageCount
		{
			get
			{
				return dirPageCount ;
			}
		}

		public int FilePageCount
		{
			get
			{
				return filePageCount ;
			}
		}

		public int DirectoryCount
		{
			get
			{
				return dirCount ;
			}
		}

		public int FileCount
		{
			get
			{
				return fileCount ;
			}
		}

		#endregion

		public string FilesNameEnc( string sName )
		{
			// Escapes by expansion: "e" becomes "es" before "," becomes "ec", and this order keeps
			// the "e" produced for commas from being expanded again, e.g. "a,e" gives "a,es" and
			// then "aeces".
			return sName.Replace("e","es").Replace(",","ec") ;
        }
		#region Base events
		protected void Page_Load(object sender, System.EventArgs e)
		{
			int cTmpInt;

			bool bList = true ;

			userInfo = Session["FilesUserInfo"] as NameValueCollection ;
			if( userInfo == null ) {
				// Response.Redirect ends the request, which the rest of Page_Load relies on
				// because userInfo is read below; the current path and query travel in ref so
				// login can return here.
				Response.Redirect("FilesLogin.aspx?ref="+Str.UrlEnc(Request.Url.PathAndQuery));
			}

			// Clamped to 2..200 with 20 passed to Str.Fix as the fallback, e.g. a stored 500 gives
			// 200 and a stored 0 gives 2.
			filePageSize = Math.Min(200,Math.Max(2,Str.Fix(userInfo["UserFilePageSize"],20)));
			dirPageSize = Math.Min(200,Math.Max(2,Str.Fix(userInfo["UserDirPageSize"],20)));

			// Page numbers from d and f are checked against the page counts only after each
			// listing is read.
			curDirPage = Str.Fix(Request.QueryString["d"],1);
			curFilePage = Str.Fix(Request.QueryString["f"],1);

			fileFilter = Str.GetRightFilter(Request.QueryString["FileFilter"]);
			//先求当前相对路径

			currentPath = GetCurrentPath(Request.QueryString["path"],userInfo["UserRootDir"],userInfo["UserDefaultDir"]);
			try
			{
				physicalPath = Request.MapPath(currentPath);
			}
			catch(Exception ex)
			{
				StoreException(ex);
				// On failure physicalPath stays null, so Directory.Exists below returns false and
				// no listing is built.
				ShowErrorInfo("errPath");
			}

			// Away from the root, wraps the BackToParent label text in a link to the parent path
			// that keeps the current d and f page numbers.
			if( CurrentPath != "/" )
			{
				cTmpCtrl = this.FindControl("BackToParent");
				cTmpSpbLbl = cTmpCtrl as WebControls.SpbLabel ;
				if( cTmpSpbLbl != null )
					cTmpSpbLbl.Text = "<a href=\"" + SelfName + "?path=" + Str.UrlEnc(ParentPath) + "&d=" + CurDirPage + "&f=" + CurFilePage + "\">" + cTmpSpbLbl.Text + "</a>";
			}

			//移掉命令区
			if( userInfo["SpbUserGrade"] != "1" )
			{
				// Only grade 1 users keep the command panel.
				cTmpCtrl = this.FindControl("FilesCmdExec");
				if( cTmpCtrl is WebControls.SpbPanel )
					cTmpCtrl.Visible = false ;
				
			}

			cTmpCtrl = this.FindControl("OutOfRootDir");
			// Users other than grade 1 whose path does not start with their root directory,
			// compared case-insensitively, get the OutOfRootDir panel and no listing; grade 1 may
			// browse any path.
			if( ( Str.Fix(userInfo["SpbUserGrade"],0) != 1 ) && ( currentPath.ToLower().IndexOf(userInfo["UserRootDir"].ToLower()) != 0 ) )
			{
				if( cTmpCtrl is WebControls.SpbPanel )
					cTmpCtrl.Visible = true ;

				cTmpCtrl = this.FindControl("DirNotExists");
				if( cTmpCtrl != null )
					cTmpCtrl.Visible = false ;

				cTmpCtrl = this.FindControl("DirAccessDenied");
				if( cTmpCtrl != null )
					cTmpCtrl.Visible = false ;

				cTmpCtrl = this.FindControl("FilesUserManage");
				if( cTmpCtrl != null )
					cTmpCtrl.Visible = false ;

			}
			else
			{
				if( cTmpCtrl is WebControls.SpbPanel )
					cTmpCtrl.Visible = false ;

				cTmpCtrl = this.FindControl("FilesPastCont");
				if( cTmpCtrl != null )
					cTmpCtrl.Visible = Session["FilesSubCont"] is NameValueCollection ;

				if( Str.Fix(userInfo["SpbUserGrade"],0) != 1 )
				{
					cTmpCtrl = this.FindControl("FilesUserManage");
					if( cTmpCtrl != null )
						cTmpCtrl.Visible = false ;

					cTmpCtrl = this.FindControl("FilesRarExt");
					if( cTmpCtrl != null )
						cTmpCtrl.Visible = false ;
				}

				if( Directory.Exists(physicalPath) )
				{
					cTmpCtrl = this.FindControl("DirNotExists");
					if( cTmpCtrl != null )
						cTmpCtrl.Visible = false ;

					cTmpCtrl = this.FindControl("SubDirs");
					listRepeater = cTmpCtrl as Repeater;
					if( listRepeater != null )
					{
						try
						{
							entries = Directory.GetDirectories(physicalPath);
							dirCount = entries.Length;

							// Ceiling division with a minimum of one page: 45 entries at size 20
							// gives 2.25 > 2, so 3 pages; 40 entries give 2 pages; 0 entries give
							// 1.
							if( (double)dirCount/(double)dirPageSize > dirCount/dirPageSize )
								dirPageCount = Convert.ToInt32(Math.Floor((double)dirCount/(double)dirPageSize)) + 1 ;
							else
								dirPageCount = Math.Max(1,dirCount/dirPageSize) ;

							if( curDirPage < 1 )
								curDirPage = 1 ;
							if( curDirPage > dirPageCount )
								curDirPage = dirPageCount ;

							// Entries on the current page: 45 entries, size 20, page 3 gives
							// min(20, 45-40) = 5; an empty folder gives 0 and binds an empty
							// array.
							cTmpInt = Math.Min(dirPageSize,(dirCount-(curDirPage-1)*dirPageSize)) ;
							string[] cDirs = new string[cTmpInt];
							for(int i = 0;i < cTmpInt; i++ ) {
								// Only the last segment after the platform separator, the folder
								// name, is bound.
								cDirs[i] = Str.GetExtName ( entries[(curDirPage-1)*dirPageSize+i],
									Path.DirectorySeparatorChar
									);
							}
							listRepeater.DataSource = cDirs;
							listRepeater.DataBind();

							cTmpCtrl = this.FindControl("DirAccessDenied");
							if( cTmpCtrl != null )
								cTmpCtrl.Visible = false ;
						}
						catch(UnauthorizedAccessException ex)
						{
							// Clearing bList skips the file listing and leaves DirAccessDenied
							// shown.
							bList = false ;

							cTmpCtrl = this.FindControl("DirAccessDenied");
							if( cTmpCtrl != null )
								cTmpCtrl.Visible = true ;
							StoreException(ex);
						}
						catch(Exception ex)
						{
							StoreException(ex);
							ShowErrorInfo("errListSubDir");
						}
					}
					else
					{
						cTmpCtrl = this.FindControl("DirAccessDenied");
						if( cTmpCtrl != null )
							cTmpCtrl.Visible = false ;
					}

					cTmpCtrl = this.FindControl("SubFiles");
					listRepeater = cTmpCtrl as Repeater;
					if( ( bList ) && ( listRepeater != null ) )
					{
						try
						{
							// fileFilter is applied as the GetFiles search pattern; the paging
							// below mirrors the directory paging.
							entries = Directory.GetFiles(physicalPath,fileFilter);
							fileCount = entries.Length;

							if( (double)fileCount/(double)filePageSize > fileCount/filePageSize )
								filePageCount = Convert.ToInt32(Math.Floor((double)fileCount/(double)filePageSize)) + 1 ;
							else
								filePageCount = Math.Max(1,fileCount/filePageSize) ;

							if( curFilePage < 1 )
								curFilePage = 1 ;
							if( curFilePage > filePageCount )
								curFilePage = filePageCount ;

							cTmpInt = Math.Min(filePageSize,(fileCount-(curFilePage-1)*filePageSize)) ;
							FileInfo[] cFiles = new FileInfo[cTmpInt];
							for(int i = 0; i < cTmpInt; i++)
							{
								cFiles[i] = new FileInfo(entries[(curFilePage-1)*filePageSize+i]) ;
							}
							listRepeater.DataSource = cFiles;
							listRepeater.DataBind();
						}
						catch(UnauthorizedAccessException ex)
						{
							bList = false ;

							cTmpCtrl = this.FindControl("DirAccessDenied");
							if( cTmpCtrl != null )
								cTmpCtrl.Visible = true ;

							StoreException(ex);
						}
						catch(Exception ex)
						{
							StoreException(ex);
							ShowErrorInfo("errListSubFile");
						}
					}
				}
				else
				{
					cTmpCtrl = this.FindControl("DirAccessDenied");
					if( cTmpCtrl != null )
						cTmpCtrl.Visible = false ;
				}
			}
			// Milliseconds elapsed since startTime, measured on the time of day.
			this.precessTime = ( ( DateTime.Now.TimeOfDay ).Subtract(startTime) ).TotalMilliseconds.ToString();
		}
		#endregion

		#region Protected event
		/// <summary>
		/// Casts a repeater data item back to FileInfo; any other item type throws
		/// InvalidCastException.
		/// </summary>
		protected FileInfo GetFileInfo(Object oF)
		{
			return (FileInfo)oF ;
		}
		#endregion
	}
}
