/*
 * Lets an administrator create a user account. Page_Load reads every form field into private
 * fields on each request and clamps the size and page-size values, then checks the session and
 * grade. On POST it runs a chain of checks where the first failure sets FormItemErrInfo. On
 * success it inserts the row, bumps the cached user count and redirects to the user list. The
 * read-only properties feed the form back to the template and substitute defaults for empty
 * values.
 */
using System;
using System.Collections.Specialized;
using System.Web.Security;

namespace RalroZo.FilesWebPages
{
	/// <summary>
	/// FilesUserAdd 的摘要说明。
	/// </summary>
	public class UCFilesUserAdd : Skins 
	{
		#region 统一类属性

		private int _curPage;
		public int CurPage  
		{
			get 
			{
				return _curPage;
			}
		}

		public string FormItemErrInfo  
		{
			get 
			{
				return formItemErrInfo;
			}
		}


		#region 提交的表单选项内含信息
		private string formItemErrInfo = "";
		private string _userID;
		public string UserID  
		{
			get 
			{
				return _userID;
			}
		}

		private string _userPwd;
		public string UserPwd 
		{
			get 
			{
				return _userPwd;
			}
		}

		private string _userType;

		private string _userFileType;
		public string UserFileType  
		{
			get 
			{
				return _userFileType=="" ? "*" : _userFileType;
			}
		}

		private string _userRootDir;
		public string UserRootDir  
		{
			get 
			{
				return _userRootDir=="" ? "/" : _userRootDir;
			}
		}

		private string _userDefaultDir;
		public string UserDefaultDir  
		{
			get 
			{
				return _userDefaultDir=="" ? "/" : _userDefaultDir;
			}
		}

		private int _maxFileSize;
		public int MaxFileSize  
		{
			get 
			{
				// Shows the stored size divided by 1000, so 1500 shows as 1; a negative stored
				// value shows as 500.
				return _maxFileSize<0? 500 : (_maxFileSize/1000);
			}
		}

		private int _dirPageSize;
		public int DirPageSize  
		{
			get 
			{
				return _dirPageSize;
			}
		}

		private int _filePageSize;
		public int FilePageSize  
		{
			get 
			{
				return _filePageSize;
			}
		}
		#endregion
		#endregion

		private NameValueCollection userInfo;

