/*
 * Builds INSERT, UPDATE and DELETE commands for an AseDataAdapter whose SelectCommand reads from
 * one base table, and fills a stored procedure command's parameters from the server catalog. Each
 * Get*Command call loads the select's schema table once through GetSchema, checks that there is
 * one base table with distinct column names, then walks the schema rows, adding a
 * GenerateParameter parameter for each writable column. The WHERE clauses use key columns that
 * SchemaContainsKey finds from identity flags or from sp_special_columns. The schema, key list and
 * built commands are cached in fields until RefreshSchema or Init clears them.
 */
using Sybase.Data.AseClient;
using System.Data.Common;
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Text;
using System.Reflection;

namespace Sybase.Data.AseClient1
{
	/// <summary>
	/// Wraps the public Sybase.Data.AseClient.AseCommandBuilder given to the constructor; that
	/// wrapper, not this object, is what gets installed on the adapter.
	/// </summary>
	sealed internal class AseCommandBuilder: Component, IDisposable
	{
		/// <summary>
		/// Adapter whose SelectCommand supplies the schema, connection and transaction for every
		/// generated command.
		/// </summary>
		private AseDataAdapter _adapter;
		/// <summary>
		/// Public builder this instance serves; assigned to the adapter's CommandBuilder so the two
		/// stay linked.
		/// </summary>
		private Sybase.Data.AseClient.AseCommandBuilder ThisCommandBuilder;
		private	string _quotePrefix;
		private string _quoteSuffix;
		/// <summary>
		/// When true, GenerateWhereClause matches on every column rather than only the key columns.
		/// </summary>
		private bool _pessimisticUpdate;
		/// <summary>
		/// Schema table from a SchemaOnly read of the SelectCommand; null means it has not been
		/// loaded yet.
		/// </summary>
		private DataTable _schema;
		/// <summary>
		/// Schema row indexes of key columns; null means not yet looked up, and an empty list
		/// records that no key was found.
		/// </summary>
		private ArrayList _keyColumns;
		/// <summary>
		/// Cached generated commands, each built on first request and reused until RefreshSchema
		/// sets them to null.
		/// </summary>
		private Sybase.Data.AseClient.AseCommand _insertCmd;
		private Sybase.Data.AseClient.AseCommand _deleteCmd;
		private Sybase.Data.AseClient.AseCommand _updateCmd;
		private	bool _disposed;

		internal void SetDataAdapter (AseDataAdapter adapter)
		{
			DataAdapter = adapter;
		}

		public AseCommandBuilder (Sybase.Data.AseClient.AseCommandBuilder commandBuilder)
		{
			ThisCommandBuilder = commandBuilder;
			// Init runs after ThisCommandBuilder is set, because the DataAdapter setter it calls
			// reads that field.
			Init();
		}

		#region Dispose

		protected override void Dispose (bool disposing) 
		{
			if (!_disposed) 
			{
				try 
				{
					if (disposing) 
					{
						// Init detaches the adapter and drops the cached schema, keys and
						// commands.
						Init();
					}
					_disposed = true;
				}
				finally 
				{
					base.Dispose(disposing);
				}
			}
		}

		#endregion

		#region Public Methods

		//
		// Class Initialization
		//
		private void Init() 
		{
			_quotePrefix = "";
			_quoteSuffix ="";
			DataAdapter = null;
			_keyColumns = null;
			// DataAdapter is set before RefreshSchema here, and _keyColumns is cleared only in
			// this method.
			RefreshSchema();
		}

		public AseDataAdapter DataAdapter 
		{
			get 
			{
				return _adapter;
			}
			set 
			{
				// Unlinks the previous adapter from its builder before switching, so an old
				// adapter does not keep a builder that no longer serves it.
				if (_adapter != null) 
				{
					_adapter.CommandBuilder = null;
				}
				
				// A different adapter means a different select, so the cached schema and commands
				// are discarded.
				if (_adapter != value) 
				{
					RefreshSchema();
				}
				
				_adapter = value;
				// Links the new adapter to the public builder only when it is not already linked
				// to it.
				if (_adapter != null && _adapter.CommandBuilder != ThisCommandBuilder) 
				{
					_adapter.CommandBuilder = ThisCommandBuilder;
				}
			}
		}

