/*
 * Builds and sends the rows of a bulk insert into one table, one row at a time. Per-column format
 * data from InitFmtData and the bit byte count from SetBytesForBits are fixed before rows arrive.
 * InitCatalog then issues the insert bulk command, first turning identity_insert on when an
 * identity column was described. For each row, PrepareSendBulk maps source values onto destination
 * columns and converts them. It lays out the header, the fixed area and the variable-length area,
 * records offsets for the lock scheme in use, checks nullability and hands the row to AseBulk's
 * APL or DOL sender. Reset runs after every row, and Done ends the load and turns identity_insert
 * off again.
 */
using System;
using System.Data;
using System.Collections;
using System.Globalization;

namespace Sybase.Data.AseClient
{
    internal class AseBulkManager : IDisposable
    {
        /// <summary>
        /// Lock scheme codes compared with _LockScheme: APL selects the 4-byte row header and
        /// offsets kept within 256-byte blocks, DOL the 8-byte header and full offsets flagged for
        /// empty columns.
        /// </summary>
        private static int APL = 0;
        private static int DOL = 1;
        /// <summary>
        /// The _BulkLoad value that adds arrayinsert to the insert bulk command.
        /// </summary>
        private static int BULK=1;
        /// <summary>
        /// Set when any described column is an identity column, so the load is bracketed by
        /// identity_insert on and off.
        /// </summary>
        private bool _overrideAutoIncrement = false;         
        /// <summary>
        /// While false, a DBNull value for a column that has a default leaves that default in
        /// place.
        /// </summary>
        private bool _overrideNullValue = false;
        private string _schemaName = null;
        private string _catalogName = null;
        private string _tableName = null;
        /// <summary>
        /// Stays APL (0) unless SetLockSchema sets DOL.
        /// </summary>
        private int _LockScheme = 0;
        /// <summary>
        /// Bytes of the fixed area in every row: the columnlen of each non-nullable fixed column,
        /// plus the bit bytes added by SetBytesForBits.
        /// </summary>
        private long _totalFixedLen= 0;
        private long _totalVarLen = 0;
        /// <summary>
        /// Per-row counters: variable columns seen so far, and the run of null variable columns at
        /// the end of the row.
        /// </summary>
        private int _numberofVarcol = 0;
        private int _endnulls = 0;     
        /// <summary>
        /// Per-row lists handed to the senders: variable column counts per 256-byte block crossed
        /// (APL), one offset per variable column (plus an end offset for APL), and offsets of text,
        /// image and unitext data.
        /// </summary>
        ArrayList _ArrayForNumberOfVariableColumns = new ArrayList();
        ArrayList _ArrayOffsetsForColumns = new ArrayList();
        ArrayList _ArrayOfTotalBytesForTextandImage = new ArrayList();
        /// <summary>
        /// One entry per destination column, holding its type, lengths, default and the current
        /// row's value.
        /// </summary>
        private AseBulkData[] _TdsBulkData = null;
        private AseCommand _command = null;
        private AseBulk _bulk = null;
        /// <summary>
        /// Defaults to BULK, so arrayinsert is requested unless InitBulkLoad changes it.
        /// </summary>
        private int _BulkLoad = BULK;
        /// <summary>
        /// Running byte position in the row being built; each variable column's offset is taken
        /// from it before that column's length is added.
        /// </summary>
        private long _TotalBytesWritten = 0;
        /// <summary>
        /// Block count last recorded by AddArrayList; cleared at the end of each APL row.
        /// </summary>
        private long _prev = 0;
        /// <summary>
        /// Only ever set to true; turns on counting of trailing null variable columns.
        /// </summary>
        private bool _lastcolumn = false;  
      
   	  	/// <summary>
   	  	/// When the collection is empty, source values go to destination columns by position.
   	  	/// </summary>
   	  	private AseBulkCopyColumnMappingCollection _map = null;       
        private int _ColumnsCount = 0;      
       
        /// <summary>
        /// _countBits and _cntBytes are the bit and byte cursor into _BitV; while columns are being
        /// described, _countBits counts the bit columns instead.
        /// </summary>
        private int _countBits=0;
        private int _bytesForBits=0;
        private int _cntBytes=0;      
        /// <summary>
        /// One double per bit byte, holding a value from 0 to 255; _defaultBitV is the packed copy
        /// of the defaults that Reset copies back.
        /// </summary>
        private double[] _BitV = null;
        private double[] _defaultBitV = null;

        /// <summary>
        /// Set when checkValidData rejects a row while a batch size is set.
        /// </summary>
        protected bool _isBatchError = false;

        /// <summary>
        /// Above zero, an invalid row is reported by return value instead of an exception.
        /// </summary>
        private int _batchSize = 0;

        /// <summary>
        /// Set when a bit column has a default, so SetBytesForBits packs the defaults.
        /// </summary>
        private bool _defaultBits = false;

        /// <summary>
        /// Byte length of a numeric or decimal column, indexed by precision; the table has 39
        /// entries, so the precision must be 0 to 38.
        /// </summary>
        private static int[] NUMERIC_PREC_TO_DATALEN = {
                    1, 2, 2, 3, 3, 4, 4, 4, 5, 5, 6, 6, 6, 7, 7, 8, 8, 9,
                    9, 9, 10, 10, 11, 11, 11, 12, 12, 13, 13, 14, 14, 14, 15, 15, 16, 16, 16, 17, 17
        };
       
