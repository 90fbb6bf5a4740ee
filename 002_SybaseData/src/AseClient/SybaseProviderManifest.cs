/*
 * Describes to the Entity Framework metadata layer what an ASE store supports: its primitive
 * types, functions, schema XML and LIKE escaping. The constructor hands the embedded
 * ProviderManifest.xml to the base class and parses the manifest token into a StoreVersion. Store
 * types and functions are read by the base class from that XML and cached here on first request.
 * GetEdmType turns a store column type into a conceptual type with length, precision and Unicode
 * facets. GetStoreType goes the other way, picking an ASE type from the conceptual facets and
 * clamping lengths to fixed ceilings, and the nested TypeHelpers reads bounded facet values for
 * both directions.
 */
using System.Collections.ObjectModel;
using System.Data.Metadata.Edm;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;
using System;

namespace Sybase.Data.AseClient
{
    internal class SybaseProviderManifest : DbXmlEnabledProviderManifest
    {
        #region fields

        /// <summary>
        /// Cache of store types, filled on the first GetStoreTypes call and returned as is on later
        /// calls.
        /// </summary>
        private ReadOnlyCollection<PrimitiveType> _primitiveTypes;

        /// <summary>
        /// Cache of store functions, filled lazily by GetStoreFunctions in the same way.
        /// </summary>
        private ReadOnlyCollection<EdmFunction> _functions;

        /// <summary>
        /// The constructor always replaces this Ase15 initial value with the version parsed from
        /// the manifest token.
        /// </summary>
        private StoreVersion _version = StoreVersion.Ase15;

        /// <summary>
        /// Holds the token exactly as passed to the constructor, assigned only after the token has
        /// parsed successfully.
        /// </summary>
        private string _token = TokenAse15;

        #endregion

        #region constants

        /// <summary>
        /// Provider manifest token for ASE 16.0
        /// </summary>
        internal const string TokenAse16 = "16.";

        /// <summary>
        /// Provider manifest token for ASE 15.0
        /// </summary>
        internal const string TokenAse15 = "15.";

        /// <summary>
        /// Provider manifest token for ASE 12
        /// </summary>
        internal const string TokenAse12 = "12.";

        /// <summary>
        /// Escape character that EscapeLikeText puts before LIKE wildcards and that
        /// SupportsEscapingLikeArgument reports. It must stay equal to LikeEscapeCharToString,
        /// because the fast-path check uses the string form and the escaping loop uses the char.
        /// </summary>
        internal const char LikeEscapeChar = '~';

        /// <summary>
        /// String form of the escape character, needed because the Contains check in EscapeLikeText
        /// takes a string.
        /// </summary>
        internal const string LikeEscapeCharToString = "~";

        /// <summary>
        /// Length ceilings applied by GetStoreType: 8000 for varchar, 4000 for nvarchar and 8000
        /// for binary. A conceptual MaxLength that is unbounded, missing or above the ceiling is
        /// clamped to it.
        /// </summary>
        private const int varcharMaxSize = 2000 * 4;
        /// <summary>
        /// Half the varchar ceiling, 4000, used when the string facets say Unicode.
        /// </summary>
        private const int nvarcharMaxSize = 2000 * 2;
        /// <summary>
        /// 8000, the ceiling shared by binary and varbinary lengths.
        /// </summary>
        private const int binaryMaxSize = 2000 * 4;

        #endregion

        /// <summary>
        /// The base constructor receives the embedded manifest XML first. The token is then parsed,
        /// and any token other than exactly "16.", "15." or "12." makes construction throw.
        /// </summary>
        public SybaseProviderManifest(string manifestToken)
            : base(SybaseProviderManifest.GetProviderManifest())
        {
            _version = StoreVersionUtils.GetStoreVersion(manifestToken);
            _token = manifestToken;
        }