		public string QuotePrefix 
		{
			get 
			{
				return _quotePrefix;
			}
			set 
			{
				// Null is stored as an empty string so the String.Format calls that wrap names
				// never have to test for null.
				if (value == null) 
				{
					_quotePrefix = "";
					return;
				}
				_quotePrefix = value;
			}
		}

		public string QuoteSuffix 
		{
			get 
			{
				return _quoteSuffix;
			}

			set 
			{
				if (value == null) 
				{
					_quoteSuffix = "";
					return;
				}
				_quoteSuffix = value;
			}
		}

		public bool PessimisticUpdate 
		{
			get 
			{
				return _pessimisticUpdate;
			}
			set 
			{
				_pessimisticUpdate = value;
			}
		}

		public Sybase.Data.AseClient.AseCommand GetInsertCommand () 
		{
			// Returns the cached command without rereading the schema; call RefreshSchema after
			// changing the select.
			if (_insertCmd != null) 
			{
				return _insertCmd;
			}
			GetSchema();
			CheckBaseTable();
			CheckColumnName();
			_insertCmd = new Sybase.Data.AseClient.AseCommand();
			_insertCmd.UpdatedRowSource = UpdateRowSource.None;
			int parmssofar = 0;
			string colname;
			StringBuilder sbinsert = new StringBuilder();
			string tablename = GetBaseTableName();
			string catalogname = GetBaseCatalogName();
			string fulltablename = null;
			// When the columns' catalog differs from the connection's current database, the table
			// is named as catalog..table. For example, catalog "sales" with current database
			// "master" gives "sales..orders".
			string cndatabase = _adapter.SelectCommand.Connection.Database;
			if( catalogname != null && catalogname.CompareTo( cndatabase ) != 0 )
				fulltablename = catalogname + ".." + tablename;
			else fulltablename = tablename;

			sbinsert.Append( String.Format("INSERT INTO {0}{1}{2}( ", QuotePrefix, 
				fulltablename, 
				QuoteSuffix ) );
			
			for (int i = 0 ; i < _schema.Rows.Count ; i++) 
			{
				colname = GetColumnName(i);
				// Read-only columns and columns without a base table (such as computed
				// expressions) are left out of the column list.
				if (!IsReadOnly(i) && GetBaseTableName(i).Length > 0) 
				{
					//skip colboundaries for 2nd...c 
					if (parmssofar > 0)
					{
						sbinsert.Append(", ");
					}
					sbinsert.Append (String.Format("{0}{1}{2}", QuotePrefix, colname, QuoteSuffix));
					// Parameters are numbered from the collection size, so for the columns name
					// and age the text becomes "INSERT INTO t( name, age ) VALUES( @p1, @p2 )".
					_insertCmd.Parameters.Add(GenerateParameter(i, DataRowVersion.Current, _insertCmd.Parameters.Count));
					parmssofar++;
				}
			}

			// When every column is read-only or computed, nothing can be inserted, so the method
			// throws before building a VALUES list.
			if (parmssofar < 1) 
			{
				throw new InvalidOperationException("No modifiable column");
			}
			sbinsert.Append(" ) VALUES( ");
			for (int i = 0 ; i < parmssofar ; i++) 
			{
				if (i > 0) 
				{
					sbinsert.Append(", ");
				}
				sbinsert.Append (_insertCmd.Parameters[i].ParameterName);
			}
			sbinsert.Append(" )");
			_insertCmd.CommandText = sbinsert.ToString();
			_insertCmd.Connection = DataAdapter.SelectCommand.Connection;
			// Insert and delete take the connection's Transaction whatever the connection's state;
			// only the update command checks for a closed connection.
			_insertCmd.Transaction = DataAdapter.SelectCommand.Connection.Transaction;
			return _insertCmd;
		}