        /// <summary>
        /// Maps destination column name to ordinal. Hashtable compares the strings exactly as they
        /// were given to InitFmtData.
        /// </summary>
        private Hashtable _Index = null;
        /// <summary>
        /// Allocates one empty AseBulkData per destination column; each one stays undescribed until
        /// InitFmtData fills it.
        /// </summary>
        internal AseBulkManager(AseCommand command, AseBulk bulk, int ColumnsCount, AseBulkCopyColumnMappingCollection columnMap, int BatchSize)
        {   
            _command = command;    
			_bulk = bulk;
            _map = columnMap;
            _ColumnsCount = ColumnsCount;            
            _batchSize = BatchSize;
            _TdsBulkData = new AseBulkData[ColumnsCount];         
            _Index = new Hashtable();
            for (int i = 0;i<ColumnsCount;i++)
            {                
                _TdsBulkData[i] = new AseBulkData();
            }
		}

        /// <summary>
        /// A column counts as fixed only when it is not nullable and its type is not one of the six
        /// variable or blob types. A nullable int, for example, goes to the variable area, where a
        /// null takes no bytes.
        /// </summary>
        private bool GetFixed( AseDbType cType, bool  isNull)
        {          
            bool var = false;
            bool blob = false;
            if(isNull)
            {
                var = true;             
            }
            switch(cType)
            {   
                case  AseDbType.Unitext:
                case  AseDbType.UniVarChar:
                case  AseDbType.Image:
                case  AseDbType.VarBinary:
                case  AseDbType.Text:
                case  AseDbType.VarChar:
                    blob = true;
                    break;  
            }
            if(var || blob)
            {
                return false;
               
            }
            return true;
        }

        /// <summary>
        /// Stores the three name parts and runs the insert bulk command at once. InitFmtData, which
        /// decides identity_insert, and InitBulkLoad must therefore come first.
        /// </summary>
        internal void InitCatalog(string schema, string catalog, string table)
        {
            _schemaName = schema;
            _catalogName= catalog;
            _tableName = table;
            ExecuteBulkInsert();
        }
        /// <summary>
        /// Must be APL or DOL; it picks the header size, the offset encoding and the sender.
        /// </summary>
        internal void SetLockSchema(int LockSchema)
        {   
            _LockScheme = LockSchema;
        }
        internal void  SetLastColumn(bool lastcolumn)
        {
            // Once set it stays set; passing false has no effect.
            if(lastcolumn)                
                _lastcolumn = true;
        }
        /// <summary>
        /// Must run once, after all InitFmtData calls. It turns the counted bit columns into whole
        /// bytes and adds them to the fixed area: 10 bit columns give 10/8 = 1, plus 1 for the
        /// remainder, so 2 bytes.
        /// </summary>
        internal void SetBytesForBits()
        {            
            if(_countBits > 0)
            {                          
                _bytesForBits = _countBits/8;
                if(((_countBits%8 )!= 0) ||(_bytesForBits==0))
                    _bytesForBits ++;
                _totalFixedLen += _bytesForBits;
                _BitV = new double[_bytesForBits];
                _countBits = 0;
                // Bit defaults could not be packed in InitFmtData because _BitV did not exist yet. A
                // bit column without a default packs 0.
                if (_defaultBits) 
                {
                    // Walks every Bit column in column order, the order SetBitData requires.
                    for (int i =0;i <_ColumnsCount;i++)
                    {
                        if (_TdsBulkData[i].cType == AseDbType.Bit)
                        {
                            SetBitData(_TdsBulkData[i].Data ?? false);
                        }
                    }
                    _defaultBits = false;
                    // Each row starts from the packed defaults, with the cursor at the first bit.
                    _countBits = 0;
                    _cntBytes = 0;
                }
                // Snapshot taken after the defaults are packed; Reset copies it back into _BitV
                // after each row.
                _defaultBitV = (double[])_BitV.Clone();
            } 		
        }
        /// <summary>
        /// Describes destination column i once. It records type, nullability, precision and scale,
        /// converts a textual default, sets the byte lengths and adds the column to the fixed size
        /// or the bit count. Ordinals at or past the column count are ignored, and a repeated
        /// column name makes Hashtable.Add throw ArgumentException.
        /// </summary>
        internal void InitFmtData(AseDbType type, bool isNull, bool isAutoincrement,long len, int Precision, int Scale, int i, string val, int DateTimeLen,string columnName)
        {            
            if(i >= _ColumnsCount)
            {
                return;            
            }
           
            _Index.Add(columnName, i);
            _TdsBulkData[i].columnName = columnName;
            _TdsBulkData[i].cType      = type;  
            _TdsBulkData[i].isNull     = isNull;              
            _TdsBulkData[i].Scale      = Scale;
            _TdsBulkData[i].Precision  = Precision;
            _TdsBulkData[i].isAutoincrement = isAutoincrement;
            // The identity flag is cleared on the column and raised for the table, so the load
            // runs with identity_insert on and identity values are sent as ordinary data.
            if (_TdsBulkData[i].isAutoincrement)
            {
                _TdsBulkData[i].isAutoincrement = false;
                _overrideAutoIncrement = true;
            }
            _TdsBulkData[i].fixedData  = GetFixed(type, isNull);
            if(val != null && val.Length != 0)
            {
                if(_TdsBulkData[i].cType == AseDbType.Bit)
                {
                    // Any default text containing '1' becomes true and anything else false, so
                    // "(1)" gives true and "0" gives false.
                    bool val_bool = val.Contains("1");
                    if (val_bool)
                    {
                        val = "true";
                    }
                    else if (!val_bool)
                    {
                        val = "false";
                    }
                    _defaultBits = true;
                }
                // Trim, strip one pair of surrounding single quotes, then trim again, so " 'ab ' "
                // becomes "ab".
                val = val.Trim();
                //check for quotes
                if ((val[0] == '\'') && 
                    (val[val.Length - 1] == '\''))
                {
                    //trim quotes
                    val = val.Remove(0, 1);
                    val = val.Remove(val.Length - 1, 1);
                }
                val = val.Trim();
                // Fixed defaults are padded to the column width: UniChar to len/2 characters
                // because each takes two bytes, Binary with NUL characters, Char with spaces. A
                // Char(5) default "ab", for example, becomes "ab" followed by three spaces.
                if(_TdsBulkData[i].fixedData)
                {           
                    // Pad the string to fixedlength
                    switch(_TdsBulkData[i].cType)
                    {   
                        case  AseDbType.UniChar:
                            val = val.PadRight(((int)len / 2));
                            break; 
                        case  AseDbType.Binary:
                            val = val.PadRight(((int)len), '\0');
                            break;
                        case  AseDbType.Char:
                            val = val.PadRight(((int)len));
                            break;
                    }
                }                
                // The converted default also seeds the current Data, and Reset restores Data from
                // it after each row.
                _TdsBulkData[i].defaultData = ConvertObject(val, _TdsBulkData[i].cType,Scale,Precision);
                _TdsBulkData[i].Data = _TdsBulkData[i].defaultData;
            }
            // len is the length sent for the value, and columnlen is the column size used for the
            // fixed area and for caps. Date, Time and SmallDateTime take 4 bytes, and numerics
            // take the table length for their precision.
            if(_TdsBulkData[i].cType == AseDbType.DateTime && DateTimeLen != 0)
            {
                _TdsBulkData[i].len =DateTimeLen;
                _TdsBulkData[i].columnlen= len;
            }            
            else if((_TdsBulkData[i].cType == AseDbType.Date)||(_TdsBulkData[i].cType == AseDbType.Time)||(_TdsBulkData[i].cType == AseDbType.SmallDateTime))
            {
                _TdsBulkData[i].len = _TdsBulkData[i].columnlen = 4;
            }            
            else if((_TdsBulkData[i].cType == AseDbType.Numeric) || (_TdsBulkData[i].cType == AseDbType.Decimal))
            {
                _TdsBulkData[i].len =_TdsBulkData[i].columnlen = NUMERIC_PREC_TO_DATALEN[Precision];         
            }            
            else
            {
                _TdsBulkData[i].len = len;
                _TdsBulkData[i].columnlen= len;
            }
            // Only fixed columns add to the fixed area; bit columns are only counted here and are
            // turned into bytes by SetBytesForBits.
            if(_TdsBulkData[i].fixedData)
            {  
                if(_TdsBulkData[i].cType != AseDbType.Bit)
                {
                    _totalFixedLen += _TdsBulkData[i].columnlen;
                }
                else
                {
                    _countBits++;
                }
            }
        }