        /// <summary>
        /// Reads the provider manifest from an assembly resource through GetXmlResource, for use by
        /// the base constructor.
        /// </summary>
        internal static XmlReader GetProviderManifest()
        {
            return GetXmlResource("Sybase.Data.AseClient.Resources.SybaseProviderServices.ProviderManifest.xml");
        }

        #region escape like argument

        /// <summary>
        /// Puts '~' before each LIKE wildcard (%, _, [ and ^) and before '~' itself, and sets
        /// usedEscapeChar when anything was prefixed; for example "50%_off" becomes "50~%~_off".
        /// The text must not be null, since Contains is called on it directly.
        /// </summary>
        internal static string EscapeLikeText(string text, bool alwaysEscapeEscapeChar, out bool usedEscapeChar)
        {
            usedEscapeChar = false;
            // Fast path: when no wildcard is present, the original string can be returned with
            // usedEscapeChar still false.
            if (!text.Contains("%") && !text.Contains("_") && !text.Contains("[") && !text.Contains("^"))
            {
                // When alwaysEscapeEscapeChar is false, a lone '~' is left alone, so "a~b" is
                // returned unchanged. When it is true, "a~b" falls through and becomes "a~~b".
                // Once any wildcard is present, every '~' is doubled regardless of the flag.
                if (!alwaysEscapeEscapeChar || !text.Contains(LikeEscapeCharToString)) return text;
            }
            // Capacity starts at the input length and grows as escape characters are added.
            StringBuilder stringBuilder = new StringBuilder(text.Length);
            foreach (char c in text)
            {
                switch (c)
                {
                    case '%':
                    case '[':
                    case '^':
                    case '_':
                    case LikeEscapeChar:
                        // The escape character goes in first; the original character is then
                        // appended by the shared line after the switch.
                        stringBuilder.Append(LikeEscapeChar);
                        usedEscapeChar = true;
                        break;
                }
                stringBuilder.Append(c);
            }
            return stringBuilder.ToString();
        }

        #endregion

        /// <summary>
        /// Serves the base class's requests for store schema XML, returning the definition (.ssdl)
        /// or the mapping (.msl) resource. Any other information type throws ERR_INFORMATIONTYPE.
        /// </summary>
        protected override XmlReader GetDbInformation(string informationType)
        {
            if (informationType == DbProviderManifest.StoreSchemaDefinition)
            {
                return GetStoreSchemaDescription();
            }
            if (informationType == DbProviderManifest.StoreSchemaMapping)
            {
                return GetStoreSchemaMapping();
            }
            throw new AseException(DriverMsgNumber.ERR_INFORMATIONTYPE);
        }

        /// <summary>
        /// Returns the store types the base class parsed from the manifest XML, caching them after
        /// the first call. A StoreVersion outside the three supported ones is rejected before
        /// anything is cached.
        /// </summary>
        public override ReadOnlyCollection<PrimitiveType> GetStoreTypes()
        {
            if (this._primitiveTypes == null)
            {
                if (this._version != StoreVersion.Ase16 && this._version != StoreVersion.Ase15 && this._version != StoreVersion.Ase12)
                {
                    throw new AseException(DriverMsgNumber.ERR_NOSUPPORT);
                }
                this._primitiveTypes = base.GetStoreTypes();
            }
            return this._primitiveTypes;
        }

        /// <summary>
        /// Follows the same lazy, version-checked pattern as GetStoreTypes, for the store functions
        /// declared in the manifest.
        /// </summary>
        public override ReadOnlyCollection<EdmFunction> GetStoreFunctions()
        {
            if (this._functions == null)
            {
                if (this._version != StoreVersion.Ase16 && this._version != StoreVersion.Ase15 && this._version != StoreVersion.Ase12)
                {
                    throw new AseException(DriverMsgNumber.ERR_NOSUPPORT);
                }
                this._functions = base.GetStoreFunctions();
            }
            return this._functions;
        }