		public Sybase.Data.AseClient.AseCommand GetDeleteCommand () 
		{
			if (_deleteCmd != null) 
			{
				return _deleteCmd;
			}
			GetSchema();

			CheckBaseTable();
			CheckColumnName();
			// Delete needs a key or the WHERE clause would be empty; this throws
			// MissingPrimaryKeyException when SchemaContainsKey finds none.
			CheckKeyColumn("DeleteCommand");

			_deleteCmd = new Sybase.Data.AseClient.AseCommand();
			_deleteCmd.UpdatedRowSource = UpdateRowSource.None;
			StringBuilder sbdelete = new StringBuilder();

			string tablename = GetBaseTableName();
			string catalogname = GetBaseCatalogName();
			string fulltablename = null;

			string cndatabase = DataAdapter.SelectCommand.Connection.Database;
			if( catalogname != null && catalogname.CompareTo( cndatabase ) != 0 )
				fulltablename = catalogname + ".." + tablename;
			else fulltablename = tablename;

			sbdelete.Append( String.Format("DELETE FROM {0}{1}{2} WHERE ", QuotePrefix, fulltablename, QuoteSuffix) );
			// GenerateWhereClause adds Original-version parameters to _deleteCmd, numbered from
			// @p1 because the command has no other parameters.
			sbdelete.Append( GenerateWhereClause(_deleteCmd) );

			_deleteCmd.CommandText = sbdelete.ToString();
			_deleteCmd.Connection = DataAdapter.SelectCommand.Connection;
			_deleteCmd.Transaction = DataAdapter.SelectCommand.Connection.Transaction;

			return _deleteCmd;
		}

		public Sybase.Data.AseClient.AseCommand GetUpdateCommand() 
		{
			if (_updateCmd != null) 
			{
				return _updateCmd;
			}

			// Generate the schema table.
			GetSchema();

			CheckBaseTable();
			CheckColumnName();
			CheckKeyColumn("UpdateCommand");

			// Generate the update command.
			_updateCmd = new Sybase.Data.AseClient.AseCommand();
			_updateCmd.UpdatedRowSource = UpdateRowSource.None;
			int parmssofar = 0;
			string colname;

			StringBuilder sbupdate = new StringBuilder();

			string tablename = GetBaseTableName();
			string catalogname = GetBaseCatalogName();
			string fulltablename = null;

			string cndatabase = DataAdapter.SelectCommand.Connection.Database;
			if( catalogname != null && catalogname.CompareTo( cndatabase ) != 0 )
				fulltablename = catalogname + ".." + tablename;
			else fulltablename = tablename;

			sbupdate.Append( String.Format("UPDATE {0}{1}{2} SET ", QuotePrefix, fulltablename, QuoteSuffix ) );
			
			for (int i = 0 ; i < _schema.Rows.Count ; i++) 
			{
				colname = GetColumnName(i);
				if (!IsReadOnly(i) && GetBaseTableName(i).Length > 0) 
				{
					if (parmssofar > 0) sbupdate.Append(", ");
					// SET parameters come first, so the WHERE parameters continue the numbering.
					// With writable name and age and key id the text becomes "UPDATE t SET name =
					// @p1, age = @p2 WHERE ( id = @p3 )".
					AseParameter parm = _updateCmd.Parameters.Add(GenerateParameter(i, DataRowVersion.Current, _updateCmd.Parameters.Count));
					sbupdate.Append(String.Format("{0}{1}{2} = {3}", QuotePrefix, colname, QuoteSuffix, parm.ParameterName));
					parmssofar++;
				}
			}

			if (parmssofar < 1) 
			{
				throw new InvalidOperationException("No modifiable column");
			}
			sbupdate.Append(" WHERE ");
			// The SET parameters read Current row values and the WHERE parameters read Original
			// values, so a row whose key changed is still found by its old key.
			sbupdate.Append(GenerateWhereClause(_updateCmd));

			_updateCmd.CommandText = sbupdate.ToString();
			_updateCmd.Connection = DataAdapter.SelectCommand.Connection;

			// set transaction
			if (DataAdapter.SelectCommand.Connection.State == ConnectionState.Closed)
			{
				_updateCmd.Transaction = null;
			}
			else
			{
				_updateCmd.Transaction = DataAdapter.SelectCommand.Connection.Transaction;
			}

			return _updateCmd;
		}

