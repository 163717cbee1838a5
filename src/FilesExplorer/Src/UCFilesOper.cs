using System;
using System.IO;
using System.Collections.Specialized;
using System.Diagnostics;

namespace RalroZo.FilesWebPages {
	/// <summary>
	/// Filesļв 
	/// </summary>
	public class UCFilesOper : Skins {
		#region Զ
		private string curPath;
		private string sourcePath;		//Դ·
		private string destPath;
		private string key;
		private string newName;
		private int di = 1, df = 1;		//Ŀļ
		private NameValueCollection userinfo;

		/// <summary>
		/// ǰļ·
		/// </summary>
		public string CurPath {
			get {return curPath==null ? DefaultPath : curPath;}
		}
		/// <summary>
		/// ΪļԴ·
		/// </summary>
		public string SourcePath {
			get {return sourcePath==null ? Request.MapPath(DefaultPath) : sourcePath;}
		}
		/// <summary>
		/// ļļ
		/// </summary>
		public string KeyStr {
			get {return key==null ? "" : key;}
		}
		/// <summary>
		/// µļļ
		/// </summary>
		public string NewName {
			get {return newName;}
		}
		/// <summary>
		/// Ŀҳ
		/// </summary>
		public int DirPage {
			get {return di;}
		}
		/// <summary>
		/// ļҳ
		/// </summary>
		public int FilePage {
			get {return df;}
		}
		#endregion

		#region ¼
		/// <summary>
		/// ʼ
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
			curPath = GetCurrentPath(Request.QueryString["path"],userinfo["UserRootDir"]);
			if (Str.Fix(userinfo["PribenixUserGrade"],0) != 1 && curPath.ToLower().IndexOf(userinfo["UserRootDir"].ToLower()) != 0) ShowErrorInfo("noDirAuthorization");
			
