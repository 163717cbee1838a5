/*
 * Path-string helpers and a recursive directory copy for the file pages. Directories are created
 * through the Win32 CreateDirectory call. The copy makes the destination, copies the source's
 * files into it, then recurses into each subdirectory. Each destination path is the parent path
 * plus the entry's last name segment, and a running count of copied files is threaded through the
 * recursion and returned.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Runtime.InteropServices;
using System.Data.OleDb;
using System.IO;
using System.Web.UI;
using System.Web.UI.HtmlControls;

namespace RalroZo.FilesWebPages
{
    public class DirHelper
    {
        /// <summary>
        /// P/Invoke to the kernel32 CreateDirectory function; SetLastError lets the Win32 error
        /// code be read after a false result.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint="CreateDirectory", CharSet=System.Runtime.InteropServices.CharSet.Auto, SetLastError=true)]
        internal static extern bool CreateDirectory(string path,int lpSecurityAttributes); 
        // 创建目录
        internal static bool CreateDir(string sPath)
        { 
            // Passing 0 as the security-attributes argument means no security structure is given;
            // the result is false when the directory cannot be created, including when it already
            // exists.
            return CreateDirectory(sPath , 0);
        }

        // 取出上一级路径（允许尾部带分隔符）
        internal static string GetParentPath(string sPath , string sSplit)
        { 
            // A path equal to, or no longer than, the separator has no parent.
            if (sPath==sSplit || sPath.Length<=sSplit.Length)
                return "" ;
            // A trailing separator is skipped by starting the backward search just before it, e.g.
            // "a/b/" with "/" searches back from index 2, finds 1 and returns "a".
            int aPos = (sPath.Substring(sPath.Length-sSplit.Length)==sSplit)?
                sPath.LastIndexOf(sSplit,sPath.Length-sSplit.Length-1) : sPath.LastIndexOf(sSplit);
            // With no separator found there is no parent, so an empty string is returned.
            if (aPos > -1) return sPath.Substring(0,aPos);
            return "";
        }
        internal static string GetParentPath(string sPath , char sSplit)
        { 
            // Char variant of the same rule, e.g. "a/b" finds '/' at 1 and returns "a".
            if (sPath.Length<2) return "" ;
            int aPos = (sPath[sPath.Length-1]==sSplit)? 
                sPath.LastIndexOf(sSplit,sPath.Length-2) : sPath.LastIndexOf(sSplit);
            if (aPos < 0) return "";
            return sPath.Substring(0,aPos);
        }

        // 取出目录或文件名
        internal static string GetLastName(string sPath , string sSplit)
        { 
            // Paths no longer than the separator yield an empty name.
            if (sPath==sSplit || sPath.Length<=sSplit.Length)
                return "";
            int aPos = sPath.LastIndexOf(sSplit) ;
            // Empty when there is no separator or the path ends with it; e.g. "a/b.txt" with "/"
            // returns "b.txt".
            return (aPos<0 || aPos+sSplit.Length>=sPath.Length)? "" : sPath.Substring(aPos+sSplit.Length);
        }
        internal static string GetLastName(string sPath , char sSplit)
        { 
            int aPos = sPath.LastIndexOf(sSplit) ;
            // Unlike the string overload, a trailing separator is not skipped: "a/b/" gives an
            // empty name.
            return (aPos<0 || aPos+1==sPath.Length)? "" : sPath.Substring(aPos+1);
        }

        // 复制目录
        internal static long CopyDirectory(string sSource , string sDest) 
        {
            // Starts the file count at zero.
            return  (CopyDirectory(sSource , sDest , 0)) ;
        }
        private static long CopyDirectory(string sSource , string sDest , long i) 
        {
            // When the destination cannot be created, for example because it already exists,
            // nothing below is copied and the count is returned unchanged.
            if (CreateDir(sDest)) 
            {
                int a = 0;
                int aUBound = 0;
                string[] infoFile = Directory.GetFiles(sSource);
                // GetUpperBound(0) is length minus one, so an empty directory gives -1, the loop
                // does not run and the count grows by 0.
                aUBound = infoFile.GetUpperBound(0);
                for (a=0;a<=aUBound;a++) 
                    File.Copy(infoFile[a], sDest + Path.DirectorySeparatorChar + GetLastName(infoFile[a],Path.DirectorySeparatorChar));
                i += aUBound+1;
                string[] infoDir=Directory.GetDirectories(sSource); 
                aUBound = infoDir.GetUpperBound(0);
                for (a=0;a<=aUBound;a++) 
                    i = CopyDirectory(infoDir[a] , sDest + Path.DirectorySeparatorChar + GetLastName(infoDir[a],Path.DirectorySeparatorChar) ,i);
            }
            return i;
        } 
    }

}