		protected void Page_Load(object sender, EventArgs e)
		{
			// 在此处放置用户代码以初始化页面

			_curPage = Math.Max(Str.Fix(Request.QueryString["p"],1),1);

			#region 接收提交的表单选项内含信息
			_userID = Request.Form["UserID"]==null ? "" : Request.Form["UserID"].Trim();
			_userPwd = Request.Form["UserPwd"]==null ? "" : Request.Form["UserPwd"].Trim();
			// Any UserType value other than "Admin", including a missing one, gives grade 0.
			_userType = (Request.Form["UserType"]=="Admin")?"1":"0";
			_userFileType = Request.Form["UserFileType"]==null ? "*" : Request.Form["UserFileType"].Trim();
			_userRootDir = Request.Form["UserRootDir"]==null ? "" : Request.Form["UserRootDir"].Trim();
			_userDefaultDir = Request.Form["UserDefaultDir"]==null ? "" : Request.Form["UserDefaultDir"].Trim();
			// The submitted size is multiplied by 1000 and capped at int.MaxValue before the cast.
			// So "1.5" stores 1500, and a huge entry stores int.MaxValue instead of overflowing.
			_maxFileSize = (int)Math.Min(Str.CDbl(Request.Form["MaxFileSize"],200)*1000, int.MaxValue);
			_dirPageSize = Math.Min(200,Math.Max(2,Str.Fix(Request.Form["DirPageSize"], 20)));
			_filePageSize = Math.Min(200,Math.Max(2,Str.Fix(Request.Form["FilePageSize"], 20)));
			#endregion

			this.cUserCtrl = this.Page.Controls[0];
			// The error panel is looked up before the session check because both the GET path and
			// the success path hide it.
			this.cTmpCtrl = this.cUserCtrl.FindControl("FormItemErr");
			// 验证用户有效性
			this.userInfo = Session["FilesUserInfo"] as System.Collections.Specialized.NameValueCollection;
			if (this.userInfo==null)
				Response.Redirect("FilesLogin.aspx?ref="+Str.UrlEnc(Request.Url.PathAndQuery));

			// 权限判断
			if (this.userInfo["PribenixUserGrade"]!="1") 
			{
				ShowErrorInfo("noUserAuthorization");
			}

			else
			{
				if (Request.RequestType == "POST")
				{
					// Checks run in order and only the first failure is reported. The name length
					// uses Str.GetStrLen rather than Length, and the password must be 6..32
					// characters after trimming.
					if (Str.GetStrLen(_userID)<3 || Str.GetStrLen(_userID)>12) formItemErrInfo = "用户名只能由3到12个英文或2-6个中文组成！";
					else if (!Str.CheckUserName(_userID, 2, 12)) formItemErrInfo = "您提交的用户名称含有特殊字符，请仔细检查！";
					else if (_userPwd.Length<6 || _userPwd.Length>32) formItemErrInfo = "您填写的用户密码不正确，请仔细检查！";
					else if (_userFileType=="") formItemErrInfo = "您填写的用户文件类型不正确，请仔细检查！";
					else if (!Str.IsVirtualPath(_userRootDir)) formItemErrInfo = "您填写的用户管理目录不正确，请仔细检查！";
					else if (!Str.IsVirtualPath(_userDefaultDir)) formItemErrInfo = "您填写的用户默认目录不正确，请仔细检查！";
					else if (string.Compare(_userRootDir.TrimEnd('/')+"/", 0, _userDefaultDir+"/", 0, _userRootDir.TrimEnd('/').Length+1, true)!=0) formItemErrInfo = "用户默认目录必须是用户管理目录的一部分！";
					else
					{
						string sqlStr = "insert into FilesUser (PribenixUserID,PribenixUserPwd,PribenixUserGrade,UserFileType,UserRootDir,UserDefaultDir,UserMaxFileSize,UserDirPageSize,UserFilePageSize) values ('"
							+_userID.Replace("'", "''")+"','"
							+FormsAuthentication.HashPasswordForStoringInConfigFile(_userPwd, "MD5")+"',"
							+_userType+",'"
							+_userFileType.Replace("'", "''")+"','"
							+_userRootDir.Replace("'", "''")+"','"
							+_userDefaultDir.Replace("'", "''")+"',"
							+_maxFileSize+","
							+_dirPageSize+","
							+_filePageSize+")";

						#region 添加USER页
							this.InitConn();
							if (this.ExecNonQuery(sqlStr))
							{
								this.DisposeConn();
								if (this.cTmpCtrl!=null) this.cTmpCtrl.Visible = false;
								// The cached count is incremented only when it is already present
								// as an int; otherwise the list page recounts from the database.
								if (Application["FilesUserCount"]!=null && Application["FilesUserCount"] is int)
								{
									Application.Lock();
									Application["FilesUserCount"] = Convert.ToInt32(Application["FilesUserCount"])+1;
									Application.UnLock();
								}
								// DisposeConn runs before this call because Redirect ends the
								// request.
								Response.Redirect("FilesUser.aspx?p="+_curPage);
							}
							else
							{
								this.DisposeConn();
								formItemErrInfo = "添加用户失败，可能该用户已存在与数据库中！";
							}
						#endregion
					}
				}
				else if (this.cTmpCtrl!=null) this.cTmpCtrl.Visible = false;
			}
			this.processTime = (DateTime.Now.TimeOfDay.Subtract(startTime)).TotalMilliseconds.ToString();
		}
	}
}
