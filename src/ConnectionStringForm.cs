/*
 * Modal editor for a connection string, with one top-docked text box that the ConnectionString
 * property reads and writes. OK and Cancel return their DialogResult, and AcceptButton and
 * CancelButton map Enter and Escape to them.
 */
using System;
using System.Windows.Forms;

namespace Sybase.Data.AseClient
{
	/// <summary>
	/// Modal dialog that ConnectionStringEditor opens to edit a connection string.
	/// </summary>
	internal class ConnectionStringForm : Form
	{
		private TextBox _text = new TextBox();

		internal ConnectionStringForm()
		{
			Text = "ConnectionString";
			_text.Dock = DockStyle.Top;
			Controls.Add(_text);
			Button ok = new Button();
			ok.Text = "OK";
			ok.DialogResult = DialogResult.OK;
			ok.Dock = DockStyle.Bottom;
			Controls.Add(ok);
			Button cancel = new Button();
			cancel.Text = "Cancel";
			cancel.DialogResult = DialogResult.Cancel;
			cancel.Dock = DockStyle.Bottom;
			Controls.Add(cancel);
			AcceptButton = ok;
			CancelButton = cancel;
		}

		internal string ConnectionString
		{
			get { return _text.Text; }
			set { _text.Text = value; }
		}
	}
}
