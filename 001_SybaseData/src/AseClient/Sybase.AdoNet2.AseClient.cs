using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.Metadata.Edm;

namespace Sybase.Data.AseClient
{
    internal class SybaseProviderServices : DbProviderServices
    {
        /// <summary>
        /// Shared single instance; the class holds no per-call state.
        /// </summary>
        internal static readonly SybaseProviderServices Instance = new SybaseProviderServices();

        protected override DbCommandDefinition CreateDbCommandDefinition(DbProviderManifest manifest, System.Data.Common.CommandTrees.DbCommandTree commandTree)
        {
            var prototype = CreateCommand(manifest, commandTree);
            return CreateCommandDefinition(prototype);
        }

        private DbCommand CreateCommand(DbProviderManifest manifest, System.Data.Common.CommandTrees.DbCommandTree commandTree)
        {
            if (manifest == null)
                throw new AseException(DriverMsgNumber.ERR_ARGUMENTNULL, (AseConnection)null);
            if (commandTree == null)
                throw new AseException(DriverMsgNumber.ERR_ARGUMENTNULL, (AseConnection)null);

            var command = new AseCommand();

            List<DbParameter> parameters;
            CommandType commandType;
            command.CommandText = SqlGenerator.GenerateSql(commandTree, out parameters, out commandType);
            command.CommandType = commandType;

            // Tag text commands with the provider that generated them
            if (command.CommandType == CommandType.Text)
            {
                // The marker goes on a new line after a blank one so the "--" line comment cannot
                // swallow any of the generated SQL.
                command.CommandText = string.Concat(new string[]
                {
                    command.CommandText,
                    Environment.NewLine,
                    Environment.NewLine,
                    "-- provider: ",
                    this.GetType().Assembly.FullName
                });
            }

            // Get the function (if any) implemented by the command tree since this influences our interpretation of
            // parameters
            EdmFunction function = null;
            if (commandTree is System.Data.Common.CommandTrees.DbFunctionCommandTree)
            {
                function = ((System.Data.Common.CommandTrees.DbFunctionCommandTree)commandTree).EdmFunction;
            }

            // Add parameters to command object (no parameters supported for ctObjectQuery)
            foreach (var queryParameter in commandTree.Parameters)
            {
                AseParameter aseParameter;
                FunctionParameter functionParameter;
                // A function command tree's declared parameter wins over the query parameter. Its
                // name, type, facets and mode are used. The name lookup is case-sensitive
                // (ignoreCase is false).
                if (function != null && function.Parameters.TryGetValue(queryParameter.Key, false, out functionParameter))
                {
                    // Use the corresponding function parameter TypeUsage where available (currently, the SSDL
                    // facets and type trump those specified using CommandTree.CreateParameter).
                    aseParameter = CreateAseParameter(functionParameter.Name, functionParameter.TypeUsage, functionParameter.Mode, DBNull.Value);
                }
                else
                {
                    // Use the query parameter TypeUsage.
                    aseParameter = CreateAseParameter(queryParameter.Key, queryParameter.Value, ParameterMode.In, DBNull.Value);
                }
                command.Parameters.Add(aseParameter);
            }

            // Now add parameters added as part of the command tree. For now we assume ordinal
            // parameters are always for non-query commands.
            if (parameters != null && 0 < parameters.Count)
            {
                // Parameters produced by the SQL generator are only accepted for insert, update
                // and delete trees; any other tree kind throws.
                if (!(commandTree is System.Data.Common.CommandTrees.DbInsertCommandTree)
                    && !(commandTree is System.Data.Common.CommandTrees.DbUpdateCommandTree)
                    && !(commandTree is System.Data.Common.CommandTrees.DbDeleteCommandTree))
                {
                    throw new AseException(DriverMsgNumber.ERR_SQLGENPARAMETERSNOTPERMITTED, (AseConnection)null);
                }

                // Each generated parameter is cast to AseParameter, so any other DbParameter type
                // throws InvalidCastException here.
                foreach (AseParameter p in parameters)
                {
                    command.Parameters.Add(p);
                }
            }

            return command;
        }

