/*
 * Saves uploaded files into the current directory and reports each one. Page_Load checks the
 * session user and checks the directory against the user's root. When files are posted it writes
 * each accepted file, adds a row per file to oDTable, and counts successes and failures. For grade
 * 1 users who ticked RarExtract, it also runs FilesRar.exe on each uploaded .rar file. The table
 * is then bound to the upFilesInfo repeater and the upload form is hidden; with no files posted,
 * the result list is hidden instead.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.Collections.Specialized;
using System.Web;
using System.Web.UI.WebControls;

namespace RalroZo.FilesWebPages {
	/// <summary>
	/// Files上传文件页
	/// </summary>
	public class UCFilesUpload : Skins {
		#region 自定义属性
		private int allCount = 0;
		private int failCount = 0;
		private int maxSize = 0;
		private string curPath;
		protected DataTable oDTable = new DataTable("upFileInfo");
		private DataColumn oDColumn;
		private DataRow oDRow;
		private Repeater rpUpFiles;
		private NameValueCollection userinfo;

		/// <summary>
		/// 当前目录路径
		/// </summary>
		protected string CurrentPath {
			get {return curPath;}
		}
		/// <summary>
		/// 本次上传成功的文件数
		/// </summary>
		protected int UploadCount {
			get {return allCount;}
		}
		/// <summary>
		/// 本次上传失败的文件数
		/// </summary>
		protected int UpFailCount {
			get {return failCount;}
		}
		/// <summary>
		/// 允许上传的单个文件最大字节数
		/// </summary>
		protected int MaxFileSize {
			get {return maxSize;}
		}
		/// <summary>
		/// 允许上传的文件类型
		/// </summary>
		protected string AuthFileType {
			get {return userinfo["UserFileType"];}
		}
		#endregion

		#region 事件
		/// <summary>
		/// 初始化
		/// </summary>
		/// <param name="sender">object</param>
		/// <param name="e">EventArgs</param>
		protected void Page_Load(object sender, EventArgs e) {
			if (Session["FilesUserInfo"] is NameValueCollection) userinfo = (NameValueCollection)Session["FilesUserInfo"]; else Response.Redirect("FilesLogin.aspx?ref="+Str.UrlEnc(Request.Url.PathAndQuery));
			
			// Str.Fix is given 500 as its fallback, and Math.Max keeps the limit at 1 or more.
			maxSize = Math.Max(Str.Fix(userinfo["UserMaxFileSize"],500),1);
			if (maxSize < 1 && userinfo["PribenixUserGrade"] == "1") maxSize = int.MaxValue;
			cUserCtrl = Page.Controls[0];
			// A POST reads the directory from form field path, and a GET reads it from the query
			// string.
			curPath = GetCurrentPath(Request.HttpMethod == "POST" ? Request.Form["path"] : Request.QueryString["path"],userinfo["UserRootDir"]);
			if (Str.Fix(userinfo["PribenixUserGrade"],0) != 1 && curPath.ToLower().IndexOf(userinfo["UserRootDir"].ToLower()) != 0) ShowErrorInfo("noDirAuthorization");

			int iCount;
			string curFile;
			Process prc;
			ProcessStartInfo psi;
			bool extractRar;
			HttpFileCollection hsFile = Request.Files;
			HttpPostedFile oUpFile;

			if (hsFile != null && hsFile.Count > 0) {
				iCount = hsFile.Count;
				// Extraction needs grade 1 and RarExtract equal to "true". Otherwise prc and psi
				// stay null, and extractRar guards every later use of them.
				if (Str.Fix(userinfo["PribenixUserGrade"],0) == 1 && Request.Form["RarExtract"] == "true") {
					extractRar = true;
					prc = new Process();
					psi = new ProcessStartInfo(Request.MapPath("FilesRar.exe"));
					psi.RedirectStandardOutput = false;
					prc.StartInfo = psi;
				} else {
					extractRar = false;
					prc = null;
					psi = null;
				}
				// Columns are added only when files were posted; upNum numbers the rows from 1.
				oDColumn = new DataColumn();
				oDColumn.DataType = System.Type.GetType("System.Int32");
				oDColumn.ColumnName = "upNum";
				oDColumn.AutoIncrement = true;
				oDColumn.AutoIncrementSeed = 1;
				oDColumn.AutoIncrementStep = 1;
				oDTable.Columns.Add(oDColumn);
				oDColumn = new DataColumn();
				oDColumn.DataType = System.Type.GetType("System.String");
				oDColumn.ColumnName = "sourceFile";
				oDTable.Columns.Add(oDColumn);
				oDColumn = new DataColumn();
				oDColumn.DataType = System.Type.GetType("System.String");
				oDColumn.ColumnName = "destFile";
				oDTable.Columns.Add(oDColumn);
				oDColumn = new DataColumn();
				oDColumn.DataType = System.Type.GetType("System.String");
				oDColumn.ColumnName = "upState";
				oDTable.Columns.Add(oDColumn);
				oDColumn = new DataColumn();
				oDColumn.DataType = System.Type.GetType("System.String");
				oDColumn.ColumnName = "fileSize";
				oDTable.Columns.Add(oDColumn);
				for(int i=0; i<iCount; i++) {
					oUpFile = hsFile[i];
					// Empty parts are rejected. Grade 1 accepts any non-empty file, while others
					// need a permitted type and a length strictly below maxSize, so a file of
					// exactly maxSize bytes fails.
					if (oUpFile.ContentLength > 0 && (userinfo["PribenixUserGrade"]=="1" || (Str.CheckFileType(userinfo["UserFileType"],oUpFile.FileName) && oUpFile.ContentLength < maxSize))) {
						// Slashes are turned into backslashes and GetExtName is called with '\\'.
						// If it returns an empty string, the full FileName is used as the name.
						curFile = Str.GetExtName(oUpFile.FileName.Replace('/','\\'),'\\');
						if (curFile == "") curFile = oUpFile.FileName;
						curFile = Request.MapPath(curPath+curFile);
						oDRow = oDTable.NewRow();
						oDRow["sourceFile"] = oUpFile.FileName;
						// destFile shows the virtual target, built the same way but with a
						// backslash placed before the name.
						oDRow["destFile"] = curPath+Str.GetExtName("\\"+oUpFile.FileName.Replace('/','\\'),'\\');
						try {
							oUpFile.SaveAs(curFile);
							// A check mark marks success and a cross marks failure; the row is
							// added in both cases.
							oDRow["upState"] = "√";
							allCount ++;
						} catch {
							oDRow["upState"] = "×";
							failCount ++;
						}
						oDRow["fileSize"] = oUpFile.ContentLength.ToString();
						oDTable.Rows.Add(oDRow);
						// The ".rar" test ignores letter case, and names of four characters or
						// fewer are skipped.
						if (extractRar && oUpFile.FileName.Length > 4 && oUpFile.FileName.Substring(oUpFile.FileName.Length-4,4).ToLower() == ".rar") {
							try {
								psi.Arguments = "x -p- -o+ -- "+QuoteArg(curFile)+" "+QuoteArg(Request.MapPath(curPath));
								prc.Start();
								prc.Close();
							} catch {}
						}
					} else {
						failCount ++;
						oDRow = oDTable.NewRow();
						oDRow["sourceFile"] = oUpFile.FileName;
						oDRow["destFile"] = "....";
						oDRow["upState"] = "×";
						// Sizes at or above maxSize are wrapped in red font markup for the table.
						if (oUpFile.ContentLength < maxSize) oDRow["fileSize"] = oUpFile.ContentLength.ToString(); else oDRow["fileSize"] = "<font color='#FF3333'>"+oUpFile.ContentLength.ToString()+"</font>";
						oDTable.Rows.Add(oDRow);
					}
				}
				// prc exists only when extractRar is true, so Dispose uses the same guard.
				if (extractRar) prc.Dispose();
				cTmpCtrl = cUserCtrl.FindControl("upFilesInfo");
				if (cTmpCtrl is Repeater) {
					rpUpFiles = (Repeater)cTmpCtrl;
					rpUpFiles.DataSource = oDTable;
					rpUpFiles.DataBind();
				}
				cTmpCtrl = cUserCtrl.FindControl("formUpload");
				if (cTmpCtrl != null) cTmpCtrl.Visible = false;
			} else {
				// With no upload posted, users other than grade 1 do not see the RarExtract
				// option.
				if (Str.Fix(userinfo["PribenixUserGrade"],0) != 1) {
					cTmpCtrl = cUserCtrl.FindControl("RarExtract");
					if (cTmpCtrl != null) cTmpCtrl.Visible = false;
				}
				cTmpCtrl = cUserCtrl.FindControl("upFilesInfo");
				if (cTmpCtrl != null) cTmpCtrl.Visible = false;
			}
			processTime = Convert.ToString((DateTime.Now).TimeOfDay.Subtract(startTime).TotalMilliseconds);
		}
		#endregion

		/// <summary>
		/// Removes double quotes, doubles a trailing backslash, and wraps the value in quotes for
		/// the archiver's command line.
		/// </summary>
		private static string QuoteArg(string arg) {
			arg = arg.Replace("\"","");
			if (arg.EndsWith("\\")) arg += "\\";
			return "\""+arg+"\"";
		}
	}
}
