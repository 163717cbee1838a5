/*
 * Generates a numeric captcha, stores it in the FilesUserRndCode session entry and streams it as a
 * GIF. Page_Load clamps the query values, NextSecure picks the number, and DrawCode renders it
 * with the requested colours.
 */
using System;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.Drawing.Drawing2D;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace RalroZo.FilesWebPages
{
	/// <summary>
	/// FilesRndCode 的摘要说明。
	/// </summary>
	public class FilesRndCode : FilesPage
	{
		/// <summary>
		/// Draws the text at offset (1,1) in 9pt bold Arial and returns true on every path that
		/// completes.
		/// </summary>
		private bool DrawCode( string sCaptcha , System.Drawing.Color ftClr , System.Drawing.Color bgClr , int width , int height)
		{ 
			using (Bitmap btmp = new Bitmap(width,height))
			{
				using (Graphics grap = Graphics.FromImage(btmp))
				using (Font font = new Font("Arial",9,FontStyle.Bold))
				using (SolidBrush brush = new SolidBrush(ftClr))
				{
					grap.Clear(bgClr);
					grap.DrawString(sCaptcha,font,brush,1,1) ;
				}
				// The content type is set before the image bytes are written to the output stream.
				Response.ContentType = "image/gif" ;
				btmp.Save(Response.OutputStream , ImageFormat.Gif) ;
			}
			return true ;
		}
		private static int NextSecure(int min , int max)
		{
			// An empty or inverted range returns min.
			if (max <= min) return min ;
			byte[] buf = new byte[4] ;
			System.Security.Cryptography.RandomNumberGenerator.Create().GetBytes(buf) ;
			uint range = (uint)(max - min) ;
			// Takes 4 random bytes modulo the range, so max itself is never returned; for n=4 the
			// range is 1000 to 9998.
			return min + (int)(BitConverter.ToUInt32(buf,0) % range) ;
		}
		protected void Page_Load(object sender, EventArgs e)
		{
			// Digit count is clamped to 2..9; 9 digits keeps 10^n - 1 inside an int.
			int n = Math.Min(9,Math.Max(Skins.Str.Fix(Request.QueryString["n"],0),2)) ;
			// Colours are numbers clamped to 0..0xFFFFFFFF. The text defaults to 0 (black) and the
			// background to 0xFFFFFFFF, whose three low bytes give white. Only the low 24 bits are
			// used.
			long ftcolor = Convert.ToInt64(Math.Min(0XFFFFFFFF,Math.Max(Skins.Str.CDbl(Request.QueryString["ftcolor"],0),0))) ;
			long bgcolor = Convert.ToInt64(Math.Min(0XFFFFFFFF,Math.Max(Skins.Str.CDbl(Request.QueryString["bgcolor"],0XFFFFFFFF),0))) ;

			int MIN = Convert.ToInt32(Math.Pow(10,n-1)) ; 
			int MAX = Convert.ToInt32(Math.Pow(10,n)-1) ; 
			// Width grows with digit count; for n=4, 4×7.2=28.8 rounds to 29, plus 5 gives 34
			// pixels, with a fixed height of 18.
			int width = Convert.ToInt32(n*7.2)+5 ; 
			string sCaptcha = NextSecure(MIN,MAX).ToString() ;
			// Stored before drawing, so the session holds exactly the number shown in the image.
			Session["FilesUserRndCode"] = sCaptcha ; 
			DrawCode( sCaptcha , Color.FromArgb(Convert.ToInt32(ftcolor>>16 & 255),Convert.ToInt32(ftcolor>>8 & 255),Convert.ToInt32(ftcolor & 255)) , 
				Color.FromArgb(Convert.ToInt32(bgcolor>>16 & 255),Convert.ToInt32(bgcolor>>8 & 255),Convert.ToInt32(bgcolor & 255))
				, width , 18) ;
		}
	}
		
}