        protected override string GetDbProviderManifestToken(DbConnection connection)
        {
            if (connection == null)
                throw new AseException(DriverMsgNumber.ERR_ARGUMENTNULL, (AseConnection)null);

            var sConnection = connection as AseConnection;
            if (sConnection == null)
                throw new AseException(DriverMsgNumber.ERR_CONNECTIONTYPE, (AseConnection)null);

            // An empty connection string is rejected before any attempt to open the connection.
            if (string.IsNullOrEmpty(sConnection.ConnectionString))
                throw new AseException(DriverMsgNumber.ERR_STORRAGEVER, (AseConnection)null);

            // Tracks whether this method opened the connection, so that only a connection opened
            // here is closed again.
            bool openedConnection = false;

            try
            {
                // A connection the caller already opened is used as is and left open afterwards.
                if (sConnection.State != ConnectionState.Open)
                {
                    sConnection.Open();
                    openedConnection = true;
                }

                // The token returned here is the versionHint later passed to
                // GetDbProviderManifest, which rejects null or empty.
                var version = StoreVersionUtils.GetStoreVersion(sConnection);
                if (version == StoreVersion.Ase15)
                {
                    return "15.";
                }
                if (version == StoreVersion.Ase12)
                {
                    return "12.";
                }
                // Versions other than Ase15 and Ase12 take their token from
                // StoreVersionUtils.GetVersionHint.
                return StoreVersionUtils.GetVersionHint(version);
            }
            finally
            {
                if (openedConnection)
                {
                    sConnection.Close();
                }
            }
        }

        protected override DbProviderManifest GetDbProviderManifest(string versionHint)
        {
            // The hint must be non-empty; its content is otherwise handed unchecked to
            // SybaseProviderManifest.
            if (String.IsNullOrEmpty(versionHint))
                throw new AseException(DriverMsgNumber.ERR_STORRAGEVER, (AseConnection)null);

            return new SybaseProviderManifest(versionHint);
        }

        /// <summary>
        /// Creates an <see cref="AseParameter"/> given a name, <see cref="TypeUsage"/> and <see cref="ParameterMode"/>.
        /// </summary>
        /// <param name="name">The name of the parameter</param>
        /// <param name="type">The TypeUsage of the parameter</param>
        /// <param name="mode">The mode of the parameter</param>
        /// <param name="value">The value assigned to the parameter</param>
        /// <returns>The newly created AseParameter</returns>
        internal static AseParameter CreateAseParameter(string name, TypeUsage type, ParameterMode mode, object value)
        {
            int? size;

            AseParameter aseParameter = new AseParameter(name, value);

            // Direction and the type are only assigned when they differ from what the constructor
            // set.
            ParameterDirection parameterDirection = MetadataHelpers.ParameterModeToParameterDirection(mode);
            if (aseParameter.Direction != parameterDirection)
                aseParameter.Direction = parameterDirection;

            // determine if the parameter is not input-mode
            bool isParameterOutput = !(mode == ParameterMode.In);

            // Determine the appropriate ASE specific data type and set facet information
            AseDbType aseDbType = GetAseDbType(type, isParameterOutput, out size);
            if (aseParameter.AseDbType != aseDbType)
                aseParameter.AseDbType = aseDbType;

            // Output parameters always receive the size; input parameters are only touched when
            // the size differs from the current one.
            if (size.HasValue)
                if ((isParameterOutput) || (!isParameterOutput && aseParameter.Size != size.Value))
                    aseParameter.Size = size.Value;

            // output nullability
            bool nullable = MetadataHelpers.IsNullable(type);
            // Nullability is always written for non-input parameters, and for input ones only when
            // it differs from the current value.
            if (isParameterOutput || nullable != aseParameter.IsNullable)
            {
                aseParameter.IsNullable = nullable;
            }

            return aseParameter;
        }


