/*
 * Renders its parsed child controls in order, adding no wrapping markup of its own.
 */
using System.Web.UI;

namespace RalroZo.FilesWebControls 
{
	/// <summary>
	/// PribenixPanel 的摘要说明。
	/// </summary>
	[ParseChildren(false), PersistChildren(true)]
	public class PribenixPanel : System.Web.UI.Control
	{
		#region Protected override Render
		protected override void Render(HtmlTextWriter e)
		{
			RenderChildren(e);
		}
		#endregion
	}
}
