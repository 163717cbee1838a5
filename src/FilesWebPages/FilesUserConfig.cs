/*
 * Lets the signed-in user view and change their own settings. The user ID comes from the
 * FilesUserInfo session collection, not from the form. A GET loads the stored row into the private
 * fields for the template. A POST validates the form, updates only the password, default directory
 * and page sizes, and on success copies the new values back into the session collection. The other
 * posted fields (type, file type, root directory) are read and partly validated but not written.
 */
using System;
using System.Collections.Specialized;
using System.Web.Security;

namespace RalroZo.FilesWebPages
{
	/// <summary>
	/// FilesUserConfig 的摘要说明。
	/// </summary>
	public class UCFilesUserConfig : Skins 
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

		/// <summary>
		/// Labels the current grade: "1" shows administrator, and anything else shows regular user.
		/// </summary>
		protected string UserTypeName  
		{
			get 
			{
				return _userType=="1" ? "管理员" : "普通用户";
			}
		}

		private string _userType;
		protected string UserType  
		{
			get 
			{
				return _userType;
			}
		}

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
				return _userRootDir;
			}
		}

		private string _userDefaultDir;
		public string UserDefaultDir  
		{
			get 
			{
				return _userDefaultDir;
			}
		}

		private int _maxFileSize;
		public int MaxFileSize  
		{
			get 
			{
				// Negative stored sizes show as 500; otherwise the stored value is divided by
				// 1000.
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

			this.cUserCtrl = this.Page.Controls[0];
			this.cTmpCtrl = this.cUserCtrl.FindControl("FormItemErr");

			// 验证用户有效性
			this.userInfo = (NameValueCollection)Session["FilesUserInfo"];
			if (this.userInfo==null)
				Response.Redirect("FilesLogin.aspx?ref="+Str.UrlEnc(Request.Url.PathAndQuery));

			// 权限判断
			if (this.userInfo["PribenixUserID"]==null || !Str.CheckUserName(this.userInfo["PribenixUserID"], 2, 12)) 
			{
				// A session without a well-formed user ID is sent to the logout page instead of
				// being served.
				Response.Redirect("FilesLoginOut.aspx?nTime="+nTime);
			}

			else
			{
				_userID = this.userInfo["PribenixUserID"];
				if (Request.RequestType == "POST")
				{
					#region 接收提交的表单选项内含信息
					string _userPwd = Request.Form["UserPwd"]==null ? "" : Request.Form["UserPwd"];
					string _userPwdOld = Request.Form["UserPwdOld"]==null ? "" : Request.Form["UserPwdOld"];
					_userType = (Request.Form["UserType"]=="Admin")?"1":"0";
					_userFileType = Request.Form["UserFileType"]==null ? "*" : Request.Form["UserFileType"];
					_userRootDir = Request.Form["UserRootDir"]==null ? "" : Request.Form["UserRootDir"].Trim();
					_userDefaultDir = Request.Form["UserDefaultDir"]==null ? "" : Request.Form["UserDefaultDir"];
					// The size limit is taken from the session, not the form. A negative result,
					// such as the -1 passed to Str.Fix, makes MaxFileSize show 500.
					_maxFileSize = Str.Fix(this.userInfo["UserMaxFileSize"],-1);
					_dirPageSize = Math.Min(200,Math.Max(2,Str.Fix(Request.Form["DirPageSize"], 20)));
					_filePageSize = Math.Min(200,Math.Max(2,Str.Fix(Request.Form["FilePageSize"], 20)));
					#endregion
					// The old password is always required and must be 6..32 characters long. An
					// empty new password means keep the current one.
					if (_userPwdOld.Length<6 || _userPwdOld.Length>32) formItemErrInfo = "您填写的原密码不正确，请仔细检查！";
					else if (_userPwd!="" && (_userPwd.Length<6 || _userPwd.Length>32)) formItemErrInfo = "您填写的新密码不正确，请仔细检查！";
					else if (_userFileType=="") formItemErrInfo = "您填写的用户文件类型不正确，请仔细检查！";
					else if (!Str.IsVirtualPath(_userRootDir)) formItemErrInfo = "您填写的用户管理目录不正确，请仔细检查！";
					else if (!Str.IsVirtualPath(_userDefaultDir)) formItemErrInfo = "您填写的用户默认目录不正确，请仔细检查！";
					else
					{
						string sqlStr;
						if (_userPwd!="") 
						{
							// The where clause matches on the hash of the old password, so a wrong
							// old password updates no row and AffectedRows stays 0.
							sqlStr = "update FilesUser set PribenixUserPwd='"
								+FormsAuthentication.HashPasswordForStoringInConfigFile(_userPwd, "MD5")+"',UserDefaultDir='"
								+_userDefaultDir.Replace("'", "''")+"',UserDirPageSize="
								+_dirPageSize+",UserFilePageSize="
								+_filePageSize+" where PribenixUserID='"
								+_userID.Replace("'", "''")+"' and PribenixUserPwd='"+FormsAuthentication.HashPasswordForStoringInConfigFile(_userPwdOld, "MD5")+"'";
						}

						else
						{
							// Same update without the password column, still gated by the old
							// password hash.
							sqlStr = "update FilesUser set UserDefaultDir='"
								+_userDefaultDir.Replace("'", "''")+"',UserDirPageSize="
								+_dirPageSize+",UserFilePageSize="
								+_filePageSize+" where PribenixUserID='"
								+_userID.Replace("'", "''")+"' and PribenixUserPwd='"+FormsAuthentication.HashPasswordForStoringInConfigFile(_userPwdOld, "MD5")+"'";
						}

						this.InitConn();
						if (this.ExecNonQuery(sqlStr))
						{
							// Exactly one matched row counts as success; any other count leads to
							// the generic failure message.
							if (this.AffectedRows==1)
							{
								this.DisposeConn();
								// Updating the session collection keeps later requests that read
								// FilesUserInfo in step with the stored values.
								this.userInfo["UserDefaultDir"] = _userDefaultDir;
								this.userInfo["UserDirPageSize"] = _dirPageSize.ToString();
								this.userInfo["UserFilePageSize"] = _filePageSize.ToString();
								formItemErrInfo = _userPwd!="" ? "修改资料成功！请牢记您的新密码以便下次顺利登陆！" : "修改资料成功！";
							}
							else
							{
								this.DisposeConn();
								formItemErrInfo = "修改资料失败，可能您填写的信息不正确或未做任何修改！";
							}
						}
						else
						{
							this.DisposeConn();
							// ExceptionDesc from the failed statement is passed through
							// Str.JsParamEnc and embedded in an alert link.
							formItemErrInfo = "执行SQL语句时<a href='javascript:void(0)' onclick=\"alert('详细错误信息：\\n\\n"+Str.JsParamEnc(this.ExceptionDesc, 1)+"')\">发生错误</a>，请联系管理员！";
						}
					}
				}
				else if (Str.CheckUserName(_userID, 2, 12))
				{
					#region 初始化数据库连接
					this.InitConn();
					#endregion

					// A non-POST request loads the stored settings of the session user; the ID was
					// checked with Str.CheckUserName just before the query is built.
					this.ExecReader("select PribenixUserID,PribenixUserGrade,UserFileType,UserRootDir,UserDefaultDir,UserMaxFileSize,UserDirPageSize,UserFilePageSize from FilesUser where PribenixUserID='"+_userID.Replace("'", "''")+"'");
					if(oDr.Read())
					{
						_userID = oDr.GetString(0);
						_userType = oDr.GetInt32(1).ToString();
						_userFileType = oDr.GetString(2);
						_userRootDir = oDr.GetString(3);
						_userDefaultDir = oDr.GetString(4);
						_maxFileSize = oDr.GetInt32(5);
						_dirPageSize = oDr.GetInt32(6);
						_filePageSize = oDr.GetInt32(7);
						oDr.Close();
						this.DisposeConn();
						if (this.cTmpCtrl!=null) this.cTmpCtrl.Visible = false;
					}
					else
					{
						oDr.Close();
						this.DisposeConn();
						// A session user with no row in FilesUser gets the userNotExist error.
						ShowErrorInfo("userNotExist");
					}
				}
				else ShowErrorInfo("errUserID");
			}
			this.processTime = (DateTime.Now.TimeOfDay.Subtract(startTime)).TotalMilliseconds.ToString();
		}
	}
}
