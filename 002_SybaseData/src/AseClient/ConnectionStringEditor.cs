using System;
using System.Drawing.Design;
using System.Windows.Forms;

namespace Sybase.Data.AseClient
{
	/// <summary>
	/// A class that derives from UITypeEditor and implements a custom
	/// graphical dialog that can be used to modify the ConnectionString property
	/// within the Visual Studio IDE.
	/// </summary>
	public class ConnectionStringEditor : UITypeEditor
	{
		/// <summary>
		/// Implements the EditValue method for the property editor.
		/// this method is called when the [...] ellipses button is
		/// clicked within the Visual Studio IDE.
		/// </summary>
		/// <param name="context">Design-time context</param>
		/// <param name="provider">Service provider for the object.</param>
		/// <param name="value">The current string value of the property.</param>
		/// <returns>	
		/// The edited connection string if the dialog was confirmed with OK,
		/// otherwise the original value.
		/// </returns>
		public override object EditValue(	System.ComponentModel.ITypeDescriptorContext context,
			System.IServiceProvider provider, object value)
		{
			// A new form is built on every click, so no dialog state carries over from an earlier
			// edit.
			ConnectionStringForm form = new ConnectionStringForm();
			if (value != null)
			{
				// A non-string value becomes null through the as cast, so the form then opens
				// without a preset string.
				form.ConnectionString = value as string;
			}
			// Cancelling or closing the dialog returns the incoming value unchanged, so the
			// property is left as it was.
			if (form.ShowDialog() == DialogResult.OK)
			{
				string connectionString = form.ConnectionString;
				form.Dispose();
				return connectionString;
			}
			form.Dispose();
			return value;
		}

		/// <summary>
		/// This method specifies the editor style for the custom dialog. In this case
		/// a UITypeEditorEditStyle.Modal indicates that it is a Modal dialog.
		/// </summary>
		/// <param name="context">Design-time context.</param>
		/// <returns>An indication that this is a modal dialog.</returns>
		public override System.Drawing.Design.UITypeEditorEditStyle
			GetEditStyle(System.ComponentModel.ITypeDescriptorContext context)
		{
			// Modal makes the property grid show the ellipsis button that leads to EditValue.
			return UITypeEditorEditStyle.Modal;
		}
	}
}
