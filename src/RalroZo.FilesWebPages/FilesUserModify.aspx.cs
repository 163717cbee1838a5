/*
 * Renders the user-modify page through the skin control after Page_Init has run the same session
 * check the download page uses.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Data.OleDb;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace RalroZo.FilesWebPages
{
	/// <summary>
	/// FilesUserModify 的摘要说明。
	/// </summary>
	public class FilesUserModify : FilesPage
	{
		protected void Page_Init(object sender, EventArgs e)
		{
			// 验证会话及用户信息
			CheckUserSession() ;
		}

		protected void Page_Load(object sender, EventArgs e)
		{
			LoadSkinControl() ;
			return ;
		}
	}
}
