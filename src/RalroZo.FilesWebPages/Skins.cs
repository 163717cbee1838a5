/*
 * Provides the shared base for the file manager's page controls. It combines per-request state, a
 * nested static helper class and a set of database, file and path routines. The constructor
 * records the start time and system name, and Page_Init runs FilesInit to fill SelfName, UserIp
 * and the skin list. Database work must follow the order InitConn, then ExecNonQuery or ExecReader
 * on the shared oCmd, then DisposeConn. Failures either land in exceptionDesc or go through
 * ShowErrorInfo, which redirects to the error page with the current page and query. GetCurrentPath
 * turns a requested virtual directory into a slash-wrapped path kept under a root.
 */
using System;
using System.Text;
using System.Configuration;
using System.IO;
using System.Security.Cryptography;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using RalroZo.FilesWebControls;
using System.Data.OleDb;

namespace RalroZo.FilesWebPages
{
    /// <summary>
    /// Skins 的摘要说明。
    /// FilesWebPages项目的库。
    /// 所有FilesWebPages的页面均继承自该类。类该类的继承
    /// 也可以直接引用该class中的方法进行数据库操作、URL字符串获取/解码、Html代码特殊
    /// 字符串编码/解码、文件读写、不同情况下计算某个文件真实网站次目录、程序集版本等
    /// </summary>
    public class Skins : System.Web.UI.UserControl
    {
        /// <summary>
        /// Files.Net文件管理器程序集版本
        /// </summary>
        protected static readonly string FilesVersion = "1.1.4106";

        /// <summary>
        /// True only after both the connection and oCmd were created without error; InitConn and
        /// DisposeConn use it to avoid opening twice or closing an unopened connection.
        /// </summary>
        private bool connOpened;
        /// <summary>
        /// Counts every ExecNonQuery and ExecReader call, including ones that fail.
        /// </summary>
        private int queryTimes;
        /// <summary>
        /// Row count from the last ExecNonQuery that succeeded; a failing call leaves the previous
        /// value.
        /// </summary>
        private int affectedRows;
        /// <summary>
        /// Full exception text, with message and stack, from the most recent failed query.
        /// </summary>
        private string exceptionDesc;
        /// <summary>
        /// Pipe-joined skin names built by FilesInit; it stays null until that runs.
        /// </summary>
        private string filesSkins;
        private string filesSysName;

        /// <summary>
        /// The physical file name of the requested page, such as FilesIndex.aspx. It is used to
        /// build self links and the ref value passed to the error page.
        /// </summary>
        protected string SelfName;
        protected string nTime;
        protected string UserIp;
        /// <summary>
        /// Time of day when the control was constructed; derived pages subtract it to fill
        /// processTime in milliseconds.
        /// </summary>
        protected TimeSpan startTime;
        protected string processTime;
        protected OleDbCommand oCmd;
        /// <summary>
        /// Reader left open by ExecReader; the caller reads and closes it.
        /// </summary>
        protected OleDbDataReader oDr;
        protected OleDbConnection oConn;
        /// <summary>
        /// Scratch references that derived pages reuse for each FindControl lookup; cUserCtrl is
        /// the container that is searched.
        /// </summary>
        protected System.Web.UI.Control cTmpCtrl;
        protected System.Web.UI.Control cUserCtrl;
        protected PribenixPanel cTmpPribenixPnl;
        protected PribenixLabel cTmpPribenixLbl;

        /// <summary>
        /// 字符串处理对象，它里面的方法不应月诶创建实例，直接使用即可
        /// </summary>
        public class Str
        {
            /// <summary>
            /// 获取字符串在保存到数据库中将会占用的字节长度。基点字符串中所有的字节超过127将会
            /// 导致实际字节长度大于字符串字符数，此时应该使用该方法。
            /// 另外，MsAccess中字符数最大为254，因此传入的参数应该小于254
            /// </summary>
            /// <param name="Str">要处理的字符串</param>
            /// <returns>字符串的字节长度</returns>
            public static int GetStrLen(string Str)
            {
                // Counts 2 for each character above 127 and 1 otherwise, so "ab中" gives 4. An
                // empty string gives 0.
                int iLen = 0;

                foreach (char cTmp in Str)
                {
                    if (cTmp > 127) iLen += 2;
                    else iLen ++;
                }

                return iLen;
            }

