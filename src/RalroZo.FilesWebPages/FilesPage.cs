/*
 * Base page for the file pages. CheckUserSession validates the session's user collection and
 * redirects to FilesLogin.aspx when it is missing or incomplete. LoadSkinControl picks a skin from
 * the FilesSkins setting using the FilesNetInfo cookie and checks the host against the
 * FilesLicence setting. It then loads the page's .ascx from that skin's folder. Derived pages call
 * CheckUserSession in Page_Init before LoadSkinControl in Page_Load, so oNVCollUserSession is set
 * before the control loads.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Collections.Specialized;
using System.Configuration;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace RalroZo.FilesWebPages
{
	/// <summary>
	/// FilesPage 的摘要说明。
	/// </summary>
	public class FilesPage : Page
	{
        /// <summary>
        /// Holds the session's user collection after CheckUserSession; set to null when validation
        /// fails.
        /// </summary>
        protected NameValueCollection oNVCollUserSession;

        /// <summary>
        /// Builds a 32-char key from host and seed. The seed is repeated and cut to 64 chars. The
        /// host is prefixed to it and the first 64 chars kept. Sixteen groups of four positions
        /// from both arrays are then combined bitwise into two output chars each.
        /// </summary>
        private static string ComputeLicenceKey(string sHost , string sSeed)
        {
            System.Text.StringBuilder cfg = new System.Text.StringBuilder(sSeed) ;
            // Repeats the seed until it reaches at least 64 chars; a 10-char seed runs i = 1..6,
            // giving 70 chars before trimming to 64.
            for (int i = 1 ; i < (64.0/sSeed.Length) ; i ++) cfg.Append(sSeed) ;
            sSeed = cfg.Remove(64,cfg.Length-64).ToString() ;
            char[] aChar = sSeed.ToCharArray() ; 
            char[] bChar = (sHost + sSeed).ToCharArray(0,64) ;
            int aCharN , zPos ;
            for (int i = 0 ; i < 16 ; i ++) 
            {
                // Group i reads positions 4i to 4i+3 of the combined host-and-seed array and of
                // the seed array.
                aCharN = ((Convert.ToInt32(bChar[4*i])&Convert.ToInt32(aChar[4*i]))|
                    (Convert.ToInt32(bChar[4*i+1])&Convert.ToInt32(aChar[4*i+1]))) ^ 
                    ((Convert.ToInt32(bChar[4*i+2])|Convert.ToInt32(aChar[4*i+2]))&
                    (Convert.ToInt32(bChar[4*i+3])|Convert.ToInt32(aChar[4*i+3]))) ; 
                aCharN &= 24415 ;
                aCharN |= 16448 ; 
                // The high and low bytes each become one output char, and a value equal to 64 or
                // above 90 is shifted by an amount that depends on i.
                zPos = aCharN/256 ;
                if (zPos==64)
                    zPos += 1+i ; 
                else if (zPos>90)
                    zPos -= i+5 ; 
                aCharN = aCharN & 255 ;
                if (aCharN==64)
                    aCharN += 1+i ; 
                else if (aCharN>90)
                    aCharN -= i+5 ; 
                // Writes go to positions 2i and 2i+1, which stay below 4(i+1), so they never
                // overlap positions that later groups still read.
                bChar[2*i] = Convert.ToChar(zPos) ;
                bChar[2*i+1] = Convert.ToChar(aCharN) ;
            }
            // Only the first 32 chars, all of them rewritten by the loop, form the key.
            return (new string(bChar)).Substring(0,32) ;
        }

        /// <summary>
        /// Redirects to FilesErrInfo.aspx with the message and a ref built from the current file
        /// name plus its query string, encoded with Skins.Str.UrlEnc.
        /// </summary>
        public void ShowErrorInfo(string sErr)
        { 
            string sQuery = ((Request.Url.Query==null)? "" : Request.Url.Query) ;
            Response.Redirect("FilesErrInfo.aspx?e="+sErr+"&ref="+Skins.Str.UrlEnc(Request.FilePath.Substring(Request.FilePath.Replace("\\","/").LastIndexOf("/")+1) + sQuery)) ;
        }

        internal void LoadSkinControl(string s)
        {
            // Clears existing controls so only the loaded skin control is rendered.
            Controls.Clear() ;
            // Skins are separated by ';', and the folder name is the text after the last '|' of
            // the chosen entry.
            string [] sFilesSkins = ConfigurationSettings.AppSettings["FilesSkins"].Split(';') ;
            int nSkinID = 0 ;
            // The cookie's skin value, read through Skins.Str.Fix with 0 as its second argument,
            // is clamped to a valid index; with three skins, a value of 7 becomes 2.
            if (Request.Cookies!=null && Request.Cookies["FilesNetInfo"]!=null)
                nSkinID = Math.Min(Math.Max(Skins.Str.Fix(Request.Cookies["FilesNetInfo"].Values["skin"],0),0),sFilesSkins.GetUpperBound(0)) ;
            string sSkinName = sFilesSkins[nSkinID].Substring(sFilesSkins[nSkinID].LastIndexOf('|')+1) ;
			
			string thisHost = string.Compare(Request.Url.Host , 0 , "www." , 0 , 4 , true) == 0 ? Request.Url.Host.Substring(4) : Request.Url.Host ;

			// Loopback requests skip the check. Wrapping both the setting and the key in '|'
			// requires the key to match one whole entry, not part of another.
			if (Request.Url.IsLoopback==false && DateTime.Now>new DateTime(2004,8,20)
				&& (("|"+ConfigurationSettings.AppSettings["FilesLicence"]+"|").IndexOf("|"+ComputeLicenceKey(thisHost,"LICENCE_SALT_PLACEHOLDER")+"|") < 0) ) {
				Response.Write("<br><br><center style='font-size:12px'>已超过系统试用期，请至<a href='http://www.vendor.example'>vendor.example</a>获取Licence！</center>") ;
				// Response.End stops the request, so no skin control is loaded.
				Response.End() ;
			}else{
				// Loads ./skin/<skin folder>/<control file> relative to the page.
				Control aLoadCon = LoadControl("./skin/"+sSkinName+"/"+s) ;
				Controls.Add(aLoadCon) ;
			}
        }
        internal void LoadSkinControl()
        {
            // E.g. a request for /FilesIndex.aspx loads FilesIndex.ascx.
            string sExeFileName = System.IO.Path.GetFileNameWithoutExtension(Request.CurrentExecutionFilePath);
            this.LoadSkinControl(sExeFileName + ".ascx");
        }

        internal void CheckUserSession()
        {
            // The as cast yields null when the entry is missing or is not a NameValueCollection.
            oNVCollUserSession = Session["FilesUserInfo"] as NameValueCollection ;
            if (oNVCollUserSession!=null)
            { 
                // All ten keys must be present, and the user ID must also pass
                // Skins.Str.CheckUserName with 2 and 12.
                if (oNVCollUserSession["PribenixUserID"]==null || !Skins.Str.CheckUserName(oNVCollUserSession["PribenixUserID"],2,12)
                    || oNVCollUserSession["PribenixUserPwd"]==null || oNVCollUserSession["PribenixUserGrade"]==null 
                    || oNVCollUserSession["UserFileType"]==null || oNVCollUserSession["UserRootDir"]==null || 
                    oNVCollUserSession["UserDefaultDir"]==null || oNVCollUserSession["UserMaxFileSize"]==null 
                    || oNVCollUserSession["UserDirPageSize"]==null || oNVCollUserSession["UserFilePageSize"]==null)
                { 
                    // Clears the field and the session entry so an incomplete session is not
                    // reused.
                    oNVCollUserSession=null ;
                    Session.Remove("FilesUserInfo");
                    // The ref parameter carries the current path and query.
                    Response.Redirect("FilesLogin.aspx?ref="+Skins.Str.UrlEnc(Request.Url.PathAndQuery)) ;
                }
            }else{
                Response.Redirect("FilesLogin.aspx?ref="+Skins.Str.UrlEnc(Request.Url.PathAndQuery)) ;
            }
        }
	}
}