        /// <summary>
        /// Appends one entry per 256-byte block boundary passed since the last call, each holding
        /// the number of variable columns seen so far (one more for the end-of-data entry). With
        /// _prev 0 and Icur 2, two entries are added and _prev becomes 2; an unchanged Icur adds
        /// nothing.
        /// </summary>
        private void AddArrayList(long Icur, bool eod)
        {
            if(Icur != _prev)
            {
                long diff = Icur - _prev;
                _prev = Icur;
                // The do-while appends at least one entry whenever Icur differs from _prev.
                do
                {
                    if(eod)
                    {
                        _ArrayForNumberOfVariableColumns.Add(_numberofVarcol+1);
                    }
                    else
                    {
                        _ArrayForNumberOfVariableColumns.Add(_numberofVarcol);
                    }
                    diff--;
                }while(diff > 0);
            }
        }

        /// <summary>
        /// Records an offset for text, image and unitext columns only: the full running position
        /// when eod is set and varlen is positive, otherwise the given total.
        /// </summary>
        private void AddArrText(int i,bool eod,long varlen, long total)
        {
            if((_TdsBulkData[i].cType == AseDbType.Image)||
                (_TdsBulkData[i].cType == AseDbType.Text)||
                (_TdsBulkData[i].cType == AseDbType.Unitext))
            {
                if(eod&& varlen>0)
                {
                    _ArrayOfTotalBytesForTextandImage.Add(_TotalBytesWritten);
                    return;
                }
                else
                {
                    _ArrayOfTotalBytesForTextandImage.Add(total);
                }
            }
        }

        /// <summary>
        /// Records the APL offset of the next variable column as its position within the current
        /// 256-byte block; block crossings are passed to AddArrayList. Position 600, for example,
        /// gives 600 % 256 = 88 with 2 blocks passed. The eod call records the end offset and
        /// clears _prev for the next row.
        /// </summary>
        private void SetOffsetAndImageOffsetAPL(int i, long varlen,bool eod)
        {
            long diff = _TotalBytesWritten/256;
            long add = 0;
            if(diff > 0)
            {
                add = _TotalBytesWritten%256;
            }
            else
            {
                add = _TotalBytesWritten;
            }
            _ArrayOffsetsForColumns.Add(add);
            if(!eod)
            {
                AddArrText(i,eod,varlen,add);
            }
            if((diff > 0)
                &&(_TotalBytesWritten != 256))
                AddArrayList(diff,eod);
            if(eod)
            {
                _prev = 0;
            }
        }

