using System;
using System.Windows.Forms;

namespace Sybase.Data.AseClient
{
	/// <summary>
	/// Modal dialog that CommandEditor opens to edit a command's text.
	/// </summary>
	internal class CommandForm : Form
	{
		private TextBox _text = new TextBox();

		internal CommandForm()
		{
			Text = "CommandText";
			_text.Multiline = true;
			_text.Dock = DockStyle.Fill;
			Controls.Add(_text);
			Button ok = new Button();
			ok.Text = "OK";
			ok.DialogResult = DialogResult.OK;
			ok.Dock = DockStyle.Bottom;
			Controls.Add(ok);
			AcceptButton = ok;
		}

		internal string CommandText
		{
			get { return _text.Text; }
			set { _text.Text = value; }
		}
	}
}