			this.di = Math.Max(1,Str.Fix(Request.QueryString["d"],1));
			this.df = Math.Max(1,Str.Fix(Request.QueryString["f"],1));
			if (Request.HttpMethod != "POST") {
				key = Request.QueryString["key"];
				if (key == null || !Str.IsRightName(key)) {
					ShowErrorInfo("errPath");
					Response.End();
				}
				try {
					sourcePath = Request.MapPath(curPath+key);
				} catch (Exception) {
					ShowErrorInfo("errPath");
					Response.End();
				}
				switch(Request.QueryString["act"]) {
					#region ɾļ
					case "del":
						if (File.Exists(sourcePath)) {
							try {
								beAttr = File.GetAttributes(sourcePath);
								if ((beAttr & FileAttributes.ReadOnly) == FileAttributes.ReadOnly) File.SetAttributes(sourcePath,beAttr ^ FileAttributes.ReadOnly);
								File.Delete(sourcePath);
							} catch (Exception) {
								ShowErrorInfo("errDelFile");
							}
						} else ShowErrorInfo("fileNotExist");
						break;
						#endregion
						#region ɾĿ¼
					case "delDir":
						di = new DirectoryInfo(sourcePath);
						if (di.Exists) {
							try {
								beAttr = di.Attributes;
								if ((beAttr & FileAttributes.ReadOnly) == FileAttributes.ReadOnly) di.Attributes = beAttr ^ FileAttributes.ReadOnly;
								di.Delete(true);
							} catch (Exception) {
								ShowErrorInfo("errDelDir");
							}
						} else ShowErrorInfo("dirNotExist");
						break;
						#endregion
						#region ļ
					case "ren":
						if (File.Exists(sourcePath)) {
							newName = Request.QueryString["newName"];
							if (newName == null || !Str.IsRightName(newName)) {
								ShowErrorInfo("errFileName");
								Response.End();
							}
							destPath = Request.MapPath(curPath+newName);
							if (Str.Fix(userinfo["PribenixUserGrade"],0) != 1 && !Str.CheckFileType(userinfo["UserFileType"],newName)) ShowErrorInfo("errFileType");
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
						#region Ŀ¼
					case "renDir":
						di = new DirectoryInfo(sourcePath);
						if (di.Exists) {
							newName = Request.QueryString["newName"];
							if (newName == null || !Str.IsRightName(newName)) {
								ShowErrorInfo("errDirName");
								Response.End();
							}
							destPath = Request.MapPath(curPath+newName);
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
						#region ½ļ
					case "creFile":
						if (Str.Fix(userinfo["PribenixUserGrade"],0) != 1 && !Str.CheckFileType(userinfo["UserFileType"],key)) ShowErrorInfo("errFileType");
						di = new DirectoryInfo(Request.MapPath(curPath));
						if (di.Exists) {
							try {
								beAttr = di.Attributes;
								if ((beAttr & FileAttributes.ReadOnly) == FileAttributes.ReadOnly) {
									di.Attributes = beAttr ^ FileAttributes.ReadOnly;
									needClearAttr = true;
								}
								fi = new FileInfo(sourcePath);
								if (fi.Exists) ShowErrorInfo("creFileExists"); else fi.Create().Close();
							} catch {
								ShowErrorInfo("errCreFile");
							}
						} else ShowErrorInfo("dirNotExist");
						break;
						#endregion
						#region ½Ŀ¼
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
						#region ѹ
					case "rar":
						try {
							Process prc = Process.Start(Request.MapPath("FilesRar.exe"),"a -r -- "+QuoteArg(Request.MapPath(curPath)+Path.DirectorySeparatorChar+key)+" "+QuoteArg(Request.MapPath(curPath)));
							prc.Close();
							prc.Dispose();
						} catch {
						}
						break;
						#endregion
				}
			} else {
				try {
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
						#region 套/Ƶļ/ļ
						case "copy":
						case "cut":
							ses = new NameValueCollection();
							ses["SourcePath"] = curPath;
							ses["SubDir"] = Request.Form["SubDir"] != null && Str.IsRightName(Request.Form["SubDir"]) ? Request.Form["SubDir"] : null;
							ses["SubFile"] = Request.Form["SubFile"] != null && Str.IsRightName(Request.Form["SubFile"]) ? Request.Form["SubFile"] : null;
							ses["act"] = Request.Form["act"];
							Session["FilesSubCont"] = ses;
							break;
						#endregion
						#region ļ
						case "paste":
							if (Session["FilesSubCont"] is NameValueCollection) {
							ses = (NameValueCollection)Session["FilesSubCont"];
								if (ses["SourcePath"] != null) {
									#region ƻļ
									key = ses["SubFile"];
									if (key != null) {
										skey = key.Split(',');
										m = skey.GetUpperBound(0);
										if (ses["act"] == "cut") {
											for(n=0; n<=m; n++) {
												try {
													File.Move(Request.MapPath(ses["SourcePath"]+skey[n].Replace("ecma",",").Replace("eslf","e")),Request.MapPath(curPath+skey[n].Replace("ecma",",").Replace("eslf","e")));
												} catch {}
											}
										} else {
											for(n=0; n<=m; n++) {
												try {
													if (!File.Exists(Request.MapPath(curPath+skey[n])))	//Чļʲ
														File.Copy(Request.MapPath(ses["SourcePath"]+skey[n].Replace("ecma",",").Replace("eslf","e")),Request.MapPath(curPath+skey[n].Replace("ecma",",").Replace("eslf","e")));

												} catch {}
											}
										}
									}
									#endregion

									#region ƻļ
									key = ses["SubDir"];
									if (key != null) {
										skey = key.Split(',');
										m = skey.GetUpperBound(0);
										if (ses["act"] == "cut") {
											for(n=0; n<=m; n++) {
												DirectoryInfo tmpDir = new DirectoryInfo(Request.MapPath(ses["SourcePath"]+skey[n].Replace("ecma",",").Replace("eslf","e")));
												if (tmpDir.Exists && !Directory.Exists(Request.MapPath(curPath+skey[n].Replace("ecma",",").Replace("eslf","e")))) {
													try {
														tmpDir.MoveTo(Request.MapPath(curPath+skey[n].Replace("ecma",",").Replace("eslf","e")));
													} catch {}
												}
											}
										} else {
											for(n=0; n<=m; n++) {
												try {
													string s = Request.MapPath(ses["SourcePath"]+skey[n].Replace("ecma",",").Replace("eslf","e"));
													string d = Request.MapPath(curPath+skey[n].Replace("ecma",",").Replace("eslf","e"));
													if (d.ToLower().IndexOf(s.ToLower()) != 0 && !Directory.Exists(d))	//ƵĿļڼ
														DirHelper.CopyDirectory(s,d);
												} catch {}
											}
										}
									}
									#endregion
								}
								if (ses["act"] == "cut") Session.Remove("FilesSubCont");
							}
							break;
						#endregion
						#region Ŀ¼
						case "del":
							key = Request.Form["SubDir"];
							if (key != null && Str.IsRightName(key)) {
								skey = key.Split(',');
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
							#region ɾ
							key = Request.Form["SubFile"];
							if (key != null && Str.IsRightName(key)) {
								skey = key.Split(',');
								for(m=0; m<skey.GetLength(0); m++) if (skey[m] != "") {
										try {
											sourcePath = Request.MapPath(curPath+skey[m].Replace("ecma",",").Replace("eslf","e"));
											beAttr = File.GetAttributes(sourcePath);
											if ((beAttr & FileAttributes.ReadOnly) == FileAttributes.ReadOnly) File.SetAttributes(sourcePath,beAttr ^ FileAttributes.ReadOnly);
											try {
												File.Delete(sourcePath);
											} catch {}
										} catch {}
								}
							}
							break;
						#endregion
						#region ѹļ
						case "ext":
							if (Str.Fix(userinfo["PribenixUserGrade"],0) != 1) ShowErrorInfo("noRarExtAuthorization");
							key = Request.Form["SubFile"];
							if (key != null && Str.IsRightName(key)) {
								prc = new Process();
								psi = new ProcessStartInfo(Request.MapPath("FilesRar.exe"));
								psi.RedirectStandardOutput = false;
								prc.StartInfo = psi;
								skey = key.Split(',');
								for(m=0; m<skey.GetLength(0); m++) {
									if (skey[m].Length > 4) {
										try {
											sourcePath = Request.MapPath(curPath+skey[m].Replace("ecma",",").Replace("eslf","e"));
											if (sourcePath.Substring(sourcePath.Length-4,4).ToLower() == ".rar") {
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
			precessTime = Convert.ToString((DateTime.Now).TimeOfDay.Subtract(startTime).TotalMilliseconds);
		}
		#endregion

		private static string QuoteArg(string arg) {
			arg = arg.Replace("\"","");
			if (arg.EndsWith("\\")) arg += "\\";
			return "\""+arg+"\"";
		}
	}
}