        /// <summary>
        /// Records the DOL offset of a variable column as the full running position, with 0x2000
        /// set when the column has no bytes: position 20 with varlen 0 gives 8212. Text, image and
        /// unitext columns with data also add that offset to the text list.
        /// </summary>
        private void SetOffsetAndImageOffsetDOL(int i, long varlen)
        {
            if(!_TdsBulkData[i].fixedData)
            {
                long total = _TotalBytesWritten;                
                if(varlen == 0)
                    total  = _TotalBytesWritten | 0x2000 ;
                _ArrayOffsetsForColumns.Add(total);                
                if((_TdsBulkData[i].cType == AseDbType.Image)||
                    (_TdsBulkData[i].cType == AseDbType.Text)||
                    (_TdsBulkData[i].cType == AseDbType.Unitext))
                {
                    if(varlen > 0)
                    {
                        _ArrayOfTotalBytesForTextandImage.Add(total);
                    }                   
                }
            }
        }

        /// <summary>
        /// Returns the bytes a variable column takes in the variable area and sets its len, the
        /// bytes actually sent. Nulls and fixed columns take 0. Character and binary values are
        /// capped at the column size, so a 12-byte string in a 10-byte column gives varlen and len
        /// 10. Text, image, unitext and all other types reserve columnlen.
        /// </summary>
        private long GetVarLen(int i, object Item)
        {          
            long varlen=0;
            if(Item.Equals(System.DBNull.Value) || (_TdsBulkData[i].fixedData))
            {
                return varlen;
            }
            switch(_TdsBulkData[i].cType)
            {   
                case  AseDbType.UniVarChar:                    
                case  AseDbType.UniChar:
                    if(Item is string)
                    { 
                        String cnvVal = (String) Item;
                        // Two bytes per character, capped at columnlen*2; columnlen 10 with 8
                        // characters gives 16.
                        varlen = cnvVal.Length * 2;
                        if (varlen > _TdsBulkData[i].columnlen*2)
                        {
                            varlen  = _TdsBulkData[i].len = _TdsBulkData[i].columnlen *2;
                        }
                        else
                        {
                            _TdsBulkData[i].len = varlen;
                        }
                    }
                    break;        
                case  AseDbType.Unitext:
                     if(Item is string)
                     { 
                         String cnvVal = (String) Item;
                         _TdsBulkData[i].len = cnvVal.Length*2;
                     }
                    varlen = _TdsBulkData[i].columnlen;
                    break;        
                case  AseDbType.Image:
                case  AseDbType.Text:
                    if(Item is char[])
                    {
                        char[] chb = (char[])Item;
                        _TdsBulkData[i].len = chb.Length;
                    }
                    else if(Item is string)
                    {
                        string str = (string)Item;
                        _TdsBulkData[i].len = str.Length;
                    }
                    else if(Item is byte[])
                    {
                        byte[] by = (byte[])Item;
                        _TdsBulkData[i].len = by.Length;
                    }
                    varlen = _TdsBulkData[i].columnlen;
                    break;                
                case AseDbType.VarBinary:
                case AseDbType.Binary:
                case AseDbType.Char:
                case AseDbType.VarChar: 
                    if(Item is char[])
                    {
                        char[] chVal = (char[])Item;
                        varlen = chVal.Length;
                        if (varlen > _TdsBulkData[i].columnlen)
                        {
                            varlen = _TdsBulkData[i].len = _TdsBulkData[i].columnlen;
                        }
                        else
                        {
                            _TdsBulkData[i].len = varlen;
                        }
                    }
                    else if(Item is string)
                    {
                        string str = (string)Item;
                        // Counts bytes under the output buffer's encoding, so a multibyte
                        // character counts fully against the column size.
                        varlen = _bulk._OutBfr._enc.GetByteCount(str);
                        if (varlen > _TdsBulkData[i].columnlen)
                        {
                            varlen = _TdsBulkData[i].len = _TdsBulkData[i].columnlen;
                        }
                        else if (varlen == 0)
                        {
                            // An empty string reserves 1 byte but sends len 0.
                            varlen = 1; //prevent ase from thinking this is a null
                            _TdsBulkData[i].len = 0;
                        }
                        else
                        {
                            _TdsBulkData[i].len = varlen;
                        }
                    }
                    else if(Item is byte[])
                    {
                        byte[] chVal = (byte[])Item;
                        varlen = chVal.Length;
                        if (varlen > _TdsBulkData[i].columnlen)
                        {
                            varlen = _TdsBulkData[i].len = _TdsBulkData[i].columnlen;
                        }
                        else
                        {
                            _TdsBulkData[i].len = varlen;
                        }
                    }
                    break;
                default:
                    varlen = _TdsBulkData[i].columnlen;
                    break;
             }
            return varlen;
        }
		/// <summary>
		/// Returns -1 for an unknown name, which InitBulkData treats as having no destination.
		/// </summary>
		private int FindOrdinal(string columnName)
        {
            if(_Index.ContainsKey(columnName))
            {
                return (int)_Index[columnName];
            }                
            return -1;
        }

        /// <summary>
        /// A mapping found in the collection resolves to its destination ordinal, or to the ordinal
        /// of its destination name when that ordinal is -1. Otherwise the source column name is
        /// looked up among the destination names. A result of -1 means the value is dropped.
        /// </summary>
        private int GetIndex(AseBulkCopyColumnMapping colMap)
		{             
            int index = _map.IndexOf(colMap);           
            AseBulkCopyColumnMapping colMpng = null;
            if (index != -1)
            {
                colMpng = _map[index];

                string DestColName = colMpng.DestinationColumn;

                int DestinationIndex = colMpng.DestinationOrdinal;

                if (DestinationIndex == -1)
                {
                    // If we specify the column order, mapping by column names will be
                    // determined by the destination order
                    DestinationIndex = FindOrdinal(DestColName);
                }

                return DestinationIndex;
            }
            return FindOrdinal(colMap.SourceColumn);
        }

