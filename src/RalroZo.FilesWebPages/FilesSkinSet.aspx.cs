/*
 * Handles act=setSkin by clamping the id query value to a valid index in FilesSkins and saving it
 * as skin in the FilesNetInfo cookie for 365 days. It then redirects to the referrer or to
 * FilesExplorer.aspx. Every other request is redirected to FilesExplorer.aspx.
 * FilesPage.LoadSkinControl reads this cookie to choose the skin.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Configuration;
using System.Data.OleDb;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace RalroZo.FilesWebPages
{
	/// <summary>
	/// FilesSkinSet 的摘要说明。
	/// </summary>
    public class FilesSkinSet : FilesPage 
	{
        /// <summary>
        /// Referrer's path and query, or FilesExplorer.aspx when there is no referrer.
        /// </summary>
        public string BackUrl 
        { get 
          { return (Request.UrlReferrer!=null)? Request.UrlReferrer.PathAndQuery: "FilesExplorer.aspx" ;}
        }
		protected void Page_Load(object sender, EventArgs e)
		{
            string sAct = Request.QueryString["act"] ;
            if (sAct=="setSkin") 
            {
                string [] sFilesSkins = ConfigurationSettings.AppSettings["FilesSkins"].Split(';') ;
                // Clamped like the cookie read in FilesPage; an id of -3 becomes 0.
                int nSkinID = Math.Min(Math.Max(0,Skins.Str.Fix(Request.QueryString["id"],0)),sFilesSkins.GetUpperBound(0)) ;
                HttpCookie aCook = new HttpCookie("FilesNetInfo") ; 
                aCook.Values["skin"] = nSkinID.ToString() ;
                aCook.Expires = DateTime.Now.AddDays(365) ;
                Response.Cookies.Add(aCook) ;
                if(Request.UrlReferrer!=null)
                    Response.Redirect(Request.UrlReferrer.PathAndQuery) ;
                else 
                    Response.Redirect("FilesExplorer.aspx") ;
                return ;
            }
            Response.Redirect("FilesExplorer.aspx") ;
		}
	}
}
