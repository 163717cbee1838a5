/*
 * Lists a directory for a logged-in user, one page at a time. Page_Load reads page sizes from the
 * session user record and page numbers and a file filter from the query. It resolves the path
 * through GetCurrentPath, restricted to the user's root and default directory, and applies the
 * same grade and root check as the edit page. It then binds one page of subdirectory names to the
 * SubDirs repeater and one page of FileInfo objects to SubFiles. The clamped page numbers, counts
 * and paths are exposed as properties for links in the markup.
 */
using System;
using System.Collections.Specialized;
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
	/// UCFilesIndex 的摘要说明。
	/// </summary>
	public class UCFilesIndex : Skins
	{
        int iCurDirPage = 0;
        int iCurFilePage = 0;
        int iFilePageSize = 0;
        int iDirPageSize = 0;
        int iFilePageCount;
        int iDirPageCount;
        int iFileCount;
        int iDirCount;
        /// <summary>
        /// Holds the full directory list first and is then overwritten with the full file list.
        /// </summary>
        string [] arrItems;
        string fPath;
        string cPath;
        string fFilter;
        Repeater rpTmp; 
        System.Collections.Specialized.NameValueCollection FilesUserInfo;

        public string CurrentPath
        {
            get { return fPath == null ? "" : fPath; }
        }

        public string ParentPath
        {
            // "/a/b/" gives "/a". "/a/" and "/" give an empty string, which is turned into "/".
            get { return Str.GetMainName(CurrentPath, '/') == "" ? "/" : Str.GetMainName(CurrentPath, '/'); }
        }

        public string UserRootPath
        {
            get { return FilesUserInfo["UserRootDir"]; }
        }

        public string FileFilter
        {
            get { return fFilter; }
        }

        public string AuthFileType
        {
            get { return FilesUserInfo["UserFileType"]; }
        }

        public int CurDirPage
        {
            get { return iCurDirPage; }
        }

        public int CurFilePage
        {
            get { return iCurFilePage; }
        }

        public int DirPageCount
        {
            get { return iDirPageCount; }
        }

        public int FilePageCount
        {
            get { return iFilePageCount; }
        }

        public int DirectoryCount
        {
            get { return iDirCount; }
        }

        public int FileCount
        {
            get { return iFileCount; }
        }

        public string FilesNameEnc(string sName)
        {
            // Replacing "e" before "," keeps the "e" of each inserted "ecma" from being replaced
            // again, so "a,e" becomes "aecmaeslf". Matching is case-sensitive.
            return sName.Replace("e", "eslf").Replace(",","ecma");
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            // Redirects to login when no session user record exists; Redirect ends the request.
            FilesUserInfo = Session["FilesUserInfo"] as NameValueCollection;
            if (FilesUserInfo == null)
                Response.Redirect("FilesLogin.aspx?ref=" + Str.UrlEnc(Request.Url.PathAndQuery));
            
            int iCount;
            bool bErr = true;

            // Page sizes are kept between 2 and 200, with 20 when the value is missing or not
            // numeric. So "500" gives 200 and "1" gives 2.
            iFilePageSize = Math.Min(200, Math.Max(2, Str.Fix(FilesUserInfo["UserFilePageSize"], 20)));
            iDirPageSize = Math.Min(200, Math.Max(2, Str.Fix(FilesUserInfo["UserDirPageSize"], 20)));
            // Page numbers are at least 1 here. The upper bound is applied after counting, below.
            iCurDirPage = Math.Max(1, Str.Fix(Request.QueryString["d"], 1));
            iCurFilePage = Math.Max(1, Str.Fix(Request.QueryString["f"], 1));
            fFilter = Str.GetRightFilter(Request.QueryString["FileFilter"]);

            // The query path is normalised and forced under UserRootDir. An invalid path falls
            // back to UserDefaultDir when that lies under the root.
            fPath = GetCurrentPath(Request.QueryString["path"], FilesUserInfo["UserRootDir"], FilesUserInfo["UserDefaultDir"]);

            try
            {
                cPath = Request.MapPath(fPath);
            }
            catch
            {
                ShowErrorInfo("errPath");
                Response.End();
            }

            cUserCtrl = Page.Controls[0];

            #region 配置面包屑
            // The parent link carries the current page numbers, so going up keeps the same d and f
            // values.
            if (CurrentPath != "/") 
                {
                    cTmpCtrl = cUserCtrl.FindControl("BackToParent");
                    cTmpPribenixLbl = cTmpCtrl as PribenixLabel;
                    if (cTmpPribenixLbl != null) cTmpPribenixLbl.Text = "<a href=\"" + SelfName + "?path=" + Str.UrlEnc(ParentPath) + "&d=" + CurDirPage + "&f=" + CurFilePage + "\">" + cTmpPribenixLbl.Text + "</a>";
                }
            #endregion

            #region 权限控制
            cTmpCtrl = cUserCtrl.FindControl("OutOfRootDir");		
            // Same two-part root check as the edit page. When it fails, the listing and
            // user-management controls are hidden.
            if (Str.Fix(FilesUserInfo["PribenixUserGrade"], 0) != 1 && (fPath.ToLower().IndexOf(FilesUserInfo["UserRootDir"].ToLower()) != 0 || !IsInRootDir(cPath, FilesUserInfo["UserRootDir"])))
            {//不在根目录内
                if (cTmpCtrl as PribenixPanel != null) cTmpCtrl.Visible = true;
                 cTmpCtrl = cUserCtrl.FindControl("DirNotExists");		
                if (cTmpCtrl != null) cTmpCtrl.Visible = false;
                cTmpCtrl = cUserCtrl.FindControl("DirAccessDenied");		
                if (cTmpCtrl != null) cTmpCtrl.Visible = false;
                
                cTmpCtrl = cUserCtrl.FindControl("FilesUserManage");		
                if (cTmpCtrl != null) cTmpCtrl.Visible = false;
            }
            else //根目录内
            {
                if (cTmpCtrl as PribenixPanel != null) cTmpCtrl.Visible = false;
                cTmpCtrl = cUserCtrl.FindControl("FilesPastCont");		
                // The paste control appears only while the session holds a NameValueCollection
                // under FilesSubCont.
                if (cTmpCtrl != null) cTmpCtrl.Visible = Session["FilesSubCont"] is NameValueCollection ? true : false;
        
                // Only grade 1 users keep the FilesUserManage and FilesRarExt controls.
                if (Str.Fix(FilesUserInfo["PribenixUserGrade"], 0) != 1)
                {
                    cTmpCtrl = cUserCtrl.FindControl("FilesUserManage");		
                    if (cTmpCtrl != null) cTmpCtrl.Visible = false;

                    cTmpCtrl = cUserCtrl.FindControl("FilesRarExt");		
                    if (cTmpCtrl != null) cTmpCtrl.Visible = false;
                }

                #region 列出子目录和文件列表
                if (Directory.Exists(cPath))
                {
                    cTmpCtrl = cUserCtrl.FindControl("DirNotExists");
                    if (cTmpCtrl != null) cTmpCtrl.Visible = false;

                    cTmpCtrl = cUserCtrl.FindControl("SubDirs");		
                    rpTmp = cTmpCtrl as Repeater;
                    if (rpTmp != null)
                    {
                        try
                        {
                            arrItems = Directory.GetDirectories(cPath);
                            iDirCount = arrItems.Length;
                            // Ceiling division with a minimum of one page. For 45 directories and
                            // a size of 20, 2.25 is greater than 2, giving 3 pages. 40 directories
                            // give 2 pages, and 0 gives 1.
                            if ((double)iDirCount / (double)iDirPageSize > iDirCount / iDirPageSize)
                                iDirPageCount = Convert.ToInt32(Math.Floor((double)iDirCount / (double)iDirPageSize)) + 1;
                            else iDirPageCount = Math.Max(1, iDirCount / iDirPageSize);
                            // A page number past the end is pulled back to the last page.
                            if (iCurDirPage > iDirPageCount) iCurDirPage = iDirPageCount;
                            
                            // Items on the current page. Page 3 of 45 with a size of 20 gives
                            // min(20, 45 - 40), which is 5; an empty directory gives 0.
                            iCount = Math.Min(iDirPageSize, iDirCount - ((iCurDirPage - 1) * iDirPageSize));
                            string [] arrSubDirs = new string[iCount];
                            for (int i = 0; i < iCount; i ++)
                                arrSubDirs[i] = Str.GetExtName(arrItems[(iCurDirPage - 1) * iDirPageSize + i], Path.DirectorySeparatorChar);
                            rpTmp.DataSource = arrSubDirs;
                            rpTmp.DataBind();
                            cTmpCtrl = cUserCtrl.FindControl("DirAccessDenied");	
                            if (cTmpCtrl != null) cTmpCtrl.Visible = false;
                        }
                        catch (UnauthorizedAccessException)
                        {
                            // Clearing bErr skips the file listing, which would hit the same
                            // denied directory.
                            bErr = false;
                            cTmpCtrl = cUserCtrl.FindControl("DirAccessDenied");		
                            if (cTmpCtrl != null) cTmpCtrl.Visible = true;
                        }
                        catch 
                        {
                            // Any other failure redirects to the error page, which ends the
                            // request.
                            ShowErrorInfo("errListSubDir");
                        }
                    }
                    else 
                    {
                        cTmpCtrl = cUserCtrl.FindControl("DirAccessDenied");		
                        if (cTmpCtrl != null) cTmpCtrl.Visible = false;
                    }
                    
                    cTmpCtrl = cUserCtrl.FindControl("SubFiles");		
                    rpTmp = cTmpCtrl as Repeater;
                    if (bErr && rpTmp != null)
                    {
                        try
                        {
                            // fFilter is a search pattern such as "*" or "*.txt"; GetRightFilter
                            // already replaced unsafe values with "*".
                            arrItems = Directory.GetFiles(cPath, fFilter);
                            iFileCount = arrItems.Length;
                            // Same page-count rule as for directories, using the file page size.
                            if ((double)iFileCount / (double)iFilePageSize > iFileCount / iFilePageSize)
                                iFilePageCount = Convert.ToInt32(Math.Floor((double)iFileCount / (double)iFilePageSize)) + 1;
                            else iFilePageCount = Math.Max(1, iFileCount / iFilePageSize);
                            if (iCurFilePage > iFilePageCount) iCurFilePage = iFilePageCount;

                            iCount = Math.Min(iFilePageSize, iFileCount - ((iCurFilePage - 1) * iFilePageSize));
                            FileInfo [] arrSubFiles = new FileInfo[iCount];
                            for (int i = 0; i < iCount; i ++)
                                arrSubFiles[i] = new FileInfo(arrItems[(iCurFilePage - 1) * iFilePageSize + i]);
                            rpTmp.DataSource = arrSubFiles;
                            rpTmp.DataBind();
                        }
                        catch (UnauthorizedAccessException)
                        {
                            bErr = false;
                            cTmpCtrl = cUserCtrl.FindControl("DirAccessDenied");		
                            if (cTmpCtrl != null) cTmpCtrl.Visible = true;
                        }
                        catch 
                        {
                            ShowErrorInfo("errListSubFile");
                        }
                    }
                }
                else
                {
                    // A missing directory hides the access-denied control and leaves DirNotExists
                    // as the markup set it.
                    cTmpCtrl = cUserCtrl.FindControl("DirAccessDenied");
                    if (cTmpCtrl != null) cTmpCtrl.Visible = false;
                }
                #endregion
            }
            #endregion
            
            // Milliseconds since the control was constructed, for display by the markup.
            processTime = DateTime.Now.TimeOfDay.Subtract(startTime).TotalMilliseconds.ToString();
        }

        protected FileInfo GetFileInfo(object oF)
        {
            // Lets repeater templates cast their data item; anything other than a FileInfo throws
            // InvalidCastException.
            return (FileInfo)oF;
        }

        private bool IsInRootDir(string sPhysPath, string sRootDir)
        {
            try
            {
                // Same prefix test as the edit page. Both paths are made full and compared
                // case-insensitively over the root's length, and any exception counts as outside.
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
