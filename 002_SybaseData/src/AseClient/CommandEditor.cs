using System;
using System.Drawing.Design;
using System.Drawing.Text;
using System.Resources;
using System.Windows.Forms;
using System.ComponentModel;

namespace Sybase.Data.AseClient
{
	/// <summary>
	/// Design-time editor that opens a modal dialog for command text.
	/// </summary>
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
			// The value is cast to string, so a non-string value throws here.
			form.CommandText = (string)value;
			form.ShowDialog();
			// The dialog result is ignored; the form's text is returned either way.
			string returnValue = form.CommandText;
			return returnValue;
		}
	}
}
