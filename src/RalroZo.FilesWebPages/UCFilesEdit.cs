/*
 * Handles the text editor page. Page_Load requires a logged-in session, takes the file's virtual
 * path from the "key" query value and maps it to a physical path. It then decides whether the user
 * may reach that file. If so, it reads the text into fCont, which the markup reads through
 * EditFileContent. The outcome is shown by toggling named controls, and ButtonStatus disables
 * saving when the user's file types do not include this one. Users whose PribenixUserGrade is 1
 * skip both the root-directory and file-type checks.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.IO;
using RalroZo.FilesWebControls;

namespace RalroZo.FilesWebPages
{
	/// <summary>
	/// UCFilesEdit 的摘要说明。
	/// </summary>
	public class UCFilesEdit : Skins
	{
        string fPath;
        string cPath;
        string fCont;
        /// <summary>
        /// Stays true unless the file-type check fails; ButtonStatus reads it.
        /// </summary>
        bool bLoad = true;
        /// <summary>
        /// Session user record with keys such as UserRootDir, UserFileType and PribenixUserGrade.
        /// </summary>
        System.Collections.Specialized.NameValueCollection FilesUserInfo;
        
        public string EditFilePath
        {
            get {return fPath == null ? "" : fPath; }
        }

        public string EditFileContent
        {
            get { return fCont == null ? "" : fCont; }
        }

        public string UserRootPath
        {
            get { return FilesUserInfo["UserRootDir"]; }
        }

        public string ButtonStatus
        {
            // The leading space lets the markup put this straight inside a tag, giving either
            // nothing or " disabled".
            get { return bLoad ? "" : " disabled"; }
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            // Without the session record the user is sent to log in with the current URL as ref.
            // Redirect ends the request, so the code below never sees a null FilesUserInfo.
            FilesUserInfo = Session["FilesUserInfo"] as NameValueCollection;
            if (FilesUserInfo == null)
                Response.Redirect("FilesLogin.aspx?ref=" + Str.UrlEnc(Request.Url.PathAndQuery));

            // The first control on the page is the container in which every named panel and label
            // is looked up.
            cUserCtrl = Page.Controls[0];
            fPath = Request.QueryString["key"];
            // Applies the same character checks as GetCurrentPath. A bad key redirects to the
            // error page, and Response.End stops the rest of Page_Load.
            if (fPath == null || fPath.Trim() == "" || fPath.IndexOf(':') > -1 || fPath.IndexOf('\\') > -1 || fPath.IndexOf('<') > -1 || fPath.IndexOf('>') > -1 || fPath.IndexOf('|') > -1 || fPath.IndexOf('"') > -1 || fPath.IndexOf('?') > -1 || fPath.IndexOf('*') > -1)
            {
                ShowErrorInfo("errPath");
                Response.End();
            }
            else if (fPath.Substring(0,1) != "/") fPath = "/" + fPath;

            try
            {
                // MapPath throws for paths it cannot map, such as ones climbing above the
                // application, and that is reported as errPath.
                cPath = Request.MapPath(fPath);
            }
            catch
            {
                ShowErrorInfo("errPath");
                Response.End();
            }

            #region 权限控制
            cTmpCtrl = cUserCtrl.FindControl("OutOfRootDir");		
            // Users other than grade 1 must pass two checks. The virtual path must start with
            // UserRootDir, ignoring case, and the physical path must also lie under the mapped
            // root. The second check catches paths like "/users/tom/../bob/a.txt" that pass the
            // textual prefix test.
            if (Str.Fix(FilesUserInfo["PribenixUserGrade"], 0) != 1 && (fPath.ToLower().IndexOf(FilesUserInfo["UserRootDir"].ToLower()) != 0 || !IsInRootDir(cPath, FilesUserInfo["UserRootDir"])))
            {//不在根目录内
                // The out-of-root panel is shown only if the control found is a PribenixPanel.
                if (cTmpCtrl as PribenixPanel != null) cTmpCtrl.Visible = true;
                cTmpCtrl = cUserCtrl.FindControl("EditErrInfo");		
                if (cTmpCtrl != null) cTmpCtrl.Visible = false;
                cTmpCtrl = cUserCtrl.FindControl("EditFileCont");		
                if (cTmpCtrl != null) cTmpCtrl.Visible = false;
            }
            else //在根目录内
            {
                if (cTmpCtrl as PribenixPanel != null) cTmpCtrl.Visible = false;
                if (File.Exists(cPath))
                {
                    fCont = ReadTextFile(cPath);
                    // Null means the file could not be opened or read. An empty file gives "" and
                    // is still treated as loaded.
                    if (fCont != null)
                    {
                        cTmpCtrl = cUserCtrl.FindControl("EditErrInfo");
                        if (cTmpCtrl != null)
                            if (Str.Fix(FilesUserInfo["PribenixUserGrade"], 0) == 1 || Str.CheckFileType(FilesUserInfo["UserFileType"], fPath))
                                cTmpCtrl.Visible = false;
                            else
                            {
                                bLoad = false;
                                EditErrDesc = "你没有对该类型文件的编辑权限，无法保存所做的修改！";
                                cTmpCtrl.Visible = true;
                            }
                        cTmpCtrl = cUserCtrl.FindControl("ReadOnlyDesc");
                        // The read-only notice is hidden unless the file carries the ReadOnly
                        // attribute.
                        if (cTmpCtrl as PribenixLabel != null && (File.GetAttributes(cPath) & FileAttributes.ReadOnly) != FileAttributes.ReadOnly)
                            cTmpCtrl.Visible = false;
                    }
                    else
                    {
                        cTmpCtrl = cUserCtrl.FindControl("EditFileCont");		
                        if (cTmpCtrl as PribenixPanel != null) cTmpCtrl.Visible = false;
                        cTmpCtrl = cUserCtrl.FindControl("EditErrInfo");		
                        if (cTmpCtrl as PribenixPanel != null) EditErrDesc = "读取文件失败，可能是权限不足！";
                    }
                }
                else
                {
                    cTmpCtrl = cUserCtrl.FindControl("EditFileCont");		
                    if (cTmpCtrl as PribenixPanel != null) cTmpCtrl.Visible = false;
                    cTmpCtrl = cUserCtrl.FindControl("EditErrInfo");		
                    if (cTmpCtrl as PribenixPanel != null) EditErrDesc = "读取文件失败，该文件不存在！";
                }
            }
            #endregion

            // Milliseconds since the control was constructed, for display by the markup.
            processTime = DateTime.Now.TimeOfDay.Subtract(startTime).TotalMilliseconds.ToString();
        }

        protected string EditErrDesc = "";

        private bool IsInRootDir(string sPhysPath, string sRootDir)
        {
            try
            {
                string sRoot = Path.GetFullPath(Request.MapPath(sRootDir));
                string sFull = Path.GetFullPath(sPhysPath).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                return String.Compare(sFull, 0, sRoot, 0, sRoot.Length, true) == 0;
            }
            catch
            {
                return false;
            }
        }
	}
}
