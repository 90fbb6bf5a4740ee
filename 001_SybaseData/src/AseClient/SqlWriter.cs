/*
 * Builds SQL text into a StringBuilder using invariant culture, prefixing the first write on each
 * line with one tab per Indent level. Indent starts at -1, so nothing is indented until it is set
 * above zero.
 */
using System.Globalization;
using System.Text;
using System.IO;

namespace Sybase.Data.AseClient 
{
	internal class SqlWriter : StringWriter 
	{
		#region Fields

		int indent = -1;
		bool atBeginningOfLine = true;

		#endregion

		public SqlWriter(StringBuilder b) : base(b, CultureInfo.InvariantCulture) 
		{
		}

		#region Properties

		internal int Indent 
		{
			get { return indent; }
			set { indent = value; }
		}

		#endregion
		
		public override void Write (string value) 
		{
			// Only a write of exactly "\r\n" counts as a line break; text with embedded newlines
			// passes straight through, and the line after it gets no indent.
			if (value == "\r\n") 
			{
				base.WriteLine ();
				atBeginningOfLine = true;
			}
			else 
			{
				if (atBeginningOfLine) 
				{
					if (indent > 0) 
						base.Write (new string ('\t', indent));
					atBeginningOfLine = false;
				}
				base.Write (value);
			}
		}

		public override void WriteLine ()
		{
			base.WriteLine ();
			atBeginningOfLine = true;
		}

	}
}
