/*
 * Backs an error page. It exposes the error code from the e query parameter and a return URL, and
 * it records the milliseconds elapsed since startTime.
 */
using System;

namespace RalroZo.FilesWebPages
{
	/// <summary>
	/// FilesErrInfo 的摘要说明。
	/// </summary>
	public class UCFilesErrInfo : Skins 
	{
		#region 统一类属性

		private string _refUrl = null;
		public string RefUrl  
		{
			get 
			{
				return _refUrl==null?"FilesExplorer.aspx":_refUrl;
			}
		}

		public string ErrType  
		{
			get 
			{
				return Request.QueryString["e"]==null ? "" : Str.JsParamEnc(Request.QueryString["e"]);
			}
		}

		#endregion
		
		protected void Page_Load(object sender, EventArgs e)
		{
			// 在此处放置用户代码以初始化页面
			_refUrl = Request.QueryString["ref"];
			// The ref parameter comes first and the referrer's path and query is the fallback.
			// RefUrl falls back to the explorer page when both are missing.
			if (_refUrl==null && Request.UrlReferrer!=null)
				_refUrl = Request.UrlReferrer.PathAndQuery;
			this.processTime = (DateTime.Now.TimeOfDay.Subtract(startTime)).TotalMilliseconds.ToString();
		}
	}
}
