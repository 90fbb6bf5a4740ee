/*
 * Provides a modal design-time editor for command text. EditValue opens a CommandForm filled with
 * the current string, returns the edited text unless the dialog is cancelled, and disposes the
 * form before returning.
 */
using System;
using System.Drawing.Design;
using System.Drawing.Text;
using System.Resources;
using System.Windows.Forms;
using System.ComponentModel;

namespace Sybase.Data.AseClient
{
	internal class CommandEditor : UITypeEditor
	{
		internal CommandEditor()
		{
		}

		public override UITypeEditorEditStyle GetEditStyle( ITypeDescriptorContext context )
		{
			return UITypeEditorEditStyle.Modal;
		}

		public override object EditValue( ITypeDescriptorContext context, IServiceProvider provider, object value)
		{
			CommandForm form = new CommandForm();
			form.CommandText = (string)value;
			DialogResult result = form.ShowDialog();
			// The form's text is returned unless the dialog was cancelled.
			object returnValue = result != DialogResult.Cancel ? form.CommandText : value;
			form.Dispose();
			return returnValue;
		}
	}
}