        /// <summary>
        /// Advances the running position by the columnlen of every fixed column.
        /// </summary>
        private void SetFixedData()
        { 
            for (int i = 0; i < _ColumnsCount; i++)
            { 
                if (_TdsBulkData[i].fixedData)
                {
                   _TotalBytesWritten += (_TdsBulkData[i].columnlen);
                }
            } 
        }

        /// <summary>
        /// Lays out the variable area in column order. Each variable column records its offset
        /// before its length is added, so the offset marks where its data begins. For APL, a final
        /// end-of-data offset marks the end of the last column. With _lastcolumn set, a null raises
        /// _endnulls and any value resets it, so the values value, null, null leave 2.
        /// </summary>
        private void  SetVarData()
        { 
            long varlen= 0 ;
            object value = null;
            for (int i = 0; i < _ColumnsCount; i++)
            {                 
                if (!_TdsBulkData[i].fixedData)
                {
                    _numberofVarcol++;
                    value = _TdsBulkData[i].Data;
                    if (value == System.DBNull.Value || value == null)
                    {
                        if(_lastcolumn)
                        {
                            _endnulls++;
                        }                        
                    }
                    else
                    {
                        if(_lastcolumn)
                        {
                            _endnulls = 0;
                        }
                        varlen = GetVarLen(i, value);
                    }
                    if(_LockScheme == DOL)
                    {
                        SetOffsetAndImageOffsetDOL(i,varlen);
                    }
                    else
                    {
                        SetOffsetAndImageOffsetAPL(i,varlen,false);
                    }                    
                    _totalVarLen += varlen;
                    _TotalBytesWritten += varlen;
                    // varlen is cleared between columns so that a null, which skips GetVarLen,
                    // records 0. Only the last column's length stays in varlen for the final APL
                    // call.
                    if(i < _ColumnsCount-1)
                    {
                        varlen = 0;
                    }

                }
            }
            if((_LockScheme == APL)&&(_numberofVarcol > 0))
            {
                SetOffsetAndImageOffsetAPL(0,varlen,true);
            }
        }

        /// <summary>
        /// Packs one bit column into _BitV, low bit first, eight columns per byte. For example, a
        /// true third bit sets 4 in its byte, in place of the default packed there. Bits past
        /// _bytesForBits are counted but not stored.
        /// Bit columns must be set in column order.
        /// </summary>
        private void SetBitData(object val)
        {
            int data = 0;
            // val must be a boxed bool; the unboxing cast throws InvalidCastException for anything
            // else.
            bool b = (bool)(val);
            if (b)
            {
                data = 1;
            }

            if((_BitV != null) &&
               (_cntBytes<_bytesForBits))
            {
                // Adds (new bit - current bit) * 2^bit, which sets the bit to the new value
                // whatever default was packed there. Clearing bit 2 of byte 5, for example, gives
                // 5 + (0 - 1) * 4 = 1.
                _BitV[_cntBytes] += ((data - (((int)_BitV[_cntBytes] >> _countBits) & 1)) * (Math.Pow(2, _countBits)));
            }
            _countBits ++;
            if(_countBits > 7)
            {
                _countBits =0;
                _cntBytes++;
            }
        }


        /// <summary>
        /// Stores one mapped value into column i's Data, converting numerics to MTNumeric with the
        /// column's precision and scale and routing bits into _BitV. A DBNull for a column that has
        /// a default is ignored unless overriding is on, leaving the default that Reset put there.
        /// </summary>
        private void SetData(int i, object val)
        {
            if ((_TdsBulkData[i].cType == AseDbType.Numeric) || (_TdsBulkData[i].cType == AseDbType.Decimal) || (_TdsBulkData[i].cType == AseDbType.Money) || (_TdsBulkData[i].cType == AseDbType.SmallMoney))
            {
                if (val is AseDecimal)
                {
                    AseDecimal ase;
                    if (_overrideNullValue == false && val == System.DBNull.Value && _TdsBulkData[i].defaultData != null) 
                    {
                        ase = (AseDecimal)_TdsBulkData[i].defaultData;
                    }
                    else
                    {
                        ase = (AseDecimal)val;
                    }
                    _TdsBulkData[i].Data = new MTNumeric(ase, _TdsBulkData[i].Precision, _TdsBulkData[i].Scale);
                }
                else
                {
                    if (_overrideNullValue == false && val == System.DBNull.Value && _TdsBulkData[i].defaultData != null)
                    {
                        //use default from column.
                        return;
                    }
                    // DBNull.Value.ToString() is an empty string, so a DBNull that reaches this
                    // point also clears Data.
                    if (val == null || val.ToString().Equals(""))
                    {
                        _TdsBulkData[i].Data = null;
                        return;
                    }
                    // A value of another type was converted to MTNumeric by ConvertObject already.
                    MTNumeric mt = val is MTNumeric ? (MTNumeric)val : new MTNumeric((decimal)val, _TdsBulkData[i].Precision, _TdsBulkData[i].Scale, _TdsBulkData[i].cType);
                    _TdsBulkData[i].Data = mt;
                }
            }
            else if (_TdsBulkData[i].cType == AseDbType.Bit)
            {
                SetBitData(val);
            }
            else
            {
                if (_overrideNullValue == false && val == System.DBNull.Value && _TdsBulkData[i].defaultData != null)
                {
                    //use default from column.
                    return;
                }
                _TdsBulkData[i].Data = val;
            }
        }