        /// <summary>
        /// Gets the <see cref="AseDbType"/> that corresponds to the specified EDM type and determines
        /// the parameter size to use for the specified TypeUsage.
        /// </summary>
        /// <param name="type">The TypeUsage from which to obtain the needed DbType</param>
        /// <param name="isOutParam">Whether the parameter is not input-only.</param>
        /// <param name="size">The parameter size, if any.</param>
        /// <returns>The corresponding DbType</returns>
        private static AseDbType GetAseDbType(TypeUsage type, bool isOutParam, out int? size)
        {
            PrimitiveTypeKind primitiveTypeKind = MetadataHelpers.GetPrimitiveTypeKind(type);

            size = null;
            AseDbType dbType;
            switch (primitiveTypeKind)
            {
                case PrimitiveTypeKind.Binary:
                    // Size is computed only for Binary and String, the two kinds that carry a
                    // MaxLength facet. Every other kind leaves size null.
                    size = GetParameterSize(type, isOutParam);
                    dbType = GetBinaryDbType(type);
                    break;
                case PrimitiveTypeKind.Boolean:
                    dbType = AseDbType.Bit;
                    break;
                case PrimitiveTypeKind.Byte:
                    dbType = AseDbType.TinyInt;
                    break;
                case PrimitiveTypeKind.Time:
                    dbType = AseDbType.Time;
                    break;
                case PrimitiveTypeKind.DateTimeOffset:
                    // DateTimeOffset has no mapping and is marked Unsupported; Guid and any
                    // unlisted kind get the same treatment.
                    dbType = AseDbType.Unsupported;
                    break;
                case PrimitiveTypeKind.DateTime:
                    dbType = AseDbType.DateTime;
                    break;
                case PrimitiveTypeKind.Decimal:
                    dbType = AseDbType.Decimal;
                    break;
                case PrimitiveTypeKind.Double:
                    dbType = AseDbType.Double;
                    break;
                case PrimitiveTypeKind.Guid:
                    dbType = AseDbType.Unsupported;
                    break;
                case PrimitiveTypeKind.Int16:
                    dbType = AseDbType.SmallInt;
                    break;
                case PrimitiveTypeKind.Int32:
                    dbType = AseDbType.Integer;
                    break;
                case PrimitiveTypeKind.Int64:
                    dbType = AseDbType.BigInt;
                    break;
                case PrimitiveTypeKind.SByte:
                    // SByte is mapped to SmallInt rather than TinyInt, which holds the unsigned
                    // Byte, so values from -128 to -1 still fit.
                    dbType = AseDbType.SmallInt;
                    break;
                case PrimitiveTypeKind.Single:
                    dbType = AseDbType.Real;
                    break;
                case PrimitiveTypeKind.String:
                    size = GetParameterSize(type, isOutParam);
                    dbType = GetStringDbType(type);
                    break;
                default:
                    dbType = AseDbType.Unsupported;
                    break;
            }
            return dbType;
        }

        private static int? GetParameterSize(TypeUsage type, bool isOutParam)
        {
            Int32 maxLength;
            if (MetadataHelpers.TryGetMaxLength(type, out maxLength))
            {
                return maxLength;
            }
            // Output parameters with no MaxLength facet get Int32.MaxValue so they always carry a
            // size; input parameters get null and keep whatever size the AseParameter already has.
            return isOutParam ? Int32.MaxValue : (int?)null;
        }

        /// <summary>
        /// Determines the store type to use with an ADO.NET parameter that corresponds to
        /// the given type usage.
        /// </summary>
        /// <param name="type">The type usage.</param>
        /// <returns>The store type name.</returns>
        private static AseDbType GetStringDbType(TypeUsage type)
        {
            AseDbType dbType;
            // The "xml" check ignores case. Size has already been set by the caller before this
            // returns Unsupported.
            if (type.EdmType.Name.ToLowerInvariant() == "xml")
            {
                dbType = AseDbType.Unsupported;
                return dbType;
            }

            // find out whether this is fixed-length
            bool fixedLength;
            // A missing FixedLength facet means variable length, so the result is VarChar or
            // NVarChar.
            if (!MetadataHelpers.TryGetIsFixedLength(type, out fixedLength))
            {
                // by default, assume variable length
                fixedLength = false;
            }

            // find out whether this is a Unicode type
            bool unicode;
            if (!MetadataHelpers.TryGetIsUnicode(type, out unicode))
            {
                // A missing Unicode facet defaults to Unicode. For example, a string with no
                // facets maps to NVarChar.
                unicode = true; // default to Unicode
            }

            if (fixedLength)
            {
                dbType = unicode ? AseDbType.NChar : AseDbType.Char;
            }
            else
            {
                dbType = unicode ? AseDbType.NVarChar : AseDbType.VarChar;
            }
            return dbType;
        }

        /// <summary>
        /// Determines the store type to use with an ADO.NET parameter that corresponds to
        /// the given type usage.
        /// </summary>
        /// <param name="type">The type usage.</param>
        /// <returns>The store type name.</returns>
        private static AseDbType GetBinaryDbType(TypeUsage type)
        {
            bool fixedLength;
            if (!MetadataHelpers.TryGetIsFixedLength(type, out fixedLength))
            {
                // by default, assume variable length
                fixedLength = false;
            }
            // As with strings, a missing FixedLength facet gives VarBinary.
            return fixedLength ? AseDbType.Binary : AseDbType.VarBinary;
        }
    }
}
