/*
 * Shows a text file for editing, or saves the posted text back to it, depending on whether the
 * form posts act=saveEdit. Page_Load takes the key from the form when saving and from the query
 * string otherwise. It checks the session, grade, path, root and file type, then reads or writes
 * the file as UTF-8, and exposes the key, folder and text to the skin.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Specialized;

namespace RalroZo.FilesNet
{
	/// <summary>
	/// UCFilesEdit 的用户控件。编辑文本文件(FilesEdit.ascx)并保存(FilesEditOK.ascx)
	/// </summary>
	public class UCFilesEdit : Skins
	{
		#region Private members
		string fileKey;
		string fileContent = "";
		NameValueCollection userInfo;
		#endregion

		#region Public propertys
		/// <summary>
		/// 文件的虚拟路径
		/// </summary>
		public string FileKey
		{
			get
			{
				return fileKey;
			}
		}

		/// <summary>
		/// 文件所在目录，以'/'结尾
		/// </summary>
		public string FileDir
		{
			get
			{
				// "/files/alice/edit/e.txt" gives "/files/alice/edit/".
				return Str.GetMainName(fileKey,'/') + "/";
			}
		}

		/// <summary>
		/// 文件内容
		/// </summary>
		public string FileContent
		{
			get
			{
				return fileContent;
			}
		}
		#endregion

		protected void Page_Load(object sender, System.EventArgs e)
		{
			userInfo = Session["FilesUserInfo"] as NameValueCollection;
			if( userInfo == null )
				Response.Redirect("FilesLogin.aspx?ref="+Str.UrlEnc(Request.Url.PathAndQuery));
			if( userInfo["SpbUserGrade"] == "-1" )
				ShowErrorInfo("noFileAuthorization");

			bool bSave = Request.Form["act"] == "saveEdit";
			fileKey = bSave ? Request.Form["key"] : Request.QueryString["key"];
			// A folder key such as "/files/alice/" fails because its last segment is empty.
			if( fileKey == null || !Str.IsVirtualPath(FileDir) || !Str.IsRightName(Str.GetExtName(fileKey,'/')) )
				ShowErrorInfo("errPath");
			if( Str.Fix(userInfo["SpbUserGrade"],0) != 1 && fileKey.ToLower().IndexOf(userInfo["UserRootDir"].ToLower()) != 0 )
				ShowErrorInfo("noFileAuthorization");
			// The type check guards only saving; grade 1 skips both the root check and the type
			// check.
			if( bSave && Str.Fix(userInfo["SpbUserGrade"],0) != 1 && !Str.CheckFileType(userInfo["UserFileType"],fileKey) )
				ShowErrorInfo("errFileType");

			string filePath = Request.MapPath(fileKey);
			if( !File.Exists(filePath) )
				ShowErrorInfo("fileNotExist");
			try
			{
				if( bSave )
					File.WriteAllText(filePath, Request.Form["fileCont"], new UTF8Encoding(false));
				else
					fileContent = File.ReadAllText(filePath, Encoding.UTF8);
			}
			catch(Exception ex)
			{
				StoreException(ex);
				ShowErrorInfo("errFilePath");
			}
			this.precessTime = ( ( DateTime.Now.TimeOfDay ).Subtract(startTime) ).TotalMilliseconds.ToString();
		}
	}
}
