/*
 * Logs the user out by dropping the FilesUserInfo and FilesSubCont session entries, then renders
 * the skinned page.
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
	/// FilesLoginOut 的摘要说明。
	/// </summary>
	public class FilesLoginOut : FilesPage
	{
		protected void Page_Load(object sender, EventArgs e)
		{
            // Removing a key that is absent does nothing, so repeat visits are harmless.
            Session.Remove("FilesUserInfo");
            Session.Remove("FilesSubCont");
            LoadSkinControl();
		}
	}
}