        /// <summary>
        /// Converts a value with invariant culture to the CLR type used for the column type. Null
        /// and DBNull pass through, non-IConvertible values throw InvalidCastException, and
        /// unlisted column types throw AseException. Binary values become the bytes of their string
        /// form in the output buffer's encoding, or null when no encoding is available; numeric
        /// types become MTNumeric.
        /// </summary>
        private Object ConvertObject(Object o, AseDbType type, int scale, int precision)
        {
            if (o == System.DBNull.Value || o == null )
            {
                return o;
            }
            IConvertible cnvObj = o as IConvertible;
            Object obj = null;
            if (cnvObj == null)
                throw new InvalidCastException("Cannot convert value");          
            switch (type)
            {
                case AseDbType.VarBinary:
                case AseDbType.Binary:
                    {
                        string str =  cnvObj.ToString(NumberFormatInfo.InvariantInfo);
                        if((_bulk != null)&&(_bulk._OutBfr != null)&&(_bulk._OutBfr._enc != null))
                        {
                            byte[] b= _bulk._OutBfr._enc.GetBytes(str);
                            obj = (Object)b;
                        }
                        break;
                    }
                case AseDbType.Bit:
                    {
                        bool b = cnvObj.ToBoolean(NumberFormatInfo.InvariantInfo);
                        obj = (Object)b;
                        break;
                    }
                 case AseDbType.TinyInt:
                    {
                        byte dwb = cnvObj.ToByte(NumberFormatInfo.InvariantInfo);
                        obj = (Object)dwb;
                        break;
                    }
                case AseDbType.SmallInt:
                    {
                        Int16 dwb = cnvObj.ToInt16(NumberFormatInfo.InvariantInfo);
                        obj = (Object)dwb;
                        break;
                    }
                case AseDbType.Integer:
                    {
                        Int32 dwb = cnvObj.ToInt32(NumberFormatInfo.InvariantInfo);
                        obj = (Object)dwb;
                        break;
                    }
                case AseDbType.BigInt:
                    {
                        Int64 dwb = cnvObj.ToInt64(NumberFormatInfo.InvariantInfo);
                        obj = (Object)dwb;
                        break;
                    }              
                case AseDbType.UnsignedSmallInt:
                    {
                        UInt16 dwb = cnvObj.ToUInt16(NumberFormatInfo.InvariantInfo);
                        obj = (Object)dwb;
                        break;
                    }
                case AseDbType.UnsignedInt:
                    {
                        UInt32 dwb = cnvObj.ToUInt32(NumberFormatInfo.InvariantInfo);
                        obj = (Object)dwb;
                        break;
                    }
                case AseDbType.UnsignedBigInt:
                    {
                        UInt64 dwb = cnvObj.ToUInt64(NumberFormatInfo.InvariantInfo);
                        obj = (Object)dwb;
                        break;
                    }
                case AseDbType.Real:
                    {
                        Single f = cnvObj.ToSingle(NumberFormatInfo.InvariantInfo);
                        obj = (Object)f;
                        break;
                    }
                case AseDbType.Double:
                    {
                        Double d = cnvObj.ToDouble(NumberFormatInfo.InvariantInfo);
                        obj = (Object)d;
                        break;
                    }
                case AseDbType.Unitext:
                case AseDbType.UniVarChar:
                case AseDbType.UniChar:
                case AseDbType.Text:
                case AseDbType.Char:
                case AseDbType.VarChar:
                    {
                        string s = cnvObj.ToString(NumberFormatInfo.InvariantInfo);
                        obj = (Object)s;
                        break;
                    }
                case AseDbType.SmallDateTime:
                case AseDbType.Date:
                case AseDbType.Time:
                case AseDbType.DateTime:
                    {
                        DateTime dt = cnvObj.ToDateTime(DateTimeFormatInfo.InvariantInfo);
                        obj = (Object)dt;
                        break;
                    }
                case AseDbType.SmallMoney:
                case AseDbType.Money:
                case AseDbType.Numeric:
                case AseDbType.Decimal:
                    {
                        Decimal dec = cnvObj.ToDecimal(NumberFormatInfo.InvariantInfo);
                        MTNumeric tdsnum = new MTNumeric(dec, precision, scale, type);
                        obj = tdsnum;
                        break;
                    }
                default:
                    throw new AseException(DriverMsgNumber.ERR_DATATYPE_INFO);
            }           
      
            return obj;
        }
           