            /// <summary>
            /// 截取指定最大字节字数的字符串。在处理可能包含多种语言的字符串时，和C#中的
            /// Substring命令起截取的效果是不一样的，这时应该使用该命令。
            /// </summary>
            /// <param name="Str">需要被截取的字符串</param>
            /// <param name="Length">截取后的字符串的最大字节长度</param>
            /// <returns>被截取的字符串</returns>
            public static string CutStr(string Str, int Length)
            {
                // iSub counts characters taken, and iLen counts their bytes on the same
                // 2-for-above-127 rule as GetStrLen.
                int iLen = 0, iSub = 0, i = 0;
                string outStr;

                foreach (char cTmp in Str)
                {
                    iSub ++;
                    if (cTmp > 127) iLen +=2;
                    else iLen ++;
                    // Stops on the first character that pushes the count past Length. That
                    // character is still included in iSub and iLen, and the back-off loop below
                    // removes it again.
                    if (iLen > Length) break;
                }

                outStr = Str.Substring(0, iSub);

                // Only when characters remain after iSub is the text cut and marked. If the loop
                // consumed the whole string, it is returned as taken.
                if (Str.Length > iSub)
                {
                    // Walks back over at most six of the kept characters, subtracting their bytes
                    // until the prefix fits in Length minus 4, so the four-dot mark fits too. For
                    // "abcdefgh" with Length 5, the first loop stops at iSub 6 with iLen 6. The
                    // back-off reaches iLen 1 at i 5, which gives "a....".
                    for (i = 1; i <= 6 && i < iSub;i++)
                    {
                        if (Str[iSub - i] > 127) iLen -= 2;
                        else iLen --;
                        if (iLen <= Length - 4) break;
                    }
                    outStr = Str.Substring(0, iSub - i) + "....";
                }

                return outStr;
            }

            /// <summary>
            /// 检测给定的用户名是否合法。长度须在指定范围内，且不能包含空格、控制字符及部分特殊符号
            /// </summary>
            /// <param name="oStr">被检测的用户名</param>
            /// <param name="nMin">最小长度</param>
            /// <param name="nMax">最大长度</param>
            /// <returns>true:合法；false:非法</returns>
            public static bool CheckUserName(string oStr, int nMin, int nMax)
            {
                // Null or empty is rejected. The length limits count characters, not bytes.
                if (oStr == null || oStr == "") return false;
                else if (oStr.Length < nMin || oStr.Length > nMax) return false;
                else 
                {
                    int iTmp;
                    bool bTmp = true;

                    foreach (char cTmp in oStr)
                    {
                        iTmp = cTmp;
                        // Codes 0 to 47 cover control characters, space and the ASCII symbols up
                        // to '/', including '-' and '.'. Above that range, only the listed symbols
                        // are rejected. "user_1" passes and "a.b" fails.
                        if (iTmp < 0 || iTmp > 47)
                        {
                            if (iTmp != '.' && iTmp != ':' && iTmp != '<' && iTmp != '>' && iTmp != '?' && iTmp != '@' && iTmp != '\\' && iTmp != '|')
                                continue;
                        }
                        bTmp = false;
                        break;
                    }
                    return bTmp;
                }
            }

            /// <summary>
            /// 根据Web.config中配置文件指定的可上传文件类型检查该文件的扩展名是否合法
            /// </summary>
            /// <param name="sAllowFileTypes">允许上传的文件类型</param>
            /// <param name="sFileName">文件名</param>
            /// <returns>true:上传文件类型允许；false:不允许</returns>
            public static bool CheckFileType(string sAllowFileTypes, string sFileName)
            {
                if (sAllowFileTypes == null || sFileName == null) return false;
                
                // A list of exactly "*", ignoring surrounding spaces, allows every file, including
                // one without an extension.
                if (sAllowFileTypes.Trim() == "*") return true;
                // Wrapping both sides in pipes makes the match whole-entry and case-insensitive.
                // For "jpg|gif" and "a.JPG", "|jpg|gif|" contains "|jpg|". A name without a dot
                // searches for "||", which a list like "jpg|gif" does not contain.
                if (("|" + sAllowFileTypes + "|").ToLower().IndexOf("|" + GetExtName(sFileName, ".").ToLower() + "|") > -1) 
                    return true;
                return false;
            }

