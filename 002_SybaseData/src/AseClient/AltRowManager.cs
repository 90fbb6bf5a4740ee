/*
 * Reads an alternate-row format from a TDS stream in two steps. The stream constructor reads an
 * AltName record and keeps its id. ReadFormat must then be called on the same stream to read a
 * one-byte column count and then each column's format.
 */
namespace Sybase.Data.AseClient {
	internal sealed class AltRowManager : RowManager {
		private AltName _altName;
		
		public AltRowManager() {
			this._rowfmtType = TdsTypesDefines.TDS_UNDEFINED;
			this._inputStream = null;
		}
		
		public AltRowManager(DataInputStreamBuffer in_stream, byte rowfmt) {
			this._inputStream = in_stream;
			this._rowfmtType = TdsTypesDefines.TDS_ALTFMT;
			this.Read();
		}
		
		public void ReadFormat(byte alt_format, short length, short id) {
			this._numOfCols = this._inputStream.ReadByte();
			this._cols = new ColumnMetaData[this._numOfCols];
			this._regularColNames = new string[this._numOfCols];
			// Every alt column is counted as visible, so the visible count equals the total column
			// count.
			this._numOfVisibleCols = this._numOfCols;
			for (short i = 0; i < this._numOfCols; i++) {
				ColumnMetaData c = new OperatorMetaData(length - 3);
				this._cols[i] = c;
				this._cols[i].ReadFmt(this._inputStream, this._rowfmtType);
			}
		}
		
		public override void Read(){
			this._altName = new AltName(this._inputStream, (byte)TdsTypesDefines.TDS_ALTNAME);
			this._id = this._altName.GetID();
		}
	}
}
