/*
 * Saves posted text into a file that already exists, for the signed-in user. Page_Load takes the
 * user record from session and reads the virtual path from form field key and the text from
 * fileCont. It refuses paths that hold drive, backslash or wildcard characters, then requires the
 * path to lie under the user's root unless the grade is 1. For users other than grade 1 the file
 * must also pass the file-type check. A read-only flag is cleared for the write and put back
 * afterward, whether the write succeeds or fails.
 */
using System;
using System.IO;
using System.Collections.Specialized;

namespace RalroZo.FilesWebPages {
	/// <summary>
	/// Files保存编辑文件页
	/// </summary>
	public class UCFilesEditOK : Skins {
		#region 自定义属性
		private string __filePath;
		private string __fileCont;
		private string __phyFilePath;
		private NameValueCollection userinfo;

		/// <summary>
		/// 文件路径
		/// </summary>
		public string FilePath {
			get {return __filePath;}
		}
		#endregion
		#region 事件
		/// <summary>
		/// 初始化
		/// </summary>
		/// <param name="sender">object</param>
		/// <param name="e">System.EventArgs</param>
		protected void Page_Load(object sender, EventArgs e) {
			if (Session["FilesUserInfo"] is NameValueCollection) userinfo = (NameValueCollection)Session["FilesUserInfo"]; else Response.Redirect("FilesLogin.aspx?ref="+Str.UrlEnc(Request.Url.PathAndQuery));

			FileAttributes beAttr;
			bool needClearAttr = false;
			FileInfo fi;

			__filePath = Request.Form["key"];
			__fileCont = Request.Form["fileCont"];

			// Refusing : \ < > | " ? * keeps the value a forward-slash virtual path, so "a/b.txt"
			// passes while "c:/x" fails.
			if (__filePath ==null || __filePath.Trim() == "" || __filePath.IndexOf(':') >-1 || __filePath.IndexOf('\\') >-1 || __filePath.IndexOf('<') >-1 || __filePath.IndexOf('>') >-1 || __filePath.IndexOf('|') >-1 || __filePath.IndexOf('"') >-1 || __filePath.IndexOf('?') >-1 || __filePath.IndexOf('*') >-1) {
				ShowErrorInfo("errPath");
				Response.End();
			} else {
				// Adding the leading slash makes "docs/a.txt" map as "/docs/a.txt" from the
				// application root, not relative to this page's folder.
				if (__filePath.Substring(0,1) != "/") __filePath = "/"+__filePath;
			}
			
			// Grade 1 skips this test. Other users need the lower-cased path to start with
			// UserRootDir and to contain no "/../". A slash is appended first so a trailing ".."
			// is caught too: "/u/.." becomes "/u/../".
			if (Str.Fix(userinfo["PribenixUserGrade"],0) != 1 && (__filePath.ToLower().IndexOf(userinfo["UserRootDir"].ToLower()) != 0 || (__filePath+"/").IndexOf("/../") > -1)) ShowErrorInfo("noDirAuthorization");
			try {
				__phyFilePath = Request.MapPath(__filePath);
				fi = new FileInfo(__phyFilePath);
				if (fi.Exists) {
					if (Str.Fix(userinfo["PribenixUserGrade"],0) == 1 || Str.CheckFileType(userinfo["UserFileType"],__filePath)) {
						beAttr = fi.Attributes;
						if ((beAttr & FileAttributes.ReadOnly) == FileAttributes.ReadOnly) {	//写文件前先去掉只读属性，写完后恢复
							// XOR clears only the read-only bit here, because the test above
							// proved it is set.
							fi.Attributes = beAttr ^ FileAttributes.ReadOnly;
							needClearAttr = true;
						}
						// The saved attributes are restored on both branches, so a failed write
						// does not leave the file writable.
						if (WriteTextFile(__phyFilePath,__fileCont) == false) {	//写文件失败
							if (needClearAttr) fi.Attributes = beAttr;
							ShowErrorInfo("errWriteFile");
						} else if (needClearAttr) fi.Attributes = beAttr;
					} else ShowErrorInfo("noFileAuthorization");
				} else ShowErrorInfo("fileNotExist");
			} catch (System.ArgumentException) {
				ShowErrorInfo("errPath");
				Response.End();
			} catch (Exception) {
				ShowErrorInfo("errPath");
				Response.End();
			}
			processTime = Convert.ToString((DateTime.Now).TimeOfDay.Subtract(startTime).TotalMilliseconds);
		}
		#endregion
	}
}
