/*
 * Lets an administrator edit any user's account. Page_Load takes one of two paths. When the POST
 * carries a UserID, it validates the submitted fields, updates that user's row and redirects to
 * the list on success. Otherwise it loads the user named by the id query parameter into the
 * private fields, which the template reads through the properties and GetCheckAttr. Any validation
 * or update failure leaves the form shown with FormItemErrInfo set.
 */
using System;
using System.Collections.Specialized;
using System.Web.Security;

namespace RalroZo.FilesWebPages
{
	/// <summary>
	/// FilesUserModify 的摘要说明。
	/// </summary>
	public class UCFilesUserModify : Skins 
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
				return _userFileType;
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

		/// <summary>
		/// Returns " checked" for the radio button whose value matches the loaded or posted grade
		/// and "" for every other button; for example, GetCheckAttr(1) checks the administrator
		/// button for a grade-1 user.
		/// </summary>
		protected string GetCheckAttr(int iType)
		{
			if (this._userType==iType.ToString()) return " checked";
			else return "";
		}

		protected void Page_Load(object sender, EventArgs e)
		{
			// 在此处放置用户代码以初始化页面
			_curPage = Math.Max(Str.Fix(Request.QueryString["p"],1),1);

			this.cUserCtrl = this.Page.Controls[0];
			this.cTmpCtrl = this.cUserCtrl.FindControl("FormItemErr");

			// 验证用户有效性
			this.userInfo = (NameValueCollection)Session["FilesUserInfo"];
			// Redirect ends the request, so the grade check is never run on a null collection.
			if (this.userInfo==null)
				Response.Redirect("FilesLogin.aspx?ref="+Str.UrlEnc(Request.Url.PathAndQuery));

			// 权限判断
			if (this.userInfo["PribenixUserGrade"]!="1") 
			{
				ShowErrorInfo("noUserAuthorization");
			}

			else
			{
				// A POST without UserID falls through to the load path, as a GET does.
				if (Request.RequestType == "POST" && Request.Form["UserID"]!=null)
				{
					#region 接收提交的表单选项内含信息
					_userID = Request.Form["UserID"].Trim();
					_userPwd = Request.Form["UserPwd"]==null ? "" : Request.Form["UserPwd"];
					_userType = (Request.Form["UserType"]=="Admin")?"1":"0";
					_userFileType = Request.Form["UserFileType"]==null ? "*" : Request.Form["UserFileType"].Trim();
					_userRootDir = Request.Form["UserRootDir"]==null ? "" : Request.Form["UserRootDir"];
					_userDefaultDir = Request.Form["UserDefaultDir"]==null ? "" : Request.Form["UserDefaultDir"];
					// Str.CDbl gets 0 as its second argument here, where the add page passes 200.
					// The cap at int.MaxValue keeps the cast in range.
					_maxFileSize = (int)Math.Min(Str.CDbl(Request.Form["MaxFileSize"],0)*1000, int.MaxValue);
					_dirPageSize = Math.Min(200,Math.Max(2,Str.Fix(Request.Form["DirPageSize"], 20)));
					_filePageSize = Math.Min(200,Math.Max(2,Str.Fix(Request.Form["FilePageSize"], 20)));
					#endregion

					// These are the same ordered checks as on the add page, except that the
					// password may be empty, meaning leave it unchanged.
					if (Str.GetStrLen(_userID)<3 || Str.GetStrLen(_userID)>12) formItemErrInfo = "用户名只能由3到12个英文或2-6个中文组成！";
					else if (!Str.CheckUserName(_userID, 2, 12)) formItemErrInfo = "您提交的用户名称含有特殊字符，请仔细检查！";
					else if (_userPwd!="" && (_userPwd.Length<6 || _userPwd.Length>32)) formItemErrInfo = "您填写的用户密码不正确，请仔细检查！";
					else if (_userFileType=="") formItemErrInfo = "您填写的用户文件类型不正确，请仔细检查！";
					else if (!Str.IsVirtualPath(_userRootDir)) formItemErrInfo = "您填写的用户管理目录不正确，请仔细检查！";
					else if (!Str.IsVirtualPath(_userDefaultDir)) formItemErrInfo = "您填写的用户默认目录不正确，请仔细检查！";
					else if (string.Compare(_userRootDir.TrimEnd('/')+"/", 0, _userDefaultDir+"/", 0, _userRootDir.TrimEnd('/').Length+1, true)!=0) formItemErrInfo = "用户默认目录必须是用户管理目录的一部分！";
					else
					{
						string sqlStr;
						if (_userPwd!="") 
						{
							// With a new password, every column including the hash is rewritten,
							// and the row is picked by the posted UserID.
							sqlStr = "update FilesUser set PribenixUserPwd='"
								+FormsAuthentication.HashPasswordForStoringInConfigFile(_userPwd, "MD5")+"',PribenixUserGrade="
								+_userType+",UserFileType='"
								+_userFileType.Replace("'", "''")+"',UserRootDir='"
								+_userRootDir.Replace("'", "''")+"',UserDefaultDir='"
								+_userDefaultDir.Replace("'", "''")+"',UserMaxFileSize="
								+_maxFileSize+",UserDirPageSize="
								+_dirPageSize+",UserFilePageSize="
								+_filePageSize+" where PribenixUserID='"
								+_userID.Replace("'", "''")+"'";
						}
						else
						{
							// Without a new password the hash column is left out, so the stored
							// password stays as it was.
							sqlStr = "update FilesUser set PribenixUserGrade="
								+_userType+",UserFileType='"
								+_userFileType.Replace("'", "''")+"',UserRootDir='"
								+_userRootDir.Replace("'", "''")+"',UserDefaultDir='"
								+_userDefaultDir.Replace("'", "''")+"',UserMaxFileSize="
								+_maxFileSize+",UserDirPageSize="
								+_dirPageSize+",UserFilePageSize="
								+_filePageSize+" where PribenixUserID='"
								+_userID.Replace("'", "''")+"'";
						}

						this.InitConn();
						if (this.ExecNonQuery(sqlStr)) 
						{
							// Only exactly one updated row counts as success; any other count
							// shows the failure message and keeps the form.
							if (this.AffectedRows==1)
							{
								this.DisposeConn();
								if (this.cTmpCtrl!=null) cTmpCtrl.Visible = false;
								// The connection is released and the error panel hidden before
								// Redirect ends the request.
								Response.Redirect("FilesUser.aspx?p="+_curPage);
							}
							else
							{
								this.DisposeConn();
								formItemErrInfo = "修改失败，可能该用户已被删除或未更改资料！";
							}
						}
						else
						{
							this.DisposeConn();
							// The database error text is passed through Str.JsParamEnc and shown
							// only behind an alert link.
							formItemErrInfo = "修改用户失败，执行SQL语句时<a href='javascript:void(0)' onclick=\"alert('详细错误信息：\\n\\n"+Str.JsParamEnc(this.ExceptionDesc, 1)+"')\">发生错误</a>！";
						}
					}
				}
				else
				{
					#region 接收提交的表单选项内含信息
					_userID = Request.QueryString["id"]==null ? "" : Request.QueryString["id"].Trim();
					#endregion
					// The id is checked with Str.CheckUserName before it is placed in the query; a
					// failure shows errUserID.
					if (Str.CheckUserName(_userID, 2, 12))
					{
						#region 初始化数据库连接
						this.InitConn();
						#endregion

						this.ExecReader("select PribenixUserID,PribenixUserGrade,UserFileType,UserRootDir,UserDefaultDir,UserMaxFileSize,UserDirPageSize,UserFilePageSize from FilesUser where PribenixUserID='"+_userID.Replace("'", "''")+"'");
						if(oDr.Read())
						{
							// All fields are overwritten from the row, so the ID taken from the
							// query string is replaced by the stored value.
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
							// An id with no matching row shows the userNotExist error.
							ShowErrorInfo("userNotExist");
						}
					}
					else ShowErrorInfo("errUserID");
				}
			}
			this.processTime = (DateTime.Now.TimeOfDay.Subtract(startTime)).TotalMilliseconds.ToString();
		}
	}
}