            /// <summary>
            /// UrlEnc() 根据HTML规范对URL进行转码，当用GET、POST传递含有特殊字符的字符
            /// 串时，需要该方法对字符串进行转码，以便在服务器端能够正常接收参数
            /// </summary>
            /// <param name="oStr">需要转码的字符串</param>
            /// <returns>转码后的字符串</returns>
            public static string UrlEnc(string oStr)
            {
                // Encodes with the system default code page and turns '+' (an encoded space) into
                // %20. It then uppercases each lowercase hex escape, so "a b/c" becomes
                // "a%20b%2Fc". A literal '+' in the input has already become %2B by then, so the
                // Replace leaves it alone.
                if (oStr != null && oStr != "") //转码结果需要替换掉‘+’号和UPCASE
                    return System.Text.RegularExpressions.Regex.Replace(HttpUtility.UrlEncode(oStr, System.Text.Encoding.Default).Replace("+", "%20"), "%[0-9a-f]{2}", delegate(System.Text.RegularExpressions.Match m) { return m.Value.ToUpper(); });
                else return "";
            }

            /// <summary>
            /// HtmlEnc() 根据HTML规范对字符串进行转码，将其中包含的特殊字符替换为HTML中规
            /// 定的字符或实体
            /// </summary>
            /// <param name="oStr">需要进行转码的字符串</param>
            /// <returns>转码后的字符串</returns>
            public static string HtmlEnc(string oStr)
            {
                // Keeps each newline and appends <br> after it, so the text breaks lines in HTML
                // and still reads in the source.
                if (oStr != null && oStr != "")
                    return HttpUtility.HtmlEncode(oStr).Replace("\n", "\n<br>");
                else return "";
            }

            /// <summary>
            /// TextEnc()转换文本框中的字符串，不同于HtmlEnc方法，它更常见，因此独立的添
            /// 加该方法
            /// </summary>
            /// <param name="oStr">需要转换的字符串</param>
            /// <returns>转换后的字符串</returns>
            public static string TextEnc(string oStr)
            {
                // '&' is replaced first so that the '&' inside the "&lt;" and "&gt;" added
                // afterwards is not escaped again. Null gives an empty string.
                if (oStr != null)
                    return new StringBuilder(oStr).Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").ToString();
                else return "";
            }
            
            /// <summary>
            /// Same as TextEnc but also escapes double quotes, so the result can sit inside a
            /// double-quoted attribute value.
            /// </summary>
            public static string InputEnc(string oStr)
            {
                if (oStr != null)
                    return new StringBuilder(oStr).Replace("&", "&amp;").Replace("\"", "&quot;").Replace("<", "&lt;").Replace(">", "&gt;").ToString();
                else return "";
            }

            /// <summary>
            /// 解码URL编码的字符串。注意该方法的返回值可能仍然是转码字符串，因为
            /// 对于双字节字符来说，服务器端可能只解码后单字节，这时就需要再次执行解码
            /// 才能得到正确的字符串
            /// </summary>
            /// <param name="oStr">被解码的字符串</param>
            /// <returns>解码后的字符串</returns>
            public static string UrlDec(string oStr)
            {
                // Uses the same default code page as UrlEnc, so values encoded there decode back
                // to the same text.
                if (oStr != null && oStr != "")
                   return HttpUtility.UrlDecode(oStr, System.Text.Encoding.Default);
                else return "";
            }

            /// <summary>
            /// 将HTML协会的字符串进行解码
            /// </summary>
            /// <param name="oStr">被解码的HTML协议的字符串</param>
            /// <returns>解码后的字符串</returns>
            public static string HtmlDec(string oStr)
            {
                // Removes every "<br>" present after decoding, which undoes the markers that
                // HtmlEnc added.
                if (oStr != null && oStr != "")
                   return HttpUtility.HtmlDecode(oStr).Replace("<br>","");
                else return "";
            }