		/// <summary>
		/// Fills cmd.Parameters from sp_sproc_columns output, one parameter per result row; the
		/// connection must already be open.
		/// </summary>
		public static void DeriveParameters(Sybase.Data.AseClient.AseCommand cmd) 
		{
			if (cmd.CommandType != CommandType.StoredProcedure) 
			{
				throw new InvalidOperationException("Invalid AseCommand.CommandType. Only CommandType.StoredProcedure is supported");
			}
			if (cmd.Connection == null) 
			{
				throw new InvalidOperationException("Invalid AseCommnad.Connection");
			}
			if (cmd.CommandText.Length == 0) 
			{
				throw new InvalidOperationException("Invalid AseCommand.CommandText");
			}
			if (cmd.Connection.State != ConnectionState.Open) 
			{
				throw new InvalidOperationException("Invalid AseCommand.Connection.ConnectionState");
			}

			// Clear parameter collection
			cmd.Parameters.Clear();

			string sprocedure = "sp_sproc_columns";
			string spname = cmd.CommandText;
			string spserver = "";
			string spdb = "";
			string spowner = "";

			// A dotted name is split into server, database, owner and procedure. "srv.db.dbo.p"
			// runs srv.db..sp_sproc_columns, "db.dbo.p" runs db..sp_sproc_columns, "dbo.p" only
			// passes owner dbo, and five or more parts throw.
			if (spname.IndexOf('.') >= 0) 
			{
				string[] spnamesplit = spname.Split(new char[] { '.' });
				switch (spnamesplit.Length) 
				{
					case 4:
					{
						// full name provided
						spserver = spnamesplit[0].Trim();
						spdb = spnamesplit[1].Trim();
						spowner = spnamesplit[2].Trim();
						spname = spnamesplit[3].Trim();
						if (spserver.Length > 0) 
						{
							sprocedure = spserver + "." + spdb + ".." + sprocedure;
						}
						else if (spdb.Length > 0) 
						{
							sprocedure = spdb + ".." + sprocedure;
						}
						break;
					}
					case 3:
					{
						spdb = spnamesplit[0].Trim();
						spowner = spnamesplit[1].Trim();
						spname = spnamesplit[2].Trim();
						if (spdb.Length > 0) 
						{
							sprocedure = spdb + ".." + sprocedure;
						}
						break;
					}
					case 2:
					{
						spowner = spnamesplit[0].Trim();
						spname = spnamesplit[1].Trim();
						break;
					}
					default:
					{
						throw new InvalidOperationException("Invalid AseCommand.CommandText");
					}
				}
			}

			using (Sybase.Data.AseClient.AseCommand spcmd = new Sybase.Data.AseClient.AseCommand(sprocedure, cmd.Connection))
			{
				try 
				{
					spcmd.CommandType = CommandType.StoredProcedure;
					AseParameter spparm = spcmd.Parameters.Add("@procedure_name", AseDbType.VarChar);

					spparm.Value = spname;
					// The owner parameter is sent only when one was given, so "db..p" (empty
					// owner) looks up p without an owner filter.
					if (spowner != null && spowner.Length > 0) 
					{
						spparm = spcmd.Parameters.Add("@procedure_owner", AseDbType.VarChar);
						spparm.Value = spowner;
					}
					
					Sybase.Data.AseClient.AseDataReader reader = spcmd.ExecuteReader();

					bool first = true;
					while (reader.Read()) 
					{
						// Result column 3 holds the parameter name; an "@" prefix is added when
						// the server omits it, so "id" becomes "@id".
						string parmName = reader.GetString(3);
						if (parmName.StartsWith("@") == false) 
						{
							parmName = "@" + parmName;
						}

						// derive more 
						bool nullable = false;
						if (!reader.IsDBNull(11)) 
						{
							nullable = reader.GetInt16(11) == 0 ? false : true;
						}

						int prec = 0;
						if (!reader.IsDBNull(7)) 
						{
							prec = reader.GetInt16(7);
						}

						int size = 0;
						if (!reader.IsDBNull(8)) 
						{
							size = reader.GetInt16(8);
						}

						int scale = 0;
						if (!reader.IsDBNull(9)) 
						{
							// A scale that cannot be read as a number is accepted only when its
							// text is "NULL", which leaves the scale at 0; any other text
							// rethrows.
							try 
							{
								scale = reader.GetInt16(9);
							}
							catch (FormatException fe) 
							{
								// Haven't seen one yet but let's play safe
								string scalestr = reader.GetString(9);
								if (scalestr.ToUpper().Trim() != "NULL") 
								{
									throw fe;
								}
							}
						}

						// determine data types
						AseDbType aseDbType = AseDbType.Unsupported;
						if (!reader.IsDBNull(6)) 
						{
							// The type name in column 6 is mapped first; the numeric code in
							// column 16 is cast to AseDbType only when the name maps to
							// Unsupported.
							aseDbType = StringToAseDbTypeMap.GetAseDbTypeFromString(reader.GetString(6));
						}

						if (aseDbType == AseDbType.Unsupported) 
						{
							aseDbType = (AseDbType)reader.GetInt16(16);
						}

						// Real is widened to Double for every derived parameter.
						if (aseDbType == AseDbType.Real)
						{
							aseDbType = AseDbType.Double;
						}

						// create parameter
						spparm = new AseParameter(parmName, aseDbType, size,
							nullable, prec, scale);
						// return parameter
						if (first) 
						{
							spparm.Direction = ParameterDirection.ReturnValue;
							first = false;
						}
						else 
						{
							// see if this is a output param
							try 
							{
								if (!reader.IsDBNull(21)) 
								{
									string paramtype = reader.GetString(21);
									if (paramtype.CompareTo("out") == 0) 
									{
										spparm.Direction = ParameterDirection.Output;
									}
								}
							}
							catch (IndexOutOfRangeException) 
							{
								// ignore
							}
						}

						// add param
						cmd.Parameters.Add(spparm);
					}
				}
				catch (Exception e) 
				{
					throw e;
				}
			}
		}

