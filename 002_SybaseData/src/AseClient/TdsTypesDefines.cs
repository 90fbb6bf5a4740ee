namespace Sybase.Data.AseClient
{
    /// <summary>
    /// TDS types define
    /// </summary>
    internal enum TdsTypesDefines
    {
        /// <summary>
        /// TDS type undefined.
        /// </summary>
        TDS_UNDEFINED = 0x00,

        /// <summary>
        /// TDS row hidden.
        /// </summary>
        TDS_ROW_HIDDEN = 0x01,

        /// <summary>
        /// TDS row key.
        /// </summary>
        TDS_ROW_KEY = 0x02,

        /// <summary>
        /// TDS row version.
        /// </summary>
        TDS_ROW_VERSION = 0x04,

        /// <summary>
        /// TDS row no data.
        /// </summary>
        TDS_ROW_NODATA = 0x08,

        /// <summary>
        /// TDS row updatable.
        /// </summary>
        TDS_ROW_UPDATABLE = 0x10,

        /// <summary>
        /// TDS void.
        /// </summary>
        TDS_VOID = 0x1F,

        /// <summary>
        /// TDS row null allowed.
        /// </summary>
        TDS_ROW_NULLALLOWED = 0x20,

        /// <summary>
        /// TDS image.
        /// </summary>
        TDS_IMAGE = 0x22,

        /// <summary>
        /// TDS text.
        /// </summary>
        TDS_TEXT = 0x23,

        /// <summary>
        /// TDS blob.
        /// </summary>
        TDS_BLOB = 0x24,

        /// <summary>
        /// TDS varbinary.
        /// </summary>
        TDS_VARBINARY = 0x25,

        /// <summary>
        /// TDS intn.
        /// </summary>
        TDS_INTN = 0x26,

        /// <summary>
        /// TDS varchar.
        /// </summary>
        TDS_VARCHAR = 0x27,

        /// <summary>
        /// TDS binary.
        /// </summary>
        TDS_BINARY = 0x2D,

        /// <summary>
        /// TDS char.
        /// </summary>
        TDS_CHAR = 0x2F,

        /// <summary>
        /// TDS int1.
        /// </summary>
        TDS_INT1 = 0x30,

        /// <summary>
        /// TDS date.
        /// </summary>
        TDS_DATE = 0x31,

        /// <summary>
        /// TDS bit.
        /// </summary>
        TDS_BIT = 0x32,

        /// <summary>
        /// TDS time.
        /// </summary>
        TDS_TIME = 0x33,

        /// <summary>
        /// TDS int2.
        /// </summary>
        TDS_INT2 = 0x34,

        /// <summary>
        /// TDS decimal.
        /// </summary>
        TDS_DECIMAL = 0x37,

        /// <summary>
        /// TDS int4.
        /// </summary>
        TDS_INT4 = 0x38,

        /// <summary>
        /// TDS shortdate.
        /// </summary>
        TDS_SHORTDATE = 0x3A,

        /// <summary>
        /// TDS flt4.
        /// </summary>
        TDS_FLT4 = 0x3B,

        /// <summary>
        /// TDS money.
        /// </summary>
        TDS_MONEY = 0x3C,

        /// <summary>
        /// TDS datetime.
        /// </summary>
        TDS_DATETIME = 0x3D,

        /// <summary>
        /// TDS flt8.
        /// </summary>
        TDS_FLT8 = 0x3E,

        /// <summary>
        /// TDS numeric.
        /// </summary>
        TDS_NUMERIC = 0x3F,

        /// <summary>
        /// TDS row identity.
        /// </summary>
        TDS_ROW_IDENTITY = 0x40,

        /// <summary>
        /// TDS uint2.
        /// </summary>
        TDS_UINT2 = 0x41,

        /// <summary>
        /// TDS uint4.
        /// </summary>
        TDS_UINT4 = 0x42,

        /// <summary>
        /// TDS uint8.
        /// </summary>
        TDS_UINT8 = 0x43,

        /// <summary>
        /// TDS uintn.
        /// </summary>
        TDS_UINTN = 0x44,

        /// <summary>
        /// TDS rowfmt2.
        /// </summary>
        TDS_ROWFMT2 = 0x61,

        /// <summary>
        /// TDS sensitivity.
        /// </summary>
        TDS_SENSITIVITY = 0x67,

        /// <summary>
        /// TDS boundary.
        /// </summary>
        TDS_BOUNDARY = 0x68,

        /// <summary>
        /// TDS decn.
        /// </summary>
        TDS_DECN = 0x6A,

        /// <summary>
        /// TDS numn.
        /// </summary>
        TDS_NUMN = 0x6C,

        /// <summary>
        /// TDS fltn.
        /// </summary>
        TDS_FLTN = 0x6D,

        /// <summary>
        /// TDS moneyn.
        /// </summary>
        TDS_MONEYN = 0x6E,

        /// <summary>
        /// TDS datetimn.
        /// </summary>
        TDS_DATETIMN = 0x6F,

        /// <summary>
        /// TDS row pad char.
        /// </summary>
        TDS_ROW_PADCHAR = 0x80,

        /// <summary>
        /// TDS unichar.
        /// </summary>
        TDS_UNICHAR = 0x87,

        /// <summary>
        /// TDS timen.
        /// </summary>
        TDS_TIMEN = 0x93,

        /// <summary>
        /// TDS univarchar.
        /// </summary>
        TDS_UNIVARCHAR = 0x9B,

        /// <summary>
        /// TDS altname.
        /// </summary>
        TDS_ALTNAME = 0xA7,

        /// <summary>
        /// TDS altfmt.
        /// </summary>
        TDS_ALTFMT = 0xA8,

        /// <summary>
        /// TDS unitext.
        /// </summary>
        TDS_UNITEXT = 0xAE,

        /// <summary>
        /// TDS longchar.
        /// </summary>
        TDS_LONGCHAR = 0xAF,

        /// <summary>
        /// TDS bigdatetimen.
        /// </summary>
        TDS_BIGDATETIMEN = 0xBB,

        /// <summary>
        /// TDS bigtimen.
        /// </summary>
        TDS_BIGTIMEN = 0xBC,

        /// <summary>
        /// TDS int8.
        /// </summary>
        TDS_INT8 = 0xBF,

        /// <summary>
        /// TDS row return.
        /// </summary>
        TDS_ROW_RETURN = 0xC0,

        /// <summary>
        /// TDS shortmoney.
        /// </summary>
        TDS_SHORTMONEY = 0x7A,

        /// <summary>
        /// TDS daten.
        /// </summary>
        TDS_DATEN = 0x7B,

        /// <summary>
        /// TDS row.
        /// </summary>
        TDS_ROW = 0xD1,

        /// <summary>
        /// TDS altrow.
        /// </summary>
        TDS_ALTROW = 0xD3,

        /// <summary>
        /// TDS row return can be null.
        /// </summary>
        TDS_ROW_RETURN_CANBENULL = 0xE0,

        /// <summary>
        /// TDS longbinary.
        /// </summary>
        TDS_LONGBINARY = 0xE1,

        /// <summary>
        /// TDS rowfmt.
        /// </summary>
        TDS_ROWFMT = 0xEE
    }
}