        /// <summary>
        /// True when the CLR type is not the native match for the column type, so InitBulkData
        /// converts the value; an Int32 going into a SmallInt column, for example, is converted. A
        /// string for a Text or Unitext column also goes through conversion. Any CLR type not
        /// listed throws AseException.
        /// </summary>
        private bool IsWrongType(Type type, AseDbType dbtype)
        {
            bool b = false;
            switch(type.FullName)
            {
                case "System.Int16":
                    if(dbtype != AseDbType.SmallInt )
                    {
                        b = true;
                    }                    
                    break;
                case "System.Int32":
					if(dbtype != AseDbType.Integer)
                    {
                        b = true;
                    }
					break;
                case "System.Int64":
					if(dbtype != AseDbType.BigInt)
                    {
                        b = true;
                    }
					break;
                case "System.Decimal":
					if(dbtype != AseDbType.Money &&
                        dbtype != AseDbType.SmallMoney &&
                        dbtype != AseDbType.Numeric &&
						dbtype != AseDbType.Decimal)					
                    {
                        b = true;
                    }
					 break;
                case "Sybase.Data.AseClient.AseDecimal":
                    if (dbtype != AseDbType.Numeric &&
						dbtype != AseDbType.Decimal)					
                    {
                        b = true;
                    }
                    break;
                case "System.DateTime":
					if(dbtype != AseDbType.Date &&
						dbtype != AseDbType.Time &&
						dbtype != AseDbType.SmallDateTime &&
                        dbtype != AseDbType.DateTime)
                    {
                        b = true;
                    }
					 break;
                case "System.String":
					if(dbtype != AseDbType.VarChar &&
						dbtype != AseDbType.Char &&
                        dbtype != AseDbType.UniVarChar &&
						dbtype != AseDbType.UniChar)                       
                    {
                        b = true;
                    }
					 break;
                case "System.Byte[]":
					if(dbtype != AseDbType.Binary &&
						dbtype != AseDbType.VarBinary &&
						dbtype != AseDbType.Image)                       
                    {
                        b = true;
                    }
					 break;
                case "System.Byte":
					if(dbtype != AseDbType.TinyInt)
                    {
                        b = true;
                    }
					 break;
				case "System.UInt64":
					if(dbtype != AseDbType.UnsignedBigInt )
                    {
                        b = true;
                    }
                    break;
                case "System.UInt16":
					if(dbtype != AseDbType.UnsignedSmallInt )
                    {
                        b = true;
                    }
                    break;
                case "System.UInt32":
					if(dbtype != AseDbType.UnsignedInt )
                    {
                        b = true;
                    }
                    break;
                case "System.Double":
					if(dbtype != AseDbType.Double)
                    {
                        b = true;
                    }
                     break;
                case "System.Single":
					if(dbtype != AseDbType.Real)
                    {
                        b = true;
                    }
                    break;               
				case "System.Boolean":
					if(dbtype != AseDbType.Bit)
                    {
                        b = true;
                    }
					 break;
                default:
                    throw new AseException(DriverMsgNumber.ERR_DATATYPE_INFO);   
            }
            return b;
        }
        /// <summary>
        /// Fills the current row. It sets the running position to the header size and places each
        /// source value at its destination ordinal, found through the mappings when any exist and
        /// by position otherwise. It converts mismatched types, then lays out the fixed and
        /// variable areas. A null value, or one with no destination, leaves the column at its
        /// default.
        /// </summary>
        private void InitBulkData(object[] Itemarray,AseBulkCopyColumnMapping[] colMaps,Type[] types)
        {
            object val = null;
            int index = 0;
            if (_LockScheme == APL)
            {
                _TotalBytesWritten = 4;//header size
            }
            else
            {
                _TotalBytesWritten = 8;//header size
            }
            for (int i = 0; i < colMaps.Length; i++)
            {
                if(_map.Count != 0)
                {               
                    index = GetIndex(colMaps[i]);               
                }
                else
                {
                    index = i;
                }
                if(index >= 0 && index< _ColumnsCount)
                { 
                    if(IsWrongType(types[i],_TdsBulkData[index].cType))
                    {
                        val= ConvertObject(Itemarray[i],_TdsBulkData[index].cType,_TdsBulkData[index].Scale,_TdsBulkData[index].Precision);
                    }
                    else
                    {
                        val = Itemarray[i];
                    }
                }
                if(val != null && index >= 0 && index < _ColumnsCount)
                {                    
                    SetData(index, val);
                }                
            }
            // The fixed area follows the header, so with DOL and 12 fixed bytes the first variable
            // column starts at 8 + 12 = 20.
            _TotalBytesWritten += _totalFixedLen;
            SetVarData();
        } 
        /// <summary>
        /// Builds and runs the statement that opens the load. For table t in catalog d and schema s
        /// with arrayinsert, this is " insert bulk d.s.t with nodescribe , arrayinsert", prefixed
        /// by identity_insert on when an identity column exists. Server errors are rethrown as a
        /// new AseException that keeps the original as its inner exception.
        /// </summary>
        private void ExecuteBulkInsert()
        { 
            string cmdtext = "";
            if(_overrideAutoIncrement)
            {
                cmdtext += "set identity_insert "+_catalogName+"."+_schemaName+"."+_tableName+" on ";
            }
            cmdtext += " insert bulk ";
            cmdtext += _catalogName;
            cmdtext += "."+_schemaName;
            cmdtext += "."+_tableName;
            cmdtext += " with nodescribe";
            if(_BulkLoad == BULK)
            {
                cmdtext += " , arrayinsert";
            }
            _command.CommandText = cmdtext;
            _command.CommandType = CommandType.Text;
            try
            {
                _command.ExecuteNonQuery();                
            }
            catch(AseException e)
            {
                throw new AseException(e.Message, e);
            }  
        }

        /// <summary>
        /// Takes effect only if set before InitCatalog builds the command; any value other than
        /// BULK drops arrayinsert.
        /// </summary>
        internal void InitBulkLoad(int BulkLoad)
        {
            _BulkLoad = BulkLoad;
        }     
     
        /// <summary>
        /// Runs after every row, even a failed one. Data and the bit bytes return to the column
        /// defaults, so columns that the next row leaves unset take their default values.
        /// </summary>
        private void Reset()
        {
            _TotalBytesWritten = 0;
            _totalVarLen = 0;
            _numberofVarcol = 0;
            _prev = 0;
            _ArrayForNumberOfVariableColumns.Clear();
            _ArrayOfTotalBytesForTextandImage.Clear();
            _ArrayOffsetsForColumns.Clear();  
            _endnulls = 0;
            // Restores the bits from the snapshot; with no bit columns _bytesForBits is 0 and
            // neither array is touched.
            for (int i =0;i<_bytesForBits;i++)
            {
                _BitV[i] = _defaultBitV[i];
            }
            _countBits = 0;
            _cntBytes =0;
            for (int i =0;i<_TdsBulkData.Length;i++)
            {
                _TdsBulkData[i].Data = _TdsBulkData[i].defaultData;
            }
        }

