/*
 * Performs file and directory operations in the current directory for the signed-in user.
 * Page_Load resolves the current path from the path query value and checks it against the user's
 * root. A GET then acts on the single name in key according to act: delete, rename, create, or
 * archive the directory with FilesRar.exe. A POST acts on comma-separated name lists from the
 * form: copy and cut record a selection in session under FilesSubCont, and a later paste replays
 * it into the current directory. The page numbers d and f are kept for the listing, and QuoteArg
 * wraps paths for the archiver's command line.
 */
using System;
using System.IO;
using System.Collections.Specialized;
using System.Diagnostics;

namespace RalroZo.FilesWebPages {
	/// <summary>
	/// Files文件及目录操作页
	/// </summary>
	public class UCFilesOper : Skins {
		#region 自定义属性
		private string curPath;
		private string sourcePath;		//源路径
		private string destPath;
		private string key;
		private string newName;
		private int dirPage = 1, filePage = 1;		//目录、文件列表的页码
		private NameValueCollection userinfo;

		/// <summary>
		/// 当前目录路径
		/// </summary>
		public string CurPath {
			// A null curPath falls back to DefaultPath.
			get {return curPath==null ? DefaultPath : curPath;}
		}
		/// <summary>
		/// 被操作文件或目录的物理路径
		/// </summary>
		public string SourcePath {
			// When nothing has been mapped yet, the physical path of DefaultPath is returned.
			get {return sourcePath==null ? Request.MapPath(DefaultPath) : sourcePath;}
		}
		/// <summary>
		/// 被操作的文件或目录名
		/// </summary>
		public string KeyStr {
			get {return key==null ? "" : key;}
		}
		/// <summary>
		/// 新的文件或目录名
		/// </summary>
		public string NewName {
			get {return newName;}
		}
		/// <summary>
		/// 目录列表页码
		/// </summary>
		public int DirPage {
			get {return dirPage;}
		}
		/// <summary>
		/// 文件列表页码
		/// </summary>
		public int FilePage {
			get {return filePage;}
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

			DirectoryInfo di;
			FileInfo fi;
			FileAttributes beAttr;
			bool needClearAttr = false;

			cUserCtrl = Page.Controls[0];
			// GetCurrentPath receives the path query value and the user's root. Unless the grade
			// is 1, the result must then begin with that root.
			curPath = GetCurrentPath(Request.QueryString["path"],userinfo["UserRootDir"]);
			if (Str.Fix(userinfo["PribenixUserGrade"],0) != 1 && curPath.ToLower().IndexOf(userinfo["UserRootDir"].ToLower()) != 0) ShowErrorInfo("noDirAuthorization");
			
			// Math.Max keeps each page number at 1 or more, so d=0 or d=-3 gives 1.
			this.dirPage = Math.Max(1,Str.Fix(Request.QueryString["d"],1));
			this.filePage = Math.Max(1,Str.Fix(Request.QueryString["f"],1));
			if (Request.HttpMethod != "POST") {
				key = Request.QueryString["key"];
				// key must pass IsRightName before it is joined onto curPath. The single mapped
				// sourcePath serves every GET action, including the new entry's name for creFile
				// and creDir and the archive name for rar.
				if (key == null || !Str.IsRightName(key)) {
					ShowErrorInfo("errPath");
					Response.End();
				}
				try {
					// A path MapPath cannot map throws, and that is reported as errPath.
					sourcePath = Request.MapPath(curPath+key);
				} catch (Exception) {
					ShowErrorInfo("errPath");
					Response.End();
				}
				switch(Request.QueryString["act"]) {
					#region 删除文件
					case "del":
						if (File.Exists(sourcePath)) {
							try {
								beAttr = File.GetAttributes(sourcePath);
								// The read-only flag is cleared first because File.Delete fails on
								// read-only files.
								if ((beAttr & FileAttributes.ReadOnly) == FileAttributes.ReadOnly) File.SetAttributes(sourcePath,beAttr ^ FileAttributes.ReadOnly);
								File.Delete(sourcePath);
							} catch (Exception) {
								ShowErrorInfo("errDelFile");
							}
						} else ShowErrorInfo("fileNotExist");
						break;
						#endregion
						#region 删除目录
					case "delDir":
						di = new DirectoryInfo(sourcePath);
						if (di.Exists) {
							try {
								beAttr = di.Attributes;
								if ((beAttr & FileAttributes.ReadOnly) == FileAttributes.ReadOnly) di.Attributes = beAttr ^ FileAttributes.ReadOnly;
								// Delete(true) removes the whole subtree; only the top directory's
								// read-only flag is cleared beforehand.
								di.Delete(true);
							} catch (Exception) {
								ShowErrorInfo("errDelDir");
							}
						} else ShowErrorInfo("dirNotExist");
						break;
						#endregion
						#region 重命名文件
					case "ren":
						if (File.Exists(sourcePath)) {
							newName = Request.QueryString["newName"];
							if (newName == null || !Str.IsRightName(newName)) {
								ShowErrorInfo("errFileName");
								Response.End();
							}
							// The destination is the new name joined onto the current directory.
							destPath = Request.MapPath(curPath+newName);
							// For users other than grade 1, the new name is checked against
							// UserFileType as well.
							if (Str.Fix(userinfo["PribenixUserGrade"],0) != 1 && !Str.CheckFileType(userinfo["UserFileType"],newName)) ShowErrorInfo("errFileType");
							// An existing target is reported as renFileExist instead of being
							// replaced; File.Move would throw on it in any case.
							if (!File.Exists(destPath)) {
								try {
									File.Move(sourcePath,destPath);
								} catch (Exception) {
									ShowErrorInfo("errRenFile");
								}
							} else ShowErrorInfo("renFileExist");
						} else ShowErrorInfo("fileNotExist");
						break;
						#endregion
						#region 重命名目录
					case "renDir":
						di = new DirectoryInfo(sourcePath);
						if (di.Exists) {
							newName = Request.QueryString["newName"];
							if (newName == null || !Str.IsRightName(newName)) {
								ShowErrorInfo("errDirName");
								Response.End();
							}
							destPath = Request.MapPath(curPath+newName);
							// An existing directory of the new name is reported as renDirExist.
							if (!Directory.Exists(destPath)) {
								try {
									di.MoveTo(destPath);
								} catch {
									ShowErrorInfo("errRenDir");
								}
							} else ShowErrorInfo("renDirExist");
						} else ShowErrorInfo("dirNotExist");
						break;
						#endregion
						#region 新建文件
					case "creFile":
						// For creFile, key is the new file's name, and it must pass the type check
						// unless the grade is 1.
						if (Str.Fix(userinfo["PribenixUserGrade"],0) != 1 && !Str.CheckFileType(userinfo["UserFileType"],key)) ShowErrorInfo("errFileType");
						di = new DirectoryInfo(Request.MapPath(curPath));
						if (di.Exists) {
							try {
								beAttr = di.Attributes;
								// The parent's read-only flag is cleared while the entry is
								// created and restored afterward; needClearAttr records whether
								// that restore is needed.
								if ((beAttr & FileAttributes.ReadOnly) == FileAttributes.ReadOnly) {
									di.Attributes = beAttr ^ FileAttributes.ReadOnly;
									needClearAttr = true;
								}
								fi = new FileInfo(sourcePath);
								// Create returns an open stream, which is closed at once to leave
								// an empty file.
								if (fi.Exists) ShowErrorInfo("creFileExists"); else fi.Create().Close();
								if (needClearAttr) di.Attributes = beAttr;
							} catch {
								ShowErrorInfo("errCreFile");
							}
						} else ShowErrorInfo("dirNotExist");
						break;
						#endregion
						#region 新建目录
					case "creDir":
						di = new DirectoryInfo(Request.MapPath(curPath));
						if (di.Exists) {
							try {
								beAttr = di.Attributes;
								if ((beAttr & FileAttributes.ReadOnly) == FileAttributes.ReadOnly) {
									di.Attributes = beAttr ^ FileAttributes.ReadOnly;
									needClearAttr = true;
								}
								if (Directory.Exists(sourcePath)) ShowErrorInfo("creDirExists"); else Directory.CreateDirectory(sourcePath);
								if (needClearAttr) di.Attributes = beAttr;
							} catch {
								ShowErrorInfo("errCreDir");
							}
						} else ShowErrorInfo("curDirNotExist");
						break;
						#endregion
						#region 压缩当前目录
					case "rar":
						try {
							// The archiver gets "a -r --", then the archive key inside the current
							// directory, then the current directory itself. Close and Dispose
							// release the process handle without waiting for the process to exit.
							Process prc = Process.Start(Request.MapPath("FilesRar.exe"),"a -r -- "+QuoteArg(Request.MapPath(curPath)+Path.DirectorySeparatorChar+key)+" "+QuoteArg(Request.MapPath(curPath)));
							prc.Close();
							prc.Dispose();
						} catch {
							ShowErrorInfo("errRar");
						}
						break;
						#endregion
				}
			} else {
				try {
					// A POST works on the current directory itself, so every action below requires
					// that directory to exist.
					sourcePath = Request.MapPath(curPath);
				} catch {
					ShowErrorInfo("errPath");
					Response.End();
				}
				if (Directory.Exists(sourcePath)) {
					string[] skey;
					NameValueCollection ses;
				    int n,m;
					Process prc;
					ProcessStartInfo psi;
					switch(Request.Form["act"]) {
						#region 复制/剪切文件和目录
						case "copy":
						case "cut":
							// Lists that fail IsRightName are stored as null, which paste treats
							// as nothing to do.
							ses = new NameValueCollection();
							ses["SourcePath"] = curPath;
							ses["SubDir"] = Request.Form["SubDir"] != null && Str.IsRightName(Request.Form["SubDir"]) ? Request.Form["SubDir"] : null;
							ses["SubFile"] = Request.Form["SubFile"] != null && Str.IsRightName(Request.Form["SubFile"]) ? Request.Form["SubFile"] : null;
							ses["act"] = Request.Form["act"];
							// This selection replaces any earlier one in session.
							Session["FilesSubCont"] = ses;
							break;
						#endregion
						#region 粘贴
						case "paste":
							if (Session["FilesSubCont"] is NameValueCollection) {
							ses = (NameValueCollection)Session["FilesSubCont"];
								if (ses["SourcePath"] != null) {
									#region 复制或移动文件
									key = ses["SubFile"];
									if (key != null) {
										// GetUpperBound gives the last index, so "a.txt,b.txt"
										// yields m = 1 and the loop runs for n = 0 and 1.
										skey = key.Split(',');
										m = skey.GetUpperBound(0);
										if (ses["act"] == "cut") {
											for(n=0; n<=m; n++) {
												try {
													// Before mapping, each name has "ecma" turned into a
													// comma and "eslf" into "e", so "xecmay.txt" becomes
													// "x,y.txt". A failing move is skipped and the loop
													// continues.
													File.Move(Request.MapPath(ses["SourcePath"]+skey[n].Replace("ecma",",").Replace("eslf","e")),Request.MapPath(curPath+skey[n].Replace("ecma",",").Replace("eslf","e")));
												} catch {}
											}
										} else {
											for(n=0; n<=m; n++) {
												try {
													if (!File.Exists(Request.MapPath(curPath+skey[n].Replace("ecma",",").Replace("eslf","e"))))	//目标文件不存在时才复制
														File.Copy(Request.MapPath(ses["SourcePath"]+skey[n].Replace("ecma",",").Replace("eslf","e")),Request.MapPath(curPath+skey[n].Replace("ecma",",").Replace("eslf","e")));

												} catch {}
											}
										}
									}
									#endregion

									#region 复制或移动目录
									key = ses["SubDir"];
									if (key != null) {
										skey = key.Split(',');
										m = skey.GetUpperBound(0);
										if (ses["act"] == "cut") {
											for(n=0; n<=m; n++) {
												DirectoryInfo tmpDir = new DirectoryInfo(Request.MapPath(ses["SourcePath"]+skey[n].Replace("ecma",",").Replace("eslf","e")));
												// A directory is moved only if the source exists and
												// no directory of that name is already in the
												// current directory.
												if (tmpDir.Exists && !Directory.Exists(Request.MapPath(curPath+skey[n].Replace("ecma",",").Replace("eslf","e")))) {
													try {
														tmpDir.MoveTo(Request.MapPath(curPath+skey[n].Replace("ecma",",").Replace("eslf","e")));
													} catch {}
												}
											}
										} else {
											for(n=0; n<=m; n++) {
												try {
													// Both paths get a trailing separator before the
													// prefix test, so "\a" is not mistaken for a prefix
													// of "\ab". Copying "...\a" into "...\a\x" gives d
													// "...\a\x\a", which starts with "...\a\" and is
													// refused.
													string s = Request.MapPath(ses["SourcePath"]+skey[n].Replace("ecma",",").Replace("eslf","e"));
													string d = Request.MapPath(curPath+skey[n].Replace("ecma",",").Replace("eslf","e"));
													if ((d+Path.DirectorySeparatorChar).ToLower().IndexOf((s+Path.DirectorySeparatorChar).ToLower()) != 0 && !Directory.Exists(d))	//不能复制到自身的子目录中
														DirHelper.CopyDirectory(s,d);
												} catch {}
											}
										}
									}
									#endregion
								}
								// A cut selection is dropped once pasted, while a copy selection
								// stays available for further pastes.
								if (ses["act"] == "cut") Session.Remove("FilesSubCont");
							}
							break;
						#endregion
						#region 删除目录
						// This case deletes the listed subdirectories and then the listed files.
						case "del":
							key = Request.Form["SubDir"];
							if (key != null && Str.IsRightName(key)) {
								skey = key.Split(',');
								// Empty entries left by stray commas, as in "a,,b", are skipped.
								for(n=0; n<skey.GetLength(0); n++) if (skey[n] != "") {
									try {
										di = new DirectoryInfo(Request.MapPath(curPath+skey[n].Replace("ecma",",").Replace("eslf","e")));
										if (di.Exists) {
											beAttr = di.Attributes;
											if ((beAttr & FileAttributes.ReadOnly) == FileAttributes.ReadOnly) di.Attributes = beAttr ^ FileAttributes.ReadOnly;
											di.Delete(true);
										}
									} catch {}
								}
							}
							#endregion
							#region 删除文件
							key = Request.Form["SubFile"];
							if (key != null && Str.IsRightName(key)) {
								skey = key.Split(',');
								for(m=0; m<skey.GetLength(0); m++) if (skey[m] != "") {
										try {
											sourcePath = Request.MapPath(curPath+skey[m].Replace("ecma",",").Replace("eslf","e"));
											beAttr = File.GetAttributes(sourcePath);
											if ((beAttr & FileAttributes.ReadOnly) == FileAttributes.ReadOnly) File.SetAttributes(sourcePath,beAttr ^ FileAttributes.ReadOnly);
											// Errors are swallowed per entry, so one failure does
											// not stop the rest.
											try {
												File.Delete(sourcePath);
											} catch {}
										} catch {}
								}
							}
							break;
						#endregion
						#region 解压缩文件
						case "ext":
							// Extraction is for grade 1; other users are reported
							// noRarExtAuthorization.
							if (Str.Fix(userinfo["PribenixUserGrade"],0) != 1) ShowErrorInfo("noRarExtAuthorization");
							key = Request.Form["SubFile"];
							if (key != null && Str.IsRightName(key)) {
								// One Process and one ProcessStartInfo are reused. psi is the
								// object held in StartInfo, so setting Arguments before each Start
								// changes the command that runs.
								prc = new Process();
								psi = new ProcessStartInfo(Request.MapPath("FilesRar.exe"));
								psi.RedirectStandardOutput = false;
								prc.StartInfo = psi;
								skey = key.Split(',');
								for(m=0; m<skey.GetLength(0); m++) {
									// Names of four characters or fewer cannot hold anything plus
									// ".rar", so they are skipped.
									if (skey[m].Length > 4) {
										try {
											sourcePath = Request.MapPath(curPath+skey[m].Replace("ecma",",").Replace("eslf","e"));
											if (sourcePath.Substring(sourcePath.Length-4,4).ToLower() == ".rar") {
												// The archive path and the target directory are
												// quoted as separate arguments after "--".
												psi.Arguments = "x -p- -o+ -- "+QuoteArg(sourcePath)+" "+QuoteArg(Request.MapPath(curPath));
												prc.Start();
												prc.Close();
											}
										} catch {}
									}
								}
								prc.Dispose();
							}
							break;
						#endregion
					}
				}
			}
			processTime = Convert.ToString((DateTime.Now).TimeOfDay.Subtract(startTime).TotalMilliseconds);
		}
		#endregion

		/// <summary>
		/// Strips double quotes, then doubles a trailing backslash so it cannot escape the closing
		/// quote. For example, C:\site\dir\ becomes "C:\site\dir\\".
		/// </summary>
		private static string QuoteArg(string arg) {
			arg = arg.Replace("\"","");
			if (arg.EndsWith("\\")) arg += "\\";
			return "\""+arg+"\"";
		}
	}
}