		#endregion Public Methods

		#region Internal Methods
		//
		// Obtains a where clause sql statement
		//
		private string GenerateWhereClause(Sybase.Data.AseClient.AseCommand cmd) 
		{
			int parmssofar = 0;
			StringBuilder sb = new StringBuilder();
			
			// Each matched column adds "( col = @pN )" joined by " AND ", so keys id and code give
			// "( id = @p1 ) AND ( code = @p2 )" for a delete.
			for (int i = 0 ; i < _schema.Rows.Count ; i++) 
			{
				//only key columns, or all columns for pessimistic updates, go into the where clause.
				if (IsKeyColumn(i) || PessimisticUpdate) 
				{
					if (parmssofar > 0) 
					{
						sb.Append(" AND ");
					}
					AseParameter parm = cmd.Parameters.Add(GenerateParameter(i, DataRowVersion.Original, cmd.Parameters.Count));
					sb.Append(String.Format("( {0}{1}{2} = {3} )", QuotePrefix, GetColumnName(i), QuoteSuffix, parm.ParameterName));
					parmssofar++;
				}
			}
			return sb.ToString();
		}

		//
		// Create a AseParameter
		//
		private AseParameter GenerateParameter(int row, DataRowVersion ver, int parmNo) 
		{
			object val;
			AseParameter parm = new AseParameter();
			parm.Direction = ParameterDirection.Input;
			parm.SourceVersion = ver;
			parm.SourceColumn = GetColumnName(row);
			// parmNo is the count of parameters already added, so the first parameter is named
			// @p1.
			parm.ParameterName = "@p" + (parmNo + 1).ToString();
			val = _schema.Rows[row]["AllowDBNull"];
			if (!val.Equals(DBNull.Value)) 
			{
				parm.IsNullable = (bool)val;
			}
			val = _schema.Rows[row]["NumericPrecision"];
			if (!val.Equals(DBNull.Value)) 
			{
				// Precision and scale go through Convert.ToByte, which throws OverflowException
				// for values above 255.
				parm.Precision = Convert.ToByte((int)val);
			}
			val = _schema.Rows[row]["NumericScale"];
			if (!val.Equals(DBNull.Value)) 
			{
				parm.Scale = Convert.ToByte((int)val);
			}
			val = _schema.Rows[row]["ColumnSize"];
			if (!val.Equals(DBNull.Value)) 
			{
				parm.Size = (int)val;
			}
			val = _schema.Rows[row]["ProviderType"];
			if (!val.Equals(DBNull.Value)) 
			{
				parm.AseDbType = (AseDbType)val;
			}
			return parm;
		}

