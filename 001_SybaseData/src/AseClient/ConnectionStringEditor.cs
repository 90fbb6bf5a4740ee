/*
 * Edits a connection string in a modal ConnectionStringForm seeded with the current value, and
 * returns the edited text only when the dialog ends with OK.
 */
using System;
using System.Drawing.Design;
using System.Windows.Forms;

namespace Sybase.Data.AseClient
{
	internal class ConnectionStringEditor
	{
		internal ConnectionStringEditor()
		{
		}

		internal UITypeEditorEditStyle GetEditStyle(System.ComponentModel.ITypeDescriptorContext context)
		{
			return UITypeEditorEditStyle.Modal;
		}

		internal Object EditValue(System.ComponentModel.ITypeDescriptorContext context,
			System.IServiceProvider provider, Object value)
		{
			ConnectionStringForm form = new ConnectionStringForm();
			if (value != null)
			{
				form.ConnectionString = value as string;
			}

			DialogResult result = form.ShowDialog();
			// The text is read before Dispose, and on any other dialog result the caller's
			// original value comes back unchanged.
			string connectionString = form.ConnectionString;
			form.Dispose();
			if (result == DialogResult.OK)
			{
				return connectionString;
			}
			else
				return value;

		}
	}
}