        #region Public Methods   

        /// <summary>
        /// Checks if input is valid
        /// </summary>
        internal bool checkValidData()
        {            
            // Rejects a row in which a non-bit column has no value but is not nullable: either a
            // fixed column, which is non-nullable by construction, or a variable column described
            // as not null. With a batch size set, the row is flagged in _isBatchError and false is
            // returned; otherwise AseException is thrown. Bit columns are skipped because their
            // values live in _BitV.
            for (int i = 0; i< _ColumnsCount;i++)
            {
	               
                if (_TdsBulkData[i].cType != AseDbType.Bit)
                {                    
                    if (_TdsBulkData[i].Data == null || _TdsBulkData[i].Data == DBNull.Value)
                    {
                        // Do not allow null values in not null cols, except for identity cols
                        if (_TdsBulkData[i].fixedData && (!_TdsBulkData[i].isAutoincrement))
                        {
                            if(_batchSize > 0)
                            {
                                _isBatchError = true;
                                return false;
                            }
                            throw new AseException(DriverMsgNumber.ERR_NULL_NOT_ALLOWED_IN_NOTNULL_BCP);
                        }

                        if (!_TdsBulkData[i].fixedData && (!_TdsBulkData[i].isNull))
                        {
                            if(_batchSize > 0)
                            {
                                _isBatchError = true;
                                return false;
                            }
                            throw new AseException(DriverMsgNumber.ERR_NULL_NOT_ALLOWED_IN_NOTNULL_BCP);
                        }		   
                    }		
                }
            }
            return true;
        }

        /// <summary>
        /// Builds, checks and sends one row. It returns the sender's result after CheckResult, or
        /// -1 without sending when a batched row fails the check. Reset runs in every case,
        /// including the -1 return and exceptions.
        /// </summary>
        internal int PrepareSendBulk(object[] arrayValues, AseBulkCopyColumnMapping[] colMaps, Type[] types)
        {           
            int result = 0;
            int varColCountDOL=0;
            try
            {   
                InitBulkData(arrayValues,colMaps,types);
                // Trailing null variable columns are left out of the DOL count, so 5 variable
                // columns ending in 2 nulls give 3.
                if (_lastcolumn)
                {
                    varColCountDOL = _numberofVarcol - _endnulls;
                }
                if(!checkValidData())
                {
                    return -1;
                }
                if(_LockScheme == APL)
                {
                    result = _bulk.SendAPL(_TdsBulkData, _ColumnsCount, _totalFixedLen, _numberofVarcol,_endnulls,_totalVarLen,_ArrayForNumberOfVariableColumns,_ArrayOffsetsForColumns,_ArrayOfTotalBytesForTextandImage,_BitV,_bytesForBits);
                }
                else
                {
                    result = _bulk.SendDOL(_TdsBulkData, _ColumnsCount, _totalFixedLen,varColCountDOL ,_totalVarLen,_endnulls,_ArrayOffsetsForColumns,_ArrayOfTotalBytesForTextandImage,_BitV,_bytesForBits);
                }
            }
            catch (AseException ae)
            {
                // For the not-null failure the load is ended with Done(false). Any other failure
                // first writes a zero short to the output buffer and calls Done(true). The
                // exception is always rethrown.
                if (ae.Message.Contains("Bulk insert failed. Null value is not allowed in not null column"))
                {
                    _bulk.Done(false);
                }
                else
                {
                    _bulk._OutBfr.WriteShort(0);
                    _bulk.Done(true);
                }
                throw;
            }
            catch (Exception)
            {
                _bulk._OutBfr.WriteShort(0);
                _bulk.Done(true);
                throw;
            }
            finally
            {
                Reset();
            }
            // Reached only after a send; the -1 return path skips this check.
            _command.CheckResult(result);            
            return result;
        }
    
        /// <summary>
        /// Ends the load after the last row and checks each native result. It then turns
        /// identity_insert off if InitCatalog turned it on; a failure there becomes an
        /// internal-error AseException.
        /// </summary>
        internal int Done()
        {
            int rc = 0;
            rc = _bulk.Done(true);
            _command.CheckResult(rc);

            // Native side has received EOT so it would send transaction finish like ALLOC TXT
            // when CMD_API_bcp_done in CMD_SendBCPData is called so we need to handle those
            // to generate correct SSL on client. Otherwise MT will expect CMD_CompleteCommand 
            // (EOT2) before below calling is executed so exception will be thrown out. 
            rc = Unmanaged.CMD_SetHasStreamEnd(_command.CommandHandle, false);

            _command.CheckResult(rc);            
            if (_overrideAutoIncrement)
            {
                string cmdtext = "set identity_insert "+_catalogName+"."+_schemaName+"."+_tableName+" off "; 
                _command.CommandText = cmdtext;
                _command.CommandType = CommandType.Text;
                try
                {
                    _command.ExecuteNonQuery();                
                }
                catch(AseException)
                {
                    throw new AseException(DriverMsgNumber.ERR_INTERNAL_ERROR);
                }  
            }
            return rc;
        }

        /// <summary>
        /// When true, DBNull values overwrite column defaults instead of leaving them in place.
        /// </summary>
        internal void setOverrideNullValue(bool b)
        {
            _overrideNullValue = b;
        }
        #endregion

        #region IDisposable Members

        public void Dispose()
        {
        }

        #endregion

        ~AseBulkManager()
        {
        }
    }


}