		public void RefreshSchema() 
		{
			// Key columns in _keyColumns are kept here; only Init clears them.
			_schema = null;
			_insertCmd = null;
			_deleteCmd = null;
			_updateCmd = null;
		}
		private void GetSchema() 
		{
			if ( _schema == null ) 
			{
				if ( DataAdapter == null ) 
				{
					throw new InvalidOperationException("DataAdapter not initialized");
				}
				
				if ( DataAdapter.SelectCommand == null ) 
				{
					throw new InvalidOperationException("DataAdapter.SelectCommand not initialized");
				}
				
				if ( DataAdapter.SelectCommand.Connection == null ) 
				{
					throw new InvalidOperationException("DataAdapter.SelectCommand.Connection not initialized");
				}

				bool opennow = false;
				// A closed connection is opened just for the schema read and closed again, so the
				// caller's connection state is unchanged.
				if (DataAdapter.SelectCommand.Connection.State == ConnectionState.Closed)
				{
					DataAdapter.SelectCommand.Connection.Open();
					opennow = true;
				}

				// SchemaOnly returns column metadata without reading rows; the reader is closed
				// before the connection is closed.
				Sybase.Data.AseClient.AseDataReader r = DataAdapter.SelectCommand.ExecuteReader(CommandBehavior.SchemaOnly);
				_schema = r.GetSchemaTable();
				r.Close();

				if (opennow)
				{
					DataAdapter.SelectCommand.Connection.Close();
				}
			}
		}

		//
		// Check for only one unique base table and return its name
		//
		private void CheckBaseTable() 
		{
			string basename;
			Hashtable ht = new Hashtable();
			for (int i = 0 ; i < _schema.Rows.Count ; i++) 
			{
				// Rows with an empty base table name are skipped, so computed columns do not count
				// as a second table.
				basename = GetBaseTableName(i);
				if (basename.Length > 0) 
				{
					ht[basename] = null;
				}
			}
			// Exactly one distinct base table is allowed: none or two or more throw.
			if (ht.Count < 1) 
			{
				throw new InvalidOperationException("No base table specified");
			}
			if (ht.Count > 1) 
			{
				throw new InvalidOperationException("Multiple base tables not supported");
			}
		}

		//
		// Check that each column has its own unique name
		//
		private void CheckColumnName() 
		{
			string colname = null;
			Hashtable ht = new Hashtable();
			for (int i = 0 ; i < _schema.Rows.Count ; i++) 
			{
				colname = GetColumnName(i);
				// Only base-table columns are checked, so a computed column may share a name with
				// another column.
				if (GetBaseTableName(i).Length > 0) 
				{
					// The Hashtable compares strings by their default equality, so "Name" and
					// "name" count as different columns.
					if (ht.Contains(colname)) 
					{
						throw new InvalidOperationException("Cannot have duplicate base columns");
					}
					ht[colname] = null;
				}
			}
		}

		//
		// Check for any key columns in the schema
		// 

		private void CheckKeyColumn(string cmd) 
		{
			if (!SchemaContainsKey()) 
			{
				throw new MissingPrimaryKeyException("Missing Primary Key for table " + GetBaseTableName());
			}
		}

		private bool IsKeyColumn(int col) 
		{
			// Lazily fills _keyColumns on first use; the return value of SchemaContainsKey is not
			// needed here.
			if (_keyColumns == null)
			{
				SchemaContainsKey();
			}
			if (_keyColumns.Count == 0)
			{
				return false;
			}
			foreach (int key in _keyColumns) 
			{
				if (key == col) 
				{ 
					return true; 
				}
			}
			return false;
		}

