/*
 * On load, picks a return address from the ref query value, else the referring page, and removes
 * the shared FilesUserCount application entry under the application lock.
 */
using System;
using RalroZo.FilesWebControls;

namespace RalroZo.FilesWebPages
{
	/// <summary>
	/// FilesLoginOut 的摘要说明。
	/// </summary>
	public class UCFilesLoginOut : Skins 
	{
		#region 统一类属性

		private string _refUrl = null;
		public string RefUrl  
		{
			get 
			{
				return _refUrl==null?"":_refUrl;
			}
		}

		#endregion
		
		protected void Page_Load(object sender, EventArgs e)
		{
			// 在此处放置用户代码以初始化页面
			_refUrl = Request.QueryString["ref"];
			if (_refUrl==null)
			{
				// A referrer on this same path yields FilesExplorer.aspx instead.
				if (Request.UrlReferrer!=null)
					_refUrl = (Request.Url.AbsolutePath==Request.UrlReferrer.AbsolutePath)?"FilesExplorer.aspx":Request.UrlReferrer.PathAndQuery;
			}

			Application.Lock();
			Application.Remove("FilesUserCount");
			Application.UnLock();
		}
	}
}