            /// <summary>
            /// 转换Javascript中的转义符
            /// </summary>
            /// <param name="sData">要转换的字符串</param>
            /// <param name="iSort">转换字符串中的'号字符，1：需要；其它不需要</param>
            /// <returns>转换后的字符串</returns>
            public static string JsParamEnc(string sData, int iSort)
            {
                // Backslashes are doubled first so that the backslashes added before CR and LF are
                // not doubled again. Each CR or LF keeps its character with a backslash in front.
                // iSort 1 escapes single quotes; any other value escapes double quotes.
                StringBuilder sTmp = new StringBuilder(sData);
                if (iSort == 1)
                    return sTmp.Replace(@"\", @"\\").Replace("\r", @"\" + "\r").Replace("\n", @"\" + "\n").Replace("'", @"\'").ToString();
                else return sTmp.Replace(@"\", @"\\").Replace("\r", @"\" + "\r").Replace("\n", @"\" + "\n").Replace("\"", @"\""").ToString();
            }

            /// <summary>
            /// 转换Javascript中的转义符
            /// </summary>
            /// <param name="sData">要转换的字符串</param>
            /// <returns>转换后的字符串</returns>
            public static string JsParamEnc(string sData)
            {
                // Defaults to escaping double quotes, for use in double-quoted JavaScript
                // literals.
                return JsParamEnc(sData, 0);
            }

            /// <summary>
            /// 获取文件所在的路径地址，例如文件路径为/image/movie/test.jpg，则该方法返回
            /// /image/movie；如果文件真实路径为/image/test.jpg，则返回/image；如果文
            /// 件路径为/test.jpg，则该方法返回一个空字符串
            /// </summary>
            /// <param name="sData">文件路径字符串</param>
            /// <param name="sSeparator">目录间分隔符</param>
            /// <returns></returns>
            public static string GetMainName(string sData, string sSeparator)
            {
                // A string no longer than the separator has no parent part.
                if (sData == sSeparator || sData.Length <= sSeparator.Length)
                    return "";
                else 
                {
                    // When the path ends in the separator, the search starts before that trailing
                    // separator. So "/image/movie/" gives "/image", and "/image/movie/test.jpg"
                    // gives "/image/movie".
                    int index = sData.Substring(sData.Length - sSeparator.Length) 
                        == sSeparator ? sData.LastIndexOf(sSeparator, 
                        sData.Length - sSeparator.Length - 1) 
                        : sData.LastIndexOf(sSeparator);
                    // A separator at index 0, as in "/test.jpg", gives an empty string, as does no
                    // separator at all.
                    return (index > -1 ? sData.Substring(0, index) : ""); 
                }
            }
    
            /// <summary>
            /// 获取文件所在的路径地址，参见上一个重载的方法
            /// </summary>
            /// <param name="sData">文件路径字符串</param>
            /// <param name="cSeparator">目录间分隔符，如果DOS中是'\\'</param>
            /// <returns></returns>
            public static string GetMainName(string sData, char cSeparator)
            {
                // Strings under two characters, such as "/", give an empty string. Callers like
                // ParentPath map that back to "/".
                if (sData.Length < 2) return "";
                else 
                {
                    // A trailing separator is skipped in the same way as the string overload, so
                    // "/a/b/" gives "/a".
                    int index = sData[sData.Length - 1] == cSeparator ? 
                        sData.LastIndexOf(cSeparator, sData.Length - 2) : 
                        sData.LastIndexOf(cSeparator);
                    if (index < 0) return ""; else return sData.Substring(0, index);
                }
            }

            /// <summary>
            /// 获取文件的扩展名
            /// </summary>
            /// <param name="sData">文件路径</param>
            /// <param name="sSeparator">目录分隻符</param>
            /// <returns>文件扩展名</returns>
            public static string GetExtName(string sData, string sSeparator)
            {
                // Returns the text after the last separator. "test.tar.gz" with "." gives "gz". It
                // returns an empty string when there is no separator or when the separator ends
                // the string.
                if (sData == sSeparator || sData.Length <= sSeparator.Length)
                    return "";
                else 
                {
                    int index = sData.LastIndexOf(sSeparator);
                    if (index < 0 || index + sSeparator.Length >= sData.Length) return "";
                    else return sData.Substring(index + sSeparator.Length);
                }
            }

            /// <summary>
            /// 获取文件的扩展名，参见前一个同名的重载方法
            /// </summary>
            /// <param name="sData">文件路径</param>
            /// <param name="cSeparator">目录分隻符</param>
            /// <returns>文件扩展名</returns>
            public static string GetExtName(string sData, char cSeparator)
            {
                // With the directory separator this yields the last path segment, so
                // "C:\site\docs" gives "docs". UCFilesIndex relies on this for directory names.
                int index = sData.LastIndexOf(cSeparator);
                if (index < 0 || index + 1 == sData.Length) return "";
                else return sData.Substring(index + 1);
            }

            public static bool IsVirtualPath(string sName)
            {
                // Rejects wildcards, backslashes and colons, so only slash-separated virtual paths
                // without drive letters pass.
                if (sName.IndexOf('*') > -1 || sName.IndexOf('?') > -1 || sName.IndexOf('\\') > -1 || sName.IndexOf(':') > -1) return false;
                
                // GetUpperBound(0) is the last index, so every character in Path.InvalidPathChars
                // is checked.
                for (int i = 0; i <= System.IO.Path.InvalidPathChars.GetUpperBound(0); i ++)
                    if (sName.IndexOf(System.IO.Path.InvalidPathChars[i]) > -1) return false;

                return true;
            }

            /// <summary>
            /// Like IsVirtualPath but allows backslashes and colons, so physical paths with drive
            /// letters pass.
            /// </summary>
            public static bool IsRightPath(string sName)
            {
                if (sName.IndexOf('*') > -1 || sName.IndexOf('?') > -1) return false;
                
                for (int i = 0; i <= System.IO.Path.InvalidPathChars.GetUpperBound(0); i ++)
                    if (sName.IndexOf(System.IO.Path.InvalidPathChars[i]) > -1) return false;

                return true;
            }

            public static bool IsRightName(string sName)
            {
                // Rejects wildcards and any slash in either direction. Wrapping the name in commas
                // makes ",..," match when the whole name is "..", or when ".." is one
                // comma-separated item, as in "a,..".
                if (sName.IndexOf('*') > -1 || sName.IndexOf('?') > -1 || sName.Replace('\\', '/').IndexOf('/') > -1 || ("," + sName + ",").IndexOf(",..,") > -1) return false;
                
                for (int i = 0; i <= System.IO.Path.InvalidPathChars.GetUpperBound(0); i ++)
                    if (sName.IndexOf(System.IO.Path.InvalidPathChars[i]) > -1) return false;

                return true;
            }

            /// <summary>
            /// Falls back to "*" for null, blank, any slash, or a trimmed value ending in "..". A
            /// one-character filter such as "x" also gives "*", because LastIndexOf returns -1,
            /// which equals 1 minus 2.
            /// </summary>
            public static string GetRightFilter(string sName)
            {
                if (sName == null || sName.Trim() == "" || sName.Replace('\\', '/').IndexOf('/') > -1 || sName.Trim().LastIndexOf("..") == sName.Trim().Length - 2) return "*";
                
                for (int i = 0; i <= System.IO.Path.InvalidPathChars.GetUpperBound(0); i ++)
                    if (sName.IndexOf(System.IO.Path.InvalidPathChars[i]) > -1) return "*";

                // A filter that passes is returned untrimmed, for example "*.txt".
                return sName;
            }

            /// <summary>
            /// Parses with DateTime.Parse under the current culture. Type 1 returns the short date,
            /// type 2 the long time, and anything else the full ToString. Null or unparsable input
            /// returns sDefault.
            /// </summary>
            public static string GetDTStr(string sDateTime, int type, string sDefault)
            {
                if (sDateTime != null)
                    try
                    {
                        switch (type)
                        {
                            case 1:
                                return DateTime.Parse(sDateTime).ToShortDateString();
                            case 2:
                                return DateTime.Parse(sDateTime).ToLongTimeString();
                            default:
                                return DateTime.Parse(sDateTime).ToString();
                        }
                    }
                    catch
                    {
                        return sDefault;
                    }
                return sDefault;
            }

            public static string GetDTStr(string sDateTime, int type)
            {
                return GetDTStr(sDateTime, type, "");
            }

            public static string GetDTStr(string sDateTime)
            {
                return GetDTStr(sDateTime, 0);
            }

            public static bool IsNumeric(string oStr)
            {
                if (oStr == null) return false;
                else
                {
                    try
                    {
                        Convert.ToDouble(oStr);
                        return true;
                    }
                    catch
                    {
                        return false;
                    }
                }
            }

            /// <summary>
            /// Returns nRe instead of throwing when the input is null or cannot be converted.
            /// </summary>
            public static double CDbl(string oStr, double nRe)
            {
                if (oStr == null) return nRe;
                else
                {
                    try
                    {
                        return Convert.ToDouble(oStr);
                    }
                    catch
                    {
                        return nRe;
                    }
                }
            }

            public static double CDbl(string oStr)
            {
                return CDbl(oStr, 0);
            }

            public static int Fix(string oStr, int nRe)
            {
                // The cast truncates toward zero, so "3.9" gives 3 and "-3.9" gives -3. A failed
                // parse returns nRe unchanged.
                return (int)CDbl(oStr, nRe);
            }

            public static int Fix(string oStr)
            {
                return (int)CDbl(oStr, 0);
            }

            public static long FixLng(string oStr, long nRe)
            {
                // Same truncation as Fix, but to long, for values too large for int.
                return (long)CDbl(oStr, nRe);
            }

            public static long FixLng(string oStr)
            {
                return (long)CDbl(oStr, 0);
            }
        }

        public Skins()
        {
            //Files.Net文件管理器库（Skins）
            queryTimes = 0;
            affectedRows = 0;
            connOpened = false;
            exceptionDesc = "";
            // Falls back to a built-in name when FilesSysName is missing from AppSettings.
            string sConfig = ConfigurationSettings.AppSettings["FilesSysName"];
            if (sConfig == null) sConfig = "FilesNet文件管理器";
            filesSysName = sConfig;
            // Captured at construction; processTime is later computed from this value.
            startTime = DateTime.Now.TimeOfDay;
            // Seconds since midnight as a string, taken once per request.
            nTime = DateTime.Now.TimeOfDay.TotalSeconds.ToString();
            processTime = "0";
        }

        /// <summary>
        /// FilesWebPages项目中所有页面的公用特性
        /// </summary>
        protected virtual void FilesInit()
        {
            // Must run before ShowErrorInfo or any self link is built, because both use SelfName.
            SelfName = Path.GetFileName(Request.PhysicalPath);
            UserIp = Request.UserHostAddress;
            #region 界面皮肤列表
            // FilesSkins is a ';'-separated list whose entries each contain '|'. Only the text
            // before the first '|' is kept, so "blue|Blue;green|Green" gives "blue|green". The key
            // must exist, and every entry needs a '|', or Split or Substring throws.
            string[] sFilesSkins = ConfigurationSettings.AppSettings["FilesSkins"].Split(';');
            StringBuilder sFilesTmpSkins = new StringBuilder();
            for (int i = 0; i <= sFilesSkins.GetUpperBound(0); i ++)
            {
                sFilesTmpSkins.Append("|");
                sFilesTmpSkins.Append(sFilesSkins[i].Substring(0, sFilesSkins[i].IndexOf('|')));
            }
            // Drops the '|' that was added in front of the first name.
            sFilesTmpSkins.Remove(0, 1);
            filesSkins = sFilesTmpSkins.ToString();
            #endregion
        }


        /// <summary>
        /// Virtual, so a derived page that overrides it must still call FilesInit to get SelfName,
        /// UserIp and the skin list.
        /// </summary>
        protected virtual void Page_Init(object sender, System.EventArgs e)
        {
            FilesInit();
        }

        #region 数据库打开、操作、关闭
        /// <summary>
        /// 打开/创建数据库
        /// </summary>
        public void InitConn()
        {
            // Does nothing when a connection is already open, so repeated calls within a request
            // are harmless.
            if (!ConnOpened)
            {
                // The configured path is mapped to a physical file. Results of two characters or
                // fewer are treated as misconfiguration.
                string sDBPath = Request.MapPath(ConfigurationSettings.AppSettings["FilesDBPath"]);
                if (sDBPath != null && sDBPath.Length > 2)
                {
                    try
                    {
                        // Uses the Jet 4.0 OLE DB provider, so the database is an Access file.
                        oConn = new OleDbConnection("provider=microsoft.jet.oledb.4.0;Data Source=" + sDBPath);
                        oConn.Open();            
                        oCmd = new OleDbCommand();
                        oCmd.Connection = oConn;
                        // Set last, so a failure during Open or command creation leaves the flag
                        // false and DisposeConn skips cleanup.
                        connOpened = true;
                    }
                    catch (System.Data.OleDb.OleDbException)
                    {
                        // Database errors and other failures redirect to different error keys. The
                        // redirect ends the request.
                        ShowErrorInfo("errOpenDB");
                    }
                    catch
                    {
                        ShowErrorInfo("errDBPathConf");
                    }
                }
                else ShowErrorInfo("errDBPathConf");
            }
        }

        /// <summary>
        /// 关闭数据库
        /// </summary>
        public void DisposeConn()
        {
            // Disposes the command before closing the connection, then clears the flag so that
            // InitConn can open it again.
            if (ConnOpened)
            {
                oCmd.Dispose();
                oConn.Close();
                oConn.Dispose();
                connOpened = false;
            }
        }

        /// <summary>
        /// 执行传入的Sql语句
        /// 如果出错，使用ExceptionDesc属性获取错误描述
        /// </summary>
        /// <param name="strSql">Sql语句</param>
        /// <returns>true：执行成功，false：执行失败</returns>
        public bool ExecNonQuery(string strSql)
        {
            // Counted before running, so failed statements are included in QueryTimes.
            queryTimes ++;
            try
            {
                // oCmd exists only after InitConn succeeded. Before that, this throws, and the
                // catch turns it into a false result with exceptionDesc set.
                oCmd.CommandText = strSql;
                affectedRows = oCmd.ExecuteNonQuery();
                return true;
            }
            catch (Exception oErr)
            {
                // ToString keeps the message and the stack trace for the ExceptionDesc property.
                exceptionDesc = oErr.ToString();
                return false;
            }
        }
    
        /// <summary>
        /// 执行传入的Sql语句，并以Reader方式获取结果集
        /// 如果出错，使用ExceptionDesc属性获取错误描述
        /// </summary>
        /// <param name="strSql">Sql语句</param>
        /// <returns>true：执行成功，false：执行失败</returns>
        public bool ExecReader(string strSql)
        {
            queryTimes ++;
            try
            {
                oCmd.CommandText = strSql;
                // While oDr is open the connection is busy with it, so close oDr before the next
                // ExecNonQuery or ExecReader.
                oDr = oCmd.ExecuteReader();
                return true;
            }
            catch (Exception oErr)
            {
                exceptionDesc = oErr.ToString();
                return false;
            }
        }
        #endregion

        #region 错误处理
        /// <summary>
        /// 该页面不要使用OleDbConnection的异常处理来执行数据库操作，因为不同的数据库包含的错误代码不同
        /// 使用操作失败后的返回值可以捕获一些错误，如果要获取数据库返回的具体错误，则只能使用异常处理。
        /// 不管那种情况下，异常处理和不使用都是应该的，统一处理所有的错误可以自定义错误跳转页面的格式。
        /// 针对具体的错误跳转具体的页面进行说明
        /// 例如：Response.Redirect("login.aspx?e=" + oErr.Message + "&ref=" + oErr.StackTrace);
        /// oErr.Message是一个错误描述，oErr.StackTrace则包含了这个错误是发生在哪个页面的哪一行命令上
        /// 因此如果能够使用这两个参数，将会给调试程序带来极大的方便。（我们不可能自己定义那么完备的错误描述
        /// 并完善到程序的每一行命令上，但.Net为我们做到了）
        /// </summary>
        /// <param name="sErr"></param>
        public void ShowErrorInfo(string sErr)
        {
            // Query includes its leading '?', so the ref value is the page name followed directly
            // by its query.
            string qStr = Request.Url.Query == null ? "" : Request.Url.Query;
            // sErr is appended unencoded, so it must be a plain key such as "errPath". The ref
            // value is encoded, for example "FilesIndex.aspx?path=/a" becomes
            // "FilesIndex.aspx%3Fpath%3D%2Fa". The relative URL targets the error page in the same
            // directory, and Redirect ends the response.
            Response.Redirect("FilesErrInfo.aspx?e=" + sErr +"&ref=" + Str.UrlEnc(SelfName + qStr));
        }
        #endregion

        #region 文件操作
        public static string ReadTextFile(string sFilePath)
        {
            int iLen;
            FileStream oFs = null;
            try
            {
                // A missing file or denied access returns null rather than throwing. Callers treat
                // null as a read failure.
                oFs = File.OpenRead(sFilePath);
            }
            catch 
            {
                return null;
            }
            // The length is only used to separate empty files from others.
            iLen = (int)oFs.Length;

            // An empty file returns an empty string, not null, so callers can tell it apart from a
            // failure.
            if (iLen > 0)
            {
                try
                {
                    // Decodes as UTF-8, though a byte order mark in the file still selects its own
                    // encoding.
                    StreamReader oSr = new StreamReader(oFs, new UTF8Encoding(false));
                    string sData = oSr.ReadToEnd();
                    // Closing the reader also closes the underlying FileStream.
                    oSr.Close();
                    return sData;
                }
                catch
                {
                    oFs.Close();
                    return null;
                }
            }
            else
            {
                oFs.Close();
                return "";
            }
        }

        public static bool WriteTextFile(string sFilePath, string sTxtCont)
        {
            try
            {
                // OpenWrite creates the file if needed but does not truncate it.
                FileStream oT = File.OpenWrite(sFilePath);
                // Truncating first stops a shorter new text from leaving old bytes at the end of
                // the file.
                oT.SetLength(0);
                try
                {
                    // Writes UTF-8 without a byte order mark, matching what ReadTextFile expects.
                    StreamWriter oSw = new StreamWriter(oT, new UTF8Encoding(false));
                    oSw.Write(sTxtCont);
                    // Close flushes the writer; without it the text might not reach the file.
                    oSw.Close();
                    return true;
                }
                catch
                {
                    oT.Close();
                    return false;
                }
            }
            catch
            {
                return false;
            }
        }
        #endregion

        public string GetCurrentPath(string sPath)
        {
            // The root here is DefaultPath "/", which every normalised path starts with. So any
            // path that passes the character checks is returned as normalised.
            return GetCurrentPath(sPath, DefaultPath);
        }

        public string GetCurrentPath(string sPath, string sRootPath, string sDefaultPath)
        {
            // Null, blank, or containing any of : \ < > | " ? * is treated as invalid and replaced
            // by a fallback. With a root, the default directory is used only if it starts with the
            // root (case-insensitive); otherwise the root is used. Without a root the result is
            // "/".
            if (sPath == null || sPath.Trim() == "" || sPath.IndexOf(':') > -1 || sPath.IndexOf('\\') > -1 || sPath.IndexOf('<') > -1 || sPath.IndexOf('>') > -1 || sPath.IndexOf('|') > -1 || sPath.IndexOf('"') > -1 || sPath.IndexOf('?') > -1 || sPath.IndexOf('*') > -1)
                if (sRootPath != null)
                    if (sDefaultPath != null && String.Compare(sDefaultPath, 0, sRootPath, 0, sRootPath.Length, true) == 0 ) return sDefaultPath; else return sRootPath;
                else return "/";
            else
            {
                // Adds a leading slash, and below a trailing one, so "docs/a" becomes "/docs/a/".
                if (sPath.Substring(0, 1) != "/") sPath = "/" + sPath;
                // The added trailing slash also turns a final ".." segment into "/../", so the
                // check below catches "/u/tom/.." as well.
                if (sPath != "/" && sPath[sPath.Length - 1] != '/') sPath += "/";
                // With root "/users/tom/", the path "users/tom/pics" is kept as
                // "/users/tom/pics/". Both "/users/bob/" and "/users/tom/../bob/" are replaced by
                // the root.
                if (sRootPath != null && (String.Compare(sPath, 0, sRootPath, 0, sRootPath.Length, true) != 0 || sPath.IndexOf("/../") > -1)) return sRootPath; else return sPath;
            }
        }

        public string GetCurrentPath(string sPath, string sRootPath) 
        {
            // Same checks and normalisation as the three-argument overload, but with no default
            // directory: an invalid path gives the root, or "/" when the root is null.
            if (sPath == null || sPath.Trim() == "" || sPath.IndexOf(':') > -1 || sPath.IndexOf('\\') > -1 || sPath.IndexOf('<') > -1 || sPath.IndexOf('>') > -1 || sPath.IndexOf('|') > -1 || sPath.IndexOf('"') > -1 || sPath.IndexOf('?') > -1 || sPath.IndexOf('*') > -1)
                return sRootPath == null ? "/" : sRootPath;
            else
            {
                if (sPath.Substring(0, 1) != "/") sPath = "/" + sPath;
                if (sPath != "/" && sPath[sPath.Length - 1] != '/') sPath += "/";
                if (sRootPath != null && (String.Compare(sPath, 0, sRootPath, 0, sRootPath.Length, true) != 0 || sPath.IndexOf("/../") > -1)) return sRootPath; else return sPath;
            }
        }

        public string DefaultPath
        {
            get { return "/"; }
        }

        /// <summary>
        /// Null until FilesInit has run.
        /// </summary>
        public string FilesSkins
        {
            get{ return filesSkins; }
        }

        public string FilesSysName
        {
            get { return filesSysName; }
        }

        public bool ConnOpened
        {
            get { return connOpened; }
        }

        public int QueryTimes
        {
            get { return queryTimes; }
        }

        public int AffectedRows
        {
            get { return affectedRows; }
        }

        public string ExceptionDesc
        {
            get { return exceptionDesc; }
        }

        /// <summary>
        /// Null until InitConn succeeds; after DisposeConn it still holds the disposed connection.
        /// </summary>
        public System.Data.OleDb.OleDbConnection Conn
        {
            get { return oConn; }
        }
    }
}
