/*
 * Writes text taken from Text once it is assigned, else from literal child content; AllowHtml
 * chooses raw output or HTML-encoded output with newlines turned into <br>.
 */
using System;
using System.Web.UI;

namespace RalroZo.FilesWebControls
{
	/// <summary>
	/// PribenixLabel 的摘要说明。
	/// </summary>
	public class PribenixLabel : System.Web.UI.Control
	{
		private string _text = "";
		private bool _allowHtml = true;
		private bool _textSet = false;

		public bool AllowHtml 
		{
			get { return _allowHtml; }
			set { _allowHtml = Convert.ToBoolean(value); }
		}

		public string Text 
		{
			get 
			{
				if (_textSet) {
					return _text;
				} else {
					// 获取标签之间的文本
					// 只在未设置该属性才执行
					string inText = "";
					for (int i = 0; i < Controls.Count; i++)
						if (Controls[i] is LiteralControl)
							inText += ((LiteralControl)Controls[i]).Text;

					return _text + inText;
				}
			}
			set 
			{
				// Null becomes empty, and any assignment stops literal children from being read.
				if (value != null) _text = value;
				else _text = "";
				_textSet = true;
			}
		}

		#region Protected override Render
		protected override void Render(HtmlTextWriter output) 
		{
			if (_allowHtml) {
				output.Write(Text);
			} else {
				// Example: "a<b\n" renders as "a&lt;b\n<br>".
				output.Write(System.Web.HttpUtility.HtmlEncode(Text).Replace("\n", "\n<br>"));
			}
		}
		#endregion

	}
}
