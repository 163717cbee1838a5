/*
 * Signs users in to the file pages. On a GET it only hides the FilesLoginCode control when login
 * codes are disabled. On a POST it checks the optional code against the one held in session, looks
 * the user up by id, and compares the MD5 hash of the posted password with the stored hash. On a
 * match it stores the user's settings as a NameValueCollection under FilesUserInfo in session,
 * which the other pages read, and then redirects. The return address is the ref query value, or
 * else the referrer.
 */
using System;
using System.Configuration;
using System.Collections.Specialized;
using System.Web.Security;

namespace RalroZo.FilesWebPages {
	/// <summary>
	/// Files统一登录页
	/// </summary>
	public class UCFilesLoginIn : Skins {
		#region 自定义属性
		private string backUrl;
		/// <summary>
		/// 登录成功后的转向地址
		/// </summary>
		public string RefUrl {
			get {return backUrl == null ? "" : backUrl;}
		}
		#endregion
		#region 事件
		/// <summary>
		/// 初始化
		///	</summary>
		/// <param name="sender">object</param>
		/// <param name="e">System.EventArgs</param>
		protected void Page_Load(object sender, EventArgs e) {
			backUrl = Request.QueryString["ref"];
			// Without ref the referrer is used. A referrer that is this same page is replaced by
			// FilesExplorer.aspx, so success does not land back on the login form.
			if (backUrl == null && Request.UrlReferrer != null) backUrl =  Request.Url.AbsolutePath == Request.UrlReferrer.AbsolutePath ? "FilesExplorer.aspx" : Request.UrlReferrer.PathAndQuery;
			// Only the value "1" turns the code check on; any other value or a missing key turns
			// it off.
			bool LoginCode = ConfigurationSettings.AppSettings["EnableLoginCode"] == "1" ? true : false;
			string username,passwd,uLoginCode,sCode;
			NameValueCollection userinfo;
			if (Request.RequestType == "POST") {
				username = Request.Form["UserName"];
				passwd = Request.Form["UserPwd"];
				if (LoginCode) {
					uLoginCode = Request.Form["LoginCode"];
					sCode = Session["FilesUserRndCode"] as string;
					// A matching code is removed from session after its first use. A null session
					// value never matches.
					if (sCode != null && uLoginCode == sCode) {
						Session.Remove("FilesUserRndCode");
					} else {
						ShowErrorInfo("errLoginCode");
					}
				}
				if (username != null && passwd != null && Str.CheckUserName(username,2,12)) {
					InitConn();
					// Single quotes in the name are doubled for the SQL literal, after
					// CheckUserName has been called with bounds 2 and 12.
					if (ExecReader("select PribenixUserID,PribenixUserPwd,PribenixUserGrade,UserFileType,UserRootDir,UserDefaultDir,UserMaxFileSize,UserDirPageSize,UserFilePageSize from FilesUser where PribenixUserID='"+username.Replace("'","''")+"'")) {
						if (oDr.Read()) {
							if (oDr["PribenixUserPwd"].ToString() == FormsAuthentication.HashPasswordForStoringInConfigFile(passwd,"MD5")) {
								userinfo = new NameValueCollection();
								userinfo["PribenixUserID"] = oDr["PribenixUserID"].ToString();
								userinfo["PribenixUserPwd"] = oDr["PribenixUserPwd"].ToString();
								userinfo["PribenixUserGrade"] = oDr["PribenixUserGrade"].ToString();
								userinfo["UserFileType"] = oDr["UserFileType"].ToString();
								// Ordinal 2 in the select list is PribenixUserGrade. Grade 1 gets
								// "/" as root; others get the stored root lower-cased with exactly
								// one trailing slash, so "/Users/A//" becomes "/users/a/".
								userinfo["UserRootDir"] = oDr.GetInt32(2)==1 ? "/" : oDr["UserRootDir"].ToString().ToLower().TrimEnd('/')+"/";
								userinfo["UserDefaultDir"] = oDr["UserDefaultDir"].ToString().ToLower();
								// A default directory outside the root falls back to the root. For
								// example, root "/users/a/" with default "/other" gives
								// "/users/a/".
								if (userinfo["UserDefaultDir"].IndexOf(userinfo["UserRootDir"]) != 0) userinfo["UserDefaultDir"] = userinfo["UserRootDir"];
								userinfo["UserMaxFileSize"] = oDr["UserMaxFileSize"].ToString();
								userinfo["UserDirPageSize"] = oDr["UserDirPageSize"].ToString();
								userinfo["UserFilePageSize"] = oDr["UserFilePageSize"].ToString();
								// The reader and connection are closed on every branch before
								// redirecting or reporting an error.
								oDr.Close();
								DisposeConn();
								Session["FilesUserInfo"] = userinfo;
								// An empty target or a bare FilesExplorer.aspx gains the user's
								// default directory as its path query value.
								if (RefUrl == "" || RefUrl == "FilesExplorer.aspx") backUrl = "FilesExplorer.aspx?path="+Str.UrlEnc(userinfo["UserDefaultDir"]);
								Response.Redirect(RefUrl);
							} else {
								oDr.Close();
								DisposeConn();
								ShowErrorInfo("errLoginIn");
							}
						} else {
							oDr.Close();
							DisposeConn();
							ShowErrorInfo("errLoginIn");
						}
					} else {
						DisposeConn();
						Response.Write(Str.HtmlEnc(ExceptionDesc));
					}
				}
			} else {
				if (!LoginCode) {
					// The first control of the page is searched by id for the code input.
					cUserCtrl = Page.Controls[0];
					cTmpCtrl = cUserCtrl.FindControl("FilesLoginCode");
					if (cTmpCtrl != null) cTmpCtrl.Visible = false;
				}
			}
			processTime = Convert.ToString((DateTime.Now).TimeOfDay.Subtract(startTime).TotalMilliseconds);
		}
		#endregion
	}
}
