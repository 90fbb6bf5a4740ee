namespace Sybase.Data.AseClient
{
	internal sealed class AltName {
		public AltName() {
			this._name  = "";
			this._id = 0;
			this._inputstream = null;
		}
		/// <summary>
		/// Reads the alternate-name token from the stream at once, so the stream must be positioned
		/// at that token when this is called.
		/// </summary>
		public AltName(DataInputStreamBuffer in_stream, byte format) {
			this._name  = "";
			this._id = 0;
			this._inputstream = in_stream;
			this.Read(format);
		}

		public short GetID() {
			return this._id;
		}
		
		private void Read(byte format) {
			if (format == (byte)TdsTypesDefines.TDS_ALTNAME) {
				short length = this._inputstream.ReadShort();
				this._id = this._inputstream.ReadShort();
				short name_length = 0;
				// Starts at 2 because the two bytes of the id are counted in length; each pass
				// reads a one-byte name-length prefix followed by the name.
				for (short i = 2; i < length; i++) {
					name_length  = this._inputstream.ReadByte();
					if (name_length  > 0) {
						this._name  = this._inputstream.ReadString(name_length );
					}
					i += name_length;
				}
			}
		}
		
		private string _name ;
		private DataInputStreamBuffer _inputstream;
		private short _id;
	}
}
