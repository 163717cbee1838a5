/*
 * Shows the error page by loading the skin control; unlike the download and modify pages, it runs
 * no session check.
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
	/// FilesErrInfo 的摘要说明。
	/// </summary>
	public class FilesErrInfo : FilesPage
	{
		protected void Page_Load(object sender, EventArgs e)
		{
			LoadSkinControl();
		}
	}
}