        /// <summary>
        /// Maps a store type to its conceptual type. The lower-cased store type name picks the EDM
        /// primitive type from the base map and selects a case below. Fixed-format types return at
        /// once, while string and binary cases only set the kind, Unicode, fixed-length and bound
        /// flags, leaving the shared tail after the switch to build the TypeUsage. A null argument
        /// or a name missing from the map throws.
        /// </summary>
        public override TypeUsage GetEdmType(TypeUsage storeType)
        {
            if (storeType == null)
            {
                throw new AseException(DriverMsgNumber.ERR_ARGUMENTNULL);
            }
            // Lower-casing makes both the map lookup and the switch case-insensitive, so "VARCHAR"
            // and "varchar" behave alike.
            string key = storeType.EdmType.Name.ToLowerInvariant();
            // Names absent from the base class's map are rejected here. Names present in the map
            // but with no case below reach the default branch and throw the same error.
            if (!StoreTypeNameToEdmPrimitiveType.ContainsKey(key))
            {
                throw new AseException(DriverMsgNumber.ERR_NOSUPPORTTYPE);
            }
            PrimitiveType primitiveType = StoreTypeNameToEdmPrimitiveType[key];
            // Defaults for the string and binary branches. Each of those cases sets the kind and
            // overrides what it needs, and isUnicode simply stays at its default for binary types.
            int maxLength = 0;
            bool isUnicode = true;
            bool isFixedLength = false;
            bool isUnbounded = true;
            PrimitiveTypeKind primitiveTypeKind;
            switch (key)
            {
                // Integer and bit types need no length or precision facets, so the default usage
                // of the mapped primitive type is returned.
                case "tinyint":
                case "smallint":
                case "bigint":
                case "bit":
                case "int":
                case "unsigned bigint":
                case "unsigned int":
                case "unsigned smallint":
                    return TypeUsage.CreateDefaultTypeUsage(primitiveType);
                case "varchar":
                    primitiveTypeKind = PrimitiveTypeKind.String;
                    isUnicode = false;
                    isFixedLength = false;
                    // A MaxLength facet on the store type, as in varchar(50), makes the result
                    // bounded at 50; without one the conceptual string is unbounded.
                    isUnbounded = !SybaseProviderManifest.TypeHelpers.TryGetMaxLength(storeType, out maxLength);
                    break;
                case "char":
                    primitiveTypeKind = PrimitiveTypeKind.String;
                    isUnicode = false;
                    isFixedLength = true;
                    isUnbounded = !SybaseProviderManifest.TypeHelpers.TryGetMaxLength(storeType, out maxLength);
                    break;
                case "univarchar":
                case "nvarchar":
                    primitiveTypeKind = PrimitiveTypeKind.String;
                    isUnicode = true;
                    isFixedLength = false;
                    isUnbounded = !SybaseProviderManifest.TypeHelpers.TryGetMaxLength(storeType, out maxLength);
                    break;
                case "unichar":
                case "nchar":
                    primitiveTypeKind = PrimitiveTypeKind.String;
                    isUnicode = true;
                    isFixedLength = true;
                    isUnbounded = !SybaseProviderManifest.TypeHelpers.TryGetMaxLength(storeType, out maxLength);
                    break;
                // text, unitext and image are always treated as unbounded, ignoring any MaxLength
                // facet they carry.
                case "text":
                    primitiveTypeKind = PrimitiveTypeKind.String;
                    isUnicode = false;
                    isFixedLength = false;
                    isUnbounded = true;
                    break;
                case "unitext":
                    primitiveTypeKind = PrimitiveTypeKind.String;
                    isUnicode = true;
                    isFixedLength = false;
                    isUnbounded = true;
                    break;
                // binary and varbinary differ only in the fixed-length flag; both take their bound
                // from MaxLength like the string cases.
                case "binary":
                    primitiveTypeKind = PrimitiveTypeKind.Binary;
                    isFixedLength = true;
                    isUnbounded = !SybaseProviderManifest.TypeHelpers.TryGetMaxLength(storeType, out maxLength);
                    break;
                case "varbinary":
                    primitiveTypeKind = PrimitiveTypeKind.Binary;
                    isFixedLength = false;
                    isUnbounded = !SybaseProviderManifest.TypeHelpers.TryGetMaxLength(storeType, out maxLength);
                    break;
                case "image":
                    primitiveTypeKind = PrimitiveTypeKind.Binary;
                    isFixedLength = false;
                    isUnbounded = true;
                    break;
                case "timestamp":
                    // timestamp maps to a fixed-length binary value of 8 bytes.
                    return TypeUsage.CreateBinaryTypeUsage(primitiveType, true, 8);
                case "float":
                case "real":
                    return TypeUsage.CreateDefaultTypeUsage(primitiveType);
                case "decimal":
                case "numeric":
                    byte precision;
                    byte scale;
                    // Precision and scale are copied only when both facets are present and
                    // bounded. Otherwise the conceptual decimal keeps the factory's default
                    // facets.
                    if (SybaseProviderManifest.TypeHelpers.TryGetPrecision(storeType, out precision) && SybaseProviderManifest.TypeHelpers.TryGetScale(storeType, out scale))
                    {
                        return TypeUsage.CreateDecimalTypeUsage(primitiveType, precision, scale);
                    }
                    return TypeUsage.CreateDecimalTypeUsage(primitiveType);
                case "money":
                    // money is represented as decimal(19,4) and smallmoney as decimal(10,4).
                    return TypeUsage.CreateDecimalTypeUsage(primitiveType, 19, 4);
                case "smallmoney":
                    return TypeUsage.CreateDecimalTypeUsage(primitiveType, 10, 4);
                case "time":
                    // Fractional-second precision follows the store type: 3 for time and 7 for
                    // bigtime, 0 for smalldatetime and date, 7 for bigdatetime and 3 for datetime.
                    return TypeUsage.CreateTimeTypeUsage(primitiveType, new byte?(3));
                case "bigtime":
                    return TypeUsage.CreateTimeTypeUsage(primitiveType, new byte?(7));
                case "smalldatetime":
                case "date":
                    return TypeUsage.CreateDateTimeTypeUsage(primitiveType, new byte?(0));
                case "bigdatetime":
                    return TypeUsage.CreateDateTimeTypeUsage(primitiveType, new byte?(7));
                case "datetime":
                    return TypeUsage.CreateDateTimeTypeUsage(primitiveType, new byte?(3));
                case "sysname":
                    // sysname and longsysname become non-Unicode, variable-length strings of 30
                    // and 255 characters.
                    return TypeUsage.CreateStringTypeUsage(primitiveType, false, false, 30);
                case "longsysname":
                    return TypeUsage.CreateStringTypeUsage(primitiveType, false, false, 255);
                default:
                    throw new AseException(DriverMsgNumber.ERR_NOSUPPORTTYPE);
            }
            // Only the string and binary cases break out of the switch to reach this tail, which
            // chooses the bounded or unbounded factory for the kind.
            if (primitiveTypeKind != PrimitiveTypeKind.Binary)
            {
                if (primitiveTypeKind != PrimitiveTypeKind.String)
                {
                    throw new AseException(DriverMsgNumber.ERR_NOSUPPORTTYPE);
                }
                // The unbounded overload omits MaxLength, so the conceptual type carries no length
                // limit.
                if (isUnbounded)
                {
                    return TypeUsage.CreateStringTypeUsage(primitiveType, isUnicode, isFixedLength);
                }
                return TypeUsage.CreateStringTypeUsage(primitiveType, isUnicode, isFixedLength, maxLength);
            }
            else
            {
                if (isUnbounded)
                {
                    return TypeUsage.CreateBinaryTypeUsage(primitiveType, isFixedLength);
                }
                return TypeUsage.CreateBinaryTypeUsage(primitiveType, isFixedLength, maxLength);
            }
        }

