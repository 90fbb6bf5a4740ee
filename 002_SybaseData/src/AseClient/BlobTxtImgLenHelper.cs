/*
 * Picks a length reader for a column from its TDS type: BLOB, TEXT/IMAGE/UNITEXT, or any other
 * type. Each reader consumes the per-column header bytes that come before the data and records
 * what it needs on the ColumnInfo. The null reader reports IsNull as true and throws from
 * ReadLength, so callers check IsNull before they read.
 */
using System;

namespace Sybase.Data.AseClient
{
    internal abstract class BlobTxtImgLenHelper : LongTypes
    {
        public static BlobTxtImgLenHelper createHelper(TdsTypesDefines type)
        {
            switch (type)
            {
                case TdsTypesDefines.TDS_BLOB:
                    {
                        return new BlobHelper();
                    }
                case TdsTypesDefines.TDS_TEXT:
                case TdsTypesDefines.TDS_IMAGE:
                case TdsTypesDefines.TDS_UNITEXT:
                    {
                        return new TextImageHelper();
                    }
                default:
                    return new NullHelper();

            }
        }

        /// <summary>
        /// Returns true only from TextImageHelper, and only when the table name length is zero.
        /// </summary>
        public abstract bool ReadLength(ColumnInfo col,DataInputStreamBuffer inputStream); 

        public abstract bool IsNull();  
    }

    internal class BlobHelper : BlobTxtImgLenHelper
    {

        public override bool ReadLength(ColumnInfo col,DataInputStreamBuffer inputStream)
        {
            // Reads a one-byte serialization type, then a two-byte name length. The name bytes are
            // skipped, and data lengths are then read as four bytes.
            col._blobSerializeType = inputStream.ReadByte();

            short qname_len = inputStream.ReadShort();

            if (qname_len != 0)
            {
                inputStream.ReadBytes((int)qname_len); //skip the type name
                col._className = null;
            }

            col._dataLengthSize = 4;
            return false;
            
        }

        public override bool IsNull()
        {
            return false;
        }
    }

    internal class TextImageHelper : BlobTxtImgLenHelper
    {
        public override bool ReadLength(ColumnInfo col,DataInputStreamBuffer inputStream)
        {
            bool rw_state = false;

            // A nonzero one-byte length means the table name and then 8 more bytes are skipped. A
            // zero length skips nothing and returns true.
            byte tableNamelen = inputStream.ReadByte();

            if (tableNamelen != 0)
            {
                inputStream.ReadBytes((int)tableNamelen); //skip the table name
                col._imgTableName = null;

                inputStream.ReadBytes(8); 
            }
            else
            {
                col._imgTableName = null;
                rw_state = true;
            }

            return rw_state;
        }

        public override bool IsNull()
        {
            return false;
        }
    }

    internal class NullHelper : BlobTxtImgLenHelper
    {
        public override bool ReadLength(ColumnInfo col, DataInputStreamBuffer inputStream)
        {
            // Types without a helper must not reach this call, because it always throws.
            throw new Exception("The method or operation is not implemented.");
        }

        public override bool IsNull()
        {
            return true;
        }
    }
}