		//switches the adapter's connection to the given database
		private void ChangeDb(string catalogname)
		{
			// Switches the current database of the SelectCommand's connection with a "use"
			// statement, opening and closing the connection around it when it was closed.
			string sql = "use " + catalogname;
			using (Sybase.Data.AseClient.AseCommand usecmd = new Sybase.Data.AseClient.AseCommand( sql, _adapter.SelectCommand.Connection ) ) 
			{
				try 
				{
					bool closenow=false;
	
					if( usecmd.Connection.State == ConnectionState.Closed ) 
					{
						usecmd.Connection.Open();
						closenow = true;
					}
		
					usecmd.ExecuteNonQuery();
					if( closenow )
						usecmd.Connection.Close();
				}
				catch (Exception e ) 
				{
					throw e;
				}
			}
		}


		//
		// Generates a list of all columns with unique keys
		//
		private bool SchemaContainsKey() 
		{
			// A cached list answers at once: a non-empty list means true and an empty list means
			// false, without querying the server again.
			if (_keyColumns != null && _keyColumns.Count > 0) 
			{
				return true;
			}
			if (_keyColumns != null && _keyColumns.Count == 0) 
			{
				return false;
			}
			_keyColumns = new ArrayList();
			// Identity columns count as keys first; when any exist, the sp_special_columns lookup
			// below is skipped.
			for (int i = 0 ; i < _schema.Rows.Count ; i++) 
			{
				if (IsIdentityColumn(i)) 
				{
					_keyColumns.Add(i);
				}
			}
			if (_keyColumns.Count > 0) 
			{
				return true;
			}

			string tablename = GetBaseTableName();
			string catalogname = GetBaseCatalogName();
			string cscatalogname=DataAdapter.SelectCommand.Connection.Database;
			// A closed connection is opened here and closed at the end, so the switch to the
			// table's database holds for the catalog lookup; it is switched back below.
			bool closenow=false;

			if( _adapter.SelectCommand.Connection.State == ConnectionState.Closed ) 
			{
				_adapter.SelectCommand.Connection.Open();
				closenow = true;
			}
			// sp_special_columns is run in the table's own database, so the connection switches
			// there first and switches back to the original database afterwards.
			if(  catalogname != null && catalogname.CompareTo(cscatalogname)!= 0 ) 
				ChangeDb(catalogname);

			string selopt = "'R'";
			string select = String.Format("sp_special_columns  {0}, NULL, NULL, {1}", tablename,selopt);
			using (Sybase.Data.AseClient.AseCommand specialColumnsCmd = new Sybase.Data.AseClient.AseCommand( select, _adapter.SelectCommand.Connection ) ) 
			{
				try 
				{
					Sybase.Data.AseClient.AseDataReader reader = specialColumnsCmd.ExecuteReader();
				
					while (reader.Read()) 
					{
						// Column 1 of each result row is a key column name, mapped here to its
						// schema row index.
						string colname = reader.GetString(1);
						int col = this.GetColumnIndex(colname);
						// If a key column isn't in the select list, rows can't be matched, so the
						// method reports no key: the keys found so far are dropped.
						if (col == -1) 
						{
							_keyColumns.Clear();
							break;
						}
						_keyColumns.Add(col);
					}
					reader.Close();
				}
				catch (Exception e ) 
				{
					throw e;
				}

			}

			
			if(  catalogname != null && catalogname.CompareTo(cscatalogname)!= 0 ) 
				ChangeDb(cscatalogname);
			if( closenow )
				_adapter.SelectCommand.Connection.Close();
			
			if (_keyColumns.Count > 0) 
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Returns the first schema row whose trimmed ColumnName equals name exactly, or -1 when no
		/// row matches.
		/// </summary>
		private int GetColumnIndex(string name) 
		{
			for (int i = 0 ; i < _schema.Rows.Count ; i++) 
			{
				if (GetColumnName(i) == name) 
				{
					return i;
				}
			}
			return -1;
		}

		//
		// Obtains catalog name from column schema datareader
		//

		private string GetBaseCatalogName() 
		{
			string catalogname=null;
			// Takes the first non-empty BaseCatalogName; when every row's catalog is empty, it
			// falls back to parsing the select text.
			for (int i = 0 ; i < _schema.Rows.Count ; i++) 
			{
				catalogname = GetBaseCatalogName(i);
				if (catalogname.Length > 0) 
				{
					break;
				}
			}
			if( catalogname.Length == 0 )
				catalogname = ParseCatalogName( _adapter.SelectCommand.CommandText );
			
			return catalogname;
		}

		private string ParseCatalogName(string select) 
		{
			// Splits the select on spaces and takes the word after the first "from", in any case.
			// "select * from db.dbo.t where x=1" gives "db".
			string[] spl = select.Split(new char[] {' '});
			int fromIndex = -1, i;
			
			if (spl.Length > 0) 
			{
				for (i = 0; i < spl.Length; i++) 
				{
					if (spl[i] != null && string.Compare(spl[i], "from", true) == 0) 
					{
						fromIndex = i;
						break;
					}
				}
			}
			
			string tablename = null;
			
			if (fromIndex >= 0 && fromIndex+1 < spl.Length) 
			{
				tablename = spl[fromIndex+1];
			}

			//check for database.username.object qualifier
			if(tablename != null )
			{
				string[] qualifiers = tablename.Split(new char[] {'.'});
				// Only a name with exactly three dotted parts yields a catalog; "dbo.t" or "t"
				// returns null, so the connection's current database is used.
				if( qualifiers.Length == 3 &&						
					qualifiers[0] != null )
				{
					string[] catalog = qualifiers[0].Split(new char[]{' '});
					if( catalog.Length > 0)
						return catalog[catalog.Length-1];
					else return null;
				}
				else return null;
			}
			return null;
		}

		//
		// Obtains base table name from column schema datareader
		//
		private string GetBaseTableName() 
		{
			string basename = "";
			// Returns the first non-empty BaseTableName, or "" when every row's is empty;
			// CheckBaseTable has already ensured there is only one.
			for (int i = 0 ; i < _schema.Rows.Count ; i++) 
			{
				basename = GetBaseTableName(i);
				if (basename.Length > 0) 
				{
					break;
				}
			}
			return basename;
		}
		//
		// Obtains catalog name for column schema row
		//
		private string GetBaseCatalogName (int row) 
		{
			return GetSchemaName(row,"BaseCatalogName");
		}

		//
		// Obtains base table name for column schema row
		//
		private string GetBaseTableName(int row) 
		{
			return GetSchemaName(row,"BaseTableName");
		}

		//
		// Obtains column name for column schema row
		//
		private string GetColumnName(int row) 
		{
			return GetSchemaName(row,"ColumnName");
		}
		
		//
		// Obtains column name from column schema datareader
		//
		private string GetSchemaName(int row, string dataReaderColumn) 
		{
			// DBNull becomes "" and other values are trimmed, so callers can test Length instead
			// of checking for null.
			string colname;
			object val = _schema.Rows[row][dataReaderColumn];
			if (val.Equals(DBNull.Value)) 
			{
				colname = "";
			}
			else 
			{
				colname = ((string)val).Trim();
			}
			return colname;
		}

		//
		// Returns true if the column schema's IsIdentity field is true
		//
		private bool IsIdentityColumn(int row) 
		{
			object val = _schema.Rows[row]["IsIdentity"];
			// DBNull counts as false, so only an explicit true marks an identity column.
			if( !val.Equals( DBNull.Value ) && (bool)val ) return true;
            return false;
		}

		//
		// Returns true if the column schema's IsReadOnly field is true
		//
		private bool IsReadOnly(int row) 
		{
			object val = _schema.Rows[row]["IsReadOnly"];
            // DBNull counts as false, so such a column is treated as writable and included in the
            // insert and update lists.
            if (!val.Equals(DBNull.Value) && (bool)val) return true;
            return false;
		}
	}
	#endregion internal methods
}