        /// <summary>
        /// Maps a conceptual primitive type to an ASE store type. Numeric kinds go to fixed store
        /// types, decimals default to precision 18 and scale 0, strings and binaries follow their
        /// Unicode, fixed-length and max-length facets, and dates and times follow their precision.
        /// A null argument, a non-primitive type or a kind without a case, such as Guid or
        /// DateTimeOffset, throws.
        /// </summary>
        public override TypeUsage GetStoreType(TypeUsage edmType)
        {
            if (edmType == null)
            {
                throw new AseException(DriverMsgNumber.ERR_ARGUMENTNULL);
            }
            PrimitiveType primitiveType = edmType.EdmType as PrimitiveType;
            if (primitiveType == null)
            {
                throw new AseException(DriverMsgNumber.ERR_NOSUPPORTTYPE);
            }
            ReadOnlyMetadataCollection<Facet> facets = edmType.Facets;
            switch (primitiveType.PrimitiveTypeKind)
            {
                case PrimitiveTypeKind.Boolean:
                    // Store types are looked up by name in the base class's map built from the
                    // manifest, so each name used here must be declared in that XML.
                    return TypeUsage.CreateDefaultTypeUsage(StoreTypeNameToStorePrimitiveType["bit"]);
                case PrimitiveTypeKind.Byte:
                    return TypeUsage.CreateDefaultTypeUsage(StoreTypeNameToStorePrimitiveType["tinyint"]);
                case PrimitiveTypeKind.Int16:
                    return TypeUsage.CreateDefaultTypeUsage(StoreTypeNameToStorePrimitiveType["smallint"]);
                case PrimitiveTypeKind.Int32:
                    return TypeUsage.CreateDefaultTypeUsage(StoreTypeNameToStorePrimitiveType["int"]);
                case PrimitiveTypeKind.Int64:
                    return TypeUsage.CreateDefaultTypeUsage(StoreTypeNameToStorePrimitiveType["bigint"]);
                case PrimitiveTypeKind.Double:
                    return TypeUsage.CreateDefaultTypeUsage(StoreTypeNameToStorePrimitiveType["float"]);
                case PrimitiveTypeKind.Single:
                    return TypeUsage.CreateDefaultTypeUsage(StoreTypeNameToStorePrimitiveType["real"]);
                case PrimitiveTypeKind.Decimal:
                    byte precision;
                    // A decimal with no precision or scale facet becomes decimal(18,0); one with
                    // precision 10 and no scale becomes decimal(10,0).
                    if (!SybaseProviderManifest.TypeHelpers.TryGetPrecision(edmType, out precision))
                    {
                        precision = 18;
                    }
                    byte scale;
                    if (!SybaseProviderManifest.TypeHelpers.TryGetScale(edmType, out scale))
                    {
                        scale = 0;
                    }
                    return TypeUsage.CreateDecimalTypeUsage(StoreTypeNameToStorePrimitiveType["decimal"], precision, scale);
                case PrimitiveTypeKind.Binary:
                    {
                        // A FixedLength facet without a value counts as variable length.
                        bool isFixedLength = facets["FixedLength"].Value != null && (bool)facets["FixedLength"].Value;
                        Facet facet = facets["MaxLength"];
                        // Unbounded, missing or oversized lengths are clamped to 8000. A MaxLength
                        // of 10000 becomes binary(8000) or varbinary(8000), while 200 stays 200.
                        bool isUnbounded = facet.IsUnbounded || facet.Value == null || (int)facet.Value > SybaseProviderManifest.binaryMaxSize;
                        int maxLength = isUnbounded ? SybaseProviderManifest.binaryMaxSize : ((int)facet.Value);
                        TypeUsage result;
                        if (isFixedLength)
                        {
                            result = TypeUsage.CreateBinaryTypeUsage(StoreTypeNameToStorePrimitiveType["binary"], true, maxLength);
                        }
                        else
                        {
                            result = TypeUsage.CreateBinaryTypeUsage(StoreTypeNameToStorePrimitiveType["varbinary"], false, maxLength);
                        }
                        return result;
                    }
                case PrimitiveTypeKind.String:
                    {
                        // A Unicode facet without a value counts as Unicode, so a string with no
                        // facet values becomes nvarchar(4000).
                        bool isUnicode = facets["Unicode"].Value == null || (bool)facets["Unicode"].Value;
                        bool isFixedLength = facets["FixedLength"].Value != null && (bool)facets["FixedLength"].Value;
                        Facet facet = facets["MaxLength"];
                        // The ceiling depends on Unicode. A MaxLength of 5000 exceeds 4000 and
                        // becomes nvarchar(4000) when Unicode, but fits under 8000 and gives
                        // varchar(5000) when not.
                        bool isUnbounded = facet.IsUnbounded || facet.Value == null || (int)facet.Value > ((!isUnicode) ? SybaseProviderManifest.varcharMaxSize : SybaseProviderManifest.nvarcharMaxSize);
                        int maxLength = isUnbounded ? ((!isUnicode) ? SybaseProviderManifest.varcharMaxSize : SybaseProviderManifest.nvarcharMaxSize) : ((int)facet.Value);
                        TypeUsage result;
                        // Unicode and fixed length together pick nchar, nvarchar, char or varchar,
                        // and the facet flags passed to the factory match that choice.
                        if (isUnicode)
                        {
                            if (isFixedLength)
                            {
                                result = TypeUsage.CreateStringTypeUsage(StoreTypeNameToStorePrimitiveType["nchar"], true, true, maxLength);
                            }
                            else
                            {
                                result = TypeUsage.CreateStringTypeUsage(StoreTypeNameToStorePrimitiveType["nvarchar"], true, false, maxLength);
                            }
                        }
                        else if (isFixedLength)
                        {
                            result = TypeUsage.CreateStringTypeUsage(StoreTypeNameToStorePrimitiveType["char"], false, true, maxLength);
                        }
                        else
                        {
                            result = TypeUsage.CreateStringTypeUsage(StoreTypeNameToStorePrimitiveType["varchar"], false, false, maxLength);
                        }
                        return result;
                    }
                case PrimitiveTypeKind.DateTime:
                    {
                        byte dateTimePrecision;
                        // Missing precision counts as 3. Precision 0 gives smalldatetime, 1 to 3
                        // gives datetime with precision 3, and 4 or more gives bigdatetime with
                        // precision 7; so 5 becomes bigdatetime.
                        if (!SybaseProviderManifest.TypeHelpers.TryGetPrecision(edmType, out dateTimePrecision))
                        {
                            dateTimePrecision = 3;
                        }
                        if (dateTimePrecision == 0)
                        {
                            return TypeUsage.CreateDateTimeTypeUsage(StoreTypeNameToStorePrimitiveType["smalldatetime"], new byte?(0));
                        }
                        if (dateTimePrecision <= 3)
                        {
                            return TypeUsage.CreateDateTimeTypeUsage(StoreTypeNameToStorePrimitiveType["datetime"], new byte?(3));
                        }
                        if (dateTimePrecision > 3)
                        {
                            return TypeUsage.CreateDateTimeTypeUsage(StoreTypeNameToStorePrimitiveType["bigdatetime"], new byte?(7));
                        }
                        return TypeUsage.CreateDateTimeTypeUsage(StoreTypeNameToStorePrimitiveType["datetime"], new byte?(3));
                    }
                case PrimitiveTypeKind.Time:
                    {
                        byte timePrecision;
                        // Missing precision counts as 3. Up to 3 yields time with precision 3, and
                        // anything above 3 yields bigtime with precision 7.
                        if (!SybaseProviderManifest.TypeHelpers.TryGetPrecision(edmType, out timePrecision))
                        {
                            timePrecision = 3;
                        }
                        if (timePrecision > 3)
                        {
                            return TypeUsage.CreateTimeTypeUsage(StoreTypeNameToStorePrimitiveType["bigtime"], new byte?(7));
                        }
                        return TypeUsage.CreateTimeTypeUsage(StoreTypeNameToStorePrimitiveType["time"], new byte?(3));
                    }
            }
            // Kinds without a case, such as Guid and DateTimeOffset, end here with
            // ERR_NOSUPPORTTYPE.
            throw new AseException(DriverMsgNumber.ERR_NOSUPPORTTYPE);
        }

