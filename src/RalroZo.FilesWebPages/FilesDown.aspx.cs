/*
 * Streams a requested file to the browser as a download, but only when it lies inside the
 * signed-in user's root directory. Page_Init runs the session check first. Page_Load then rejects
 * malformed keys and reads the user's UserRootDir from a Jet database whose path comes from the
 * FilesDBPath app setting. It then tests the key against that root, both as text and through
 * IsUnderRoot as resolved physical paths. A user with no recorded root is sent to
 * FilesLoginOut.aspx.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Configuration;
using System.Data;
using System.Data.OleDb;
using System.IO;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace RalroZo.FilesWebPages
{
	/// <summary>
	/// FilesDown 的摘要说明。
	/// </summary>
    public class FilesDown : FilesPage
	{
		protected void Page_Init(object sender, EventArgs e)
		{
			// 验证会话及用户信息
            CheckUserSession() ;
		}

		/// <summary>
		/// Maps both virtual paths to full physical paths; any mapping or resolution error counts
		/// as outside the root.
		/// </summary>
		private bool IsUnderRoot(string sKey , string sRoot)
		{
			try
			{
				// Trimming and re-adding one separator makes "/files/a" and "/files/a/" both end
				// in "\a\", so a sibling path such as "...\ab\x" does not match.
				string sRootPath = Path.GetFullPath(Request.MapPath(sRoot)).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar ;
				string sFullPath = Path.GetFullPath(Request.MapPath(sKey)) ;
				// The case-insensitive compare checks the prefix, and the length test rejects the
				// root folder itself.
				return sFullPath.Length > sRootPath.Length && string.Compare(sFullPath,0,sRootPath,0,sRootPath.Length,true)==0 ;
			}catch{
				return false ;
			}
		}

		protected void Page_Load(object sender, EventArgs e)
		{
            string sKey = Request.QueryString["key"] ; 
            // Only a forward-slash virtual path naming a file gets past this check: empty keys,
            // drive colons, backslashes, wildcards, other path-illegal characters and a trailing
            // '/' are all rejected.
            if (sKey==null || sKey.Trim()=="" || sKey.IndexOf(':')>-1 || sKey.IndexOf('\\')>-1 || 
                sKey.IndexOf('<')>-1 || sKey.IndexOf('>')>-1 || sKey.IndexOf('|')>-1 || sKey.IndexOf('"')>-1 
                || sKey.IndexOf('?')>-1 || sKey.IndexOf('*')>-1 || sKey[sKey.Length-1]=='/')
            {
                ShowErrorInfo("errPath") ;
                Response.End() ;
                return ;
            }
            string aDBPath = Request.MapPath(ConfigurationSettings.AppSettings["FilesDBPath"]) ;
            if (aDBPath!=null && aDBPath.Length > 2)
            {
                OleDbConnection aCnn = new OleDbConnection("provider=microsoft.jet.oledb.4.0;Data Source="+aDBPath); 
                aCnn.Open() ;
                OleDbCommand aCmd = new OleDbCommand() ;
                aCmd.Connection = aCnn ;
                aCmd.CommandText = "select UserRootDir from FilesUser where PribenixUserID=?" ;
                aCmd.Parameters.Add(new OleDbParameter("PribenixUserID", oNVCollUserSession["PribenixUserID"])) ;
                object aObj = aCmd.ExecuteScalar() ;
                aCmd.Dispose();
                aCnn.Close();
                aCnn.Dispose();
                // No row or a null column gives a non-string result, meaning no root is recorded
                // for this user.
                if (aObj is string) 
                {
                    // A key such as root + "/../x" passes the text prefix test but fails
                    // IsUnderRoot once ".." is resolved.
                    if (string.Compare(sKey,0,(string)aObj,0,((string)aObj).Length,true)==0 && IsUnderRoot(sKey,(string)aObj))
                    { 
                        try 
                        { 
                            string sFilePath = Request.MapPath(sKey) ; 
                            // The download name is URL-encoded as GB2312, with '+' turned back
                            // into spaces.
                            Response.AppendHeader("Content-Disposition" , "attachment; filename="+
                                System.Text.Encoding.ASCII.GetString(System.Text.Encoding.UTF8.GetBytes(System.Web.HttpUtility.UrlEncode(Skins.Str.GetExtName(sKey,'/'),System.Text.Encoding.GetEncoding("GB2312")).Replace('+',' ')))) ;
                            // A missing file throws here and is reported as errFilePath.
                            Response.AppendHeader("Content-Length" , ((new FileInfo(sFilePath)).Length).ToString()) ;
                            Response.ContentType = "application/octet-stream";
                            Response.WriteFile(sFilePath);
                        }catch{
                            ShowErrorInfo("errFilePath") ;
                        }
                    }else{
                        ShowErrorInfo("noFileAuthorization") ;
                    }
                }else{
                    Response.Redirect("FilesLoginOut.aspx")  ;
                }
            }else{
                ShowErrorInfo("errDBPathConf") ;
                return ; 
            }
		}
	}
}
