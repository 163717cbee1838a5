/*
 * Lists users page by page for administrators and deletes users in bulk on POST. The total user
 * count is cached in application state under FilesUserCount. Page_Load reads that count and
 * recounts from the database when it is absent or below 1. It lowers the count after deletions,
 * then pages through a forward-only reader and binds the remaining rows to the FilesUsers
 * repeater. FilesUsers_ItemCreated counts the created items so Page_Load can correct the cached
 * total when fewer rows turn up than expected.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace RalroZo.FilesWebPages
{
	/// <summary>
	/// FilesUser 的摘要说明。
	/// </summary>
	public class UCFilesUser : Skins 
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

		private int _userCount;
		public int UserCount  
		{
			get 
			{
				return _userCount;
			}
		}

		private int _pageSize;
		public int PageSize  
		{
			get 
			{
				return _pageSize;
			}
		}

		private int _pageCount;
		public int PageCount  
		{
			get 
			{
				return _pageCount;
			}
		}
		#endregion

		private int enumCount;
		private System.Collections.Specialized.NameValueCollection userInfo;
		private Repeater repeater;

		/// <summary>
		/// Maps a grade value to its display label: "1" gives administrator, and any other value,
		/// including null, gives regular user.
		/// </summary>
		public string UserType(string str)
		{
			return (str=="1")?"管理员":"普通用户";
		}

		protected void Page_Load(object sender, EventArgs e)
		{
			// 在此处放置用户代码以初始化页面
			_curPage = Math.Max(Str.Fix(Request.QueryString["p"],1),1);
			// The page size comes from the UserManagePageSize app setting, clamped to 2..200, so
			// 500 becomes 200 and 1 becomes 2.
			_pageSize = Math.Min(200,Math.Max(2,Str.Fix(System.Configuration.ConfigurationSettings.AppSettings["UserManagePageSize"], 20)));

			this.userInfo = Session["FilesUserInfo"] as System.Collections.Specialized.NameValueCollection;
			// Response.Redirect with one argument ends the request, so the grade lookup below is
			// not reached without a session.
			if (this.userInfo==null)
				Response.Redirect("FilesLogin.aspx?ref="+Str.UrlEnc(Request.Url.PathAndQuery));

			// 权限判断
			if (this.userInfo["PribenixUserGrade"]!="1") {
				ShowErrorInfo("noUserAuthorization");
			}
			else
			{
				this.cUserCtrl = this.Page.Controls[0];
				this.cTmpCtrl = this.cUserCtrl.FindControl("FilesUsers");
				this.repeater = this.cTmpCtrl as Repeater;

				if (this.repeater!=null)
				{
					#region 初始化数据库连接
					this.InitConn();
					#endregion

					#region 初始化用户数
					if (Application["FilesUserCount"]!=null && Application["FilesUserCount"] is int)
						_userCount = Convert.ToInt32(Application["FilesUserCount"]);
					else
						_userCount = 0;

					if (_userCount<1) 
					{
						this.ExecReader("Select Count(*) from FilesUser");
						if(oDr.Read()) 
						{
							_userCount = oDr.GetInt32(0);
							Application.Lock();
							Application["FilesUserCount"] = _userCount;
							Application.UnLock();
						}
						oDr.Close();
					}
					#endregion

					#region 批量删除用户代码数
					if (Request.RequestType == "POST")
					{
						string uList = Request.Form["UserID"];
						if (uList != null && uList.Trim()!="")
						{
							// Checked boxes arrive comma-joined, and each comma becomes an
							// or-clause after single quotes are doubled. For example, "a,b" yields
							// where PribenixUserID='a' or PribenixUserID='b'.
							uList = "Delete from FilesUser where PribenixUserID='"+uList.Replace("'", "''").Replace(",", "' or PribenixUserID='")+"'";
							this.ExecNonQuery(uList);
							_userCount -= this.AffectedRows;
							Application.Lock();
							Application["FilesUserCount"] = _userCount;
							Application.UnLock();
							Response.Write("<!--删除用户数："+this.AffectedRows+" 人-->\r\n");
						}
					}
					#endregion

					#region 计算总页数pageCount 处理pageShow 计算startEnum endEnum
					_pageCount = _userCount / _pageSize;
					// Ceiling division: 45 users at 20 per page gives 2, and 2.25 > 2 raises it to
					// 3. With no users, both the page count and the current page become 0.
					if ((double)_userCount / (double)_pageSize > _pageCount) _pageCount++;
					if (_curPage>_pageCount) _curPage = _pageCount;

					enumCount = 0;
					this.ExecReader("Select top " +(_curPage*_pageSize).ToString()+ " PribenixUserID,PribenixUserGrade,UserFileType,UserRootDir,UserMaxFileSize/1000 as MaxFileSize from FilesUser");
					// The query fetches only the first curPage*pageSize rows. This loop skips the
					// earlier pages, leaving the reader at the first row of the current page.
					while(enumCount<(_curPage-1)*_pageSize) {
						if(oDr.Read())
						{
							enumCount ++;
						}
						else
						{
							break;
						}
					}
					
					this.repeater.DataSource = this.oDr;
					this.repeater.DataBind();

					oDr.Close();
					#endregion

					this.DisposeConn();
					// enumCount now holds the skipped rows plus the ItemCreated calls. For
					// example, with a cached count of 45, page 3 at 20 per page and only 43 rows
					// present, 43 < min(45, 60), so the cache is reset to 43.
					if (enumCount<Math.Min(_userCount, _curPage*_pageSize))
					{
						Application.Lock();
						Application["FilesUserCount"] = enumCount;
						Application.UnLock();
					}
				}
			}
			this.processTime = (DateTime.Now.TimeOfDay.Subtract(startTime)).TotalMilliseconds.ToString();
		}


		protected void FilesUsers_ItemCreated(object sender, RepeaterItemEventArgs e)
		{
			enumCount ++;
		}
	}
}
