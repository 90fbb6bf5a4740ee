/*
 * Entity Framework services for ASE: they resolve a manifest token from a live connection, build
 * the matching SybaseProviderManifest and turn command trees into AseCommand objects. For a
 * command, SqlGenerator supplies the SQL text, the command type and any parameters it generated
 * itself. Each tree parameter becomes an AseParameter whose direction, AseDbType, size and
 * nullability come from its TypeUsage, or from the declared function parameter for function trees.
 * One shared Instance is exposed.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.Common.CommandTrees;
using System.Data.Metadata.Edm;
using Sybase.Data.AseClient;

namespace Sybase.Data.AseClient
{
	/// <summary>
    /// Defines the interfaces for the service developed by Sybase for the .net framework provider.
	/// </summary>
    internal class SybaseProviderServices : DbProviderServices
    {
		#region fields

        /// <summary>
        /// Shared instance; the class holds no per-call state, so one object can serve every
        /// caller.
        /// </summary>
        internal static readonly SybaseProviderServices Instance = new SybaseProviderServices();
		#endregion

        #region DbProviderServices implementation

        /// <summary>
        /// Creates a DbCommandDefinition object from the given DbCommandTree and using the given connection.
        /// </summary>
        /// <param name="manifest">The provider manifest.</param>
        /// <param name="commandTree">A tree of command.</param>
        /// <returns>An instance of DbCommandDefinition.</returns>
        protected override DbCommandDefinition CreateDbCommandDefinition(DbProviderManifest manifest, DbCommandTree commandTree)
        {
            // The prototype command becomes the template that CreateCommandDefinition wraps.
            DbCommand prototype = this.CreateCommand(manifest, commandTree);
            return this.CreateCommandDefinition(prototype);
        }

        /// <summary>
		/// Create wrapper of command.
		/// </summary>
		/// <param name="manifest">The provider manifest.</param>
		/// <param name="commandTree">A tree of command.</param>
		/// <returns>An instance of DbCommand.</returns>
        private DbCommand CreateCommand(DbProviderManifest manifest, DbCommandTree commandTree)
        {
            if (manifest == null)
            {
                throw new AseException(DriverMsgNumber.ERR_ARGUMENTNULL);
            }
            if (commandTree == null)
            {
                throw new AseException(DriverMsgNumber.ERR_ARGUMENTNULL);
            }
            AseCommand aseCommand = new AseCommand();
            List<DbParameter> parameters;
            CommandType commandType;
            // SqlGenerator returns the command type and its own generated parameters through out
            // arguments. Those parameters are appended after the tree's declared ones.
            aseCommand.CommandText = SqlGenerator.GenerateSql(commandTree, out parameters, out commandType);
            aseCommand.CommandType = commandType;
            // Text commands get a trailing newline, while other command types keep their generated
            // text unchanged.
            if (aseCommand.CommandType == CommandType.Text)
            {
                aseCommand.CommandText += Environment.NewLine;
            }
            EdmFunction edmFunction = null;
            // For function trees, the declared function parameters supply name, type and mode, so
            // output parameters keep their direction. Other trees use each parameter's TypeUsage
            // with mode In.
            if (commandTree is DbFunctionCommandTree)
            {
                edmFunction = ((DbFunctionCommandTree)commandTree).EdmFunction;
            }
            foreach (KeyValuePair<string, TypeUsage> keyValuePair in commandTree.Parameters)
            {
                AseParameter aseParameter;
                FunctionParameter functionParameter;
                if (edmFunction != null && edmFunction.Parameters.TryGetValue(keyValuePair.Key, false, out functionParameter))
                {
                    // Every parameter added from the tree starts with DBNull.Value as its value.
                    aseParameter = CreateAseParameter(functionParameter.Name, functionParameter.TypeUsage, functionParameter.Mode, DBNull.Value);
                }
                else
                {
                    aseParameter = CreateAseParameter(keyValuePair.Key, keyValuePair.Value, ParameterMode.In, DBNull.Value);
                }
                aseCommand.Parameters.Add(aseParameter);
            }
            if (parameters != null && 0 < parameters.Count)
            {
                // Generated parameters are allowed only for insert, update and delete trees. Any
                // other tree that yields them throws ERR_SQLGENPARAMETERSNOTPERMITTED.
                if (!(commandTree is DbInsertCommandTree) && !(commandTree is DbUpdateCommandTree) && !(commandTree is DbDeleteCommandTree))
                {
                    throw new AseException(DriverMsgNumber.ERR_SQLGENPARAMETERSNOTPERMITTED);
                }
                foreach (DbParameter parameter in parameters)
                {
                    // The cast requires each generated parameter to be an AseParameter.
                    aseCommand.Parameters.Add((AseParameter)parameter);
                }
            }
            return aseCommand;
        }

        /// <summary>
        /// Returns "16.", "15." or "12." for the server behind the connection. A null connection, a
        /// non-Ase connection or one with no connection string throws. A closed connection is
        /// opened for the check and closed again in finally even if detection throws, while an
        /// already open one is left open.
        /// </summary>
        protected override string GetDbProviderManifestToken(DbConnection connection)
        {
            if (connection == null)
            {
                throw new AseException(DriverMsgNumber.ERR_ARGUMENTNULL);
            }
            AseConnection aseConnection = connection as AseConnection;
            if (aseConnection == null)
            {
                throw new AseException(DriverMsgNumber.ERR_CONNECTIONTYPE);
            }
            if (string.IsNullOrEmpty(aseConnection.ConnectionString))
            {
                throw new AseException(DriverMsgNumber.ERR_STORRAGEVER);
            }
            bool opened = false;
            string result;
            try
            {
                if (aseConnection.State != ConnectionState.Open)
                {
                    aseConnection.Open();
                    opened = true;
                }
                StoreVersion storeVersion = StoreVersionUtils.GetStoreVersion(aseConnection);
                if (storeVersion == StoreVersion.Ase16)
                {
                    result = SybaseProviderManifest.TokenAse16;
                }
                else if (storeVersion == StoreVersion.Ase15)
                {
                    result = SybaseProviderManifest.TokenAse15;
                }
                else if (storeVersion == StoreVersion.Ase12)
                {
                    result = SybaseProviderManifest.TokenAse12;
                }
                else
                {
                    result = StoreVersionUtils.GetVersionHint(storeVersion);
                }
            }
            finally
            {
                if (opened)
                {
                    aseConnection.Close();
                }
            }
            return result;
        }

        /// <summary>
        /// Builds a manifest for a token. A null or empty hint throws here, and other invalid hints
        /// throw in the manifest constructor.
        /// </summary>
        protected override DbProviderManifest GetDbProviderManifest(string versionHint)
        {
            if (string.IsNullOrEmpty(versionHint))
            {
                throw new AseException(DriverMsgNumber.ERR_STORRAGEVER);
            }
            return new SybaseProviderManifest(versionHint);
        }

        #endregion

        /// <summary>
        /// Generate parameter with the type information.
        /// </summary>
        /// <param name="name">Parameter name.</param>
        /// <param name="type">Parameter type.</param>
        /// <param name="mode">Parameter mode.</param>
        /// <param name="value">Parameter value.</param>
        /// <returns>An instance of AseParameter.</returns>
        internal static AseParameter CreateAseParameter(string name, TypeUsage type, ParameterMode mode, object value)
        {
            // Direction, type, size and nullability are assigned only when they differ from what
            // the new AseParameter already holds. Output parameters always get size and
            // nullability assigned.
            AseParameter aseParameter = new AseParameter(name, value);
            ParameterDirection direction = MetadataHelpers.ParameterModeToParameterDirection(mode);
            if (aseParameter.Direction != direction)
            {
                aseParameter.Direction = direction;
            }
            // Any mode other than In counts as output, which gives strings and binaries without a
            // MaxLength a size of int.MaxValue.
            bool isOutParam = mode != ParameterMode.In;
            int? size;
            AseDbType aseDbType = GetAseDbType(type, isOutParam, out size);
            if (aseParameter.AseDbType != aseDbType)
            {
                aseParameter.AseDbType = aseDbType;
            }
            if (size != null)
            {
                if (isOutParam || aseParameter.Size != size.Value)
                {
                    aseParameter.Size = size.Value;
                }
            }
            bool isNullable = MetadataHelpers.IsNullable(type);
            if (isOutParam || isNullable != aseParameter.IsNullable)
            {
                aseParameter.IsNullable = isNullable;
            }
            return aseParameter;
        }

        /// <summary>
        /// Chooses the AseDbType for the conceptual kind and sets size only for strings and
        /// binaries. SByte widens to SmallInt, while Guid, DateTimeOffset and kinds without a case
        /// map to Unsupported instead of throwing.
        /// </summary>
        private static AseDbType GetAseDbType(TypeUsage type, bool isOutParam, out int? size)
        {
            PrimitiveTypeKind primitiveTypeKind = MetadataHelpers.GetPrimitiveTypeKind(type);
            size = null;
            switch (primitiveTypeKind)
            {
                case PrimitiveTypeKind.Binary:
                    size = SybaseProviderServices.GetParameterSize(type, isOutParam);
                    return SybaseProviderServices.GetBinaryDbType(type);

                case PrimitiveTypeKind.Boolean:
                    return AseDbType.Bit;

                case PrimitiveTypeKind.Byte:
                    return AseDbType.TinyInt;

                case PrimitiveTypeKind.Time:
                    return AseDbType.Time;

                case PrimitiveTypeKind.DateTimeOffset:
                    return AseDbType.Unsupported;

                case PrimitiveTypeKind.DateTime:
                    return AseDbType.DateTime;

                case PrimitiveTypeKind.Decimal:
                    return AseDbType.Decimal;

                case PrimitiveTypeKind.Double:
                    return AseDbType.Double;

                case PrimitiveTypeKind.Guid:
                    return AseDbType.Unsupported;

                case PrimitiveTypeKind.Int16:
                    return AseDbType.SmallInt;

                case PrimitiveTypeKind.Int32:
                    return AseDbType.Integer;

                case PrimitiveTypeKind.Int64:
                    return AseDbType.BigInt;

                case PrimitiveTypeKind.SByte:
                    return AseDbType.SmallInt;

                case PrimitiveTypeKind.Single:
                    return AseDbType.Real;

                case PrimitiveTypeKind.String:
                    size = SybaseProviderServices.GetParameterSize(type, isOutParam);
                    return SybaseProviderServices.GetStringDbType(type);
            }
            return AseDbType.Unsupported;
        }

        /// <summary>
        /// A set MaxLength wins, so 50 gives 50. Without one, an output parameter gets int.MaxValue
        /// and an input gets null, which leaves the parameter's Size unchanged.
        /// </summary>
        private static int? GetParameterSize(TypeUsage type, bool isOutParam)
        {
            int value;
            if (MetadataHelpers.TryGetMaxLength(type, out value))
            {
                return new int?(value);
            }
            if (isOutParam)
            {
                return new int?(int.MaxValue);
            }
            return null;
        }

        private static AseDbType GetStringDbType(TypeUsage type)
        {
            AseDbType result;
            // A type named xml in any letter case maps to Unsupported. Other strings default to
            // variable length and Unicode when the facets are missing, so a bare string becomes
            // NVarChar.
            if (type.EdmType.Name.ToLowerInvariant() == "xml")
            {
                result = AseDbType.Unsupported;
            }
            else
            {
                bool isFixedLength;
                if (!MetadataHelpers.TryGetIsFixedLength(type, out isFixedLength))
                {
                    isFixedLength = false;
                }
                bool isUnicode;
                if (!MetadataHelpers.TryGetIsUnicode(type, out isUnicode))
                {
                    isUnicode = true;
                }
                if (isFixedLength)
                {
                    result = (isUnicode ? AseDbType.NChar : AseDbType.Char);
                }
                else
                {
                    result = (isUnicode ? AseDbType.NVarChar : AseDbType.VarChar);
                }
            }
            return result;
        }

        /// <summary>
        /// A binary without a FixedLength facet is treated as variable length and maps to
        /// VarBinary.
        /// </summary>
        private static AseDbType GetBinaryDbType(TypeUsage type)
        {
            bool isFixedLength;
            if (!MetadataHelpers.TryGetIsFixedLength(type, out isFixedLength))
            {
                isFixedLength = false;
            }
            if (!isFixedLength)
            {
                return AseDbType.VarBinary;
            }
            return AseDbType.Binary;
        }

		#region construction
        public SybaseProviderServices()
        {
        }
		#endregion
    }
}