        /// <summary>
        /// Loads the mapping (.msl) resource for the StoreSchemaMapping request.
        /// </summary>
        private XmlReader GetStoreSchemaMapping()
        {
            return GetXmlResource("Sybase.Data.AseClient.Resources.SybaseProviderServices.StoreSchemaMapping.msl");
        }

        /// <summary>
        /// Loads the definition (.ssdl) resource for the StoreSchemaDefinition request.
        /// </summary>
        private XmlReader GetStoreSchemaDescription()
        {
            string resourceName = "Sybase.Data.AseClient.Resources.SybaseProviderServices.StoreSchemaDefinition.ssdl";
            return GetXmlResource(resourceName);
        }

        /// <summary>
        /// Opens an embedded resource of this assembly by its full name and wraps the stream in an
        /// XmlReader. Disposing the returned reader is left to the caller.
        /// </summary>
        internal static XmlReader GetXmlResource(string resourceName)
        {
            Assembly executingAssembly = Assembly.GetExecutingAssembly();
            Stream manifestResourceStream = executingAssembly.GetManifestResourceStream(resourceName);
            return XmlReader.Create(manifestResourceStream);
        }

        #region escape like functions

        /// <summary>
        /// Reports that LIKE arguments can be escaped, with '~' as the character that
        /// EscapeLikeArgument inserts.
        /// </summary>
        public override bool SupportsEscapingLikeArgument(out char escapeCharacter)
        {
            escapeCharacter = LikeEscapeChar;
            return true;
        }

        /// <summary>
        /// Always escapes '~' as well, so the argument matches literally: "a~b%" becomes "a~~b~%".
        /// </summary>
        public override string EscapeLikeArgument(string argument)
        {
            bool usedEscapeChar;
            return EscapeLikeText(argument, true, out usedEscapeChar);
        }
        #endregion

        /// <summary>
        /// Reads bounded facet values from a TypeUsage. Each method returns false with a zero out
        /// value when the facet is absent, unbounded or has a null value.
        /// </summary>
        private class TypeHelpers
        {
            public static bool TryGetPrecision(TypeUsage tu, out byte precision)
            {
                precision = 0;
                Facet facet;
                // Facet names are matched case-sensitively because ignoreCase is false. Unboxing
                // requires the stored value to be a byte.
                if (tu.Facets.TryGetValue("Precision", false, out facet) && !facet.IsUnbounded && facet.Value != null)
                {
                    precision = (byte)facet.Value;
                    return true;
                }
                return false;
            }

            public static bool TryGetMaxLength(TypeUsage tu, out int maxLength)
            {
                maxLength = 0;
                Facet facet;
                if (tu.Facets.TryGetValue("MaxLength", false, out facet) && !facet.IsUnbounded && facet.Value != null)
                {
                    // The MaxLength value is unboxed as an int, so the facet must hold an int.
                    maxLength = (int)facet.Value;
                    return true;
                }
                return false;
            }

            public static bool TryGetScale(TypeUsage tu, out byte scale)
            {
                scale = 0;
                Facet facet;
                if (tu.Facets.TryGetValue("Scale", false, out facet) && !facet.IsUnbounded && facet.Value != null)
                {
                    // Scale is unboxed as a byte, in the same way as precision.
                    scale = (byte)facet.Value;
                    return true;
                }
                return false;
            }
        }
    }
}
