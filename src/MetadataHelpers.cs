/*
 * Static helpers that translate EF metadata into provider terms. They turn a parameter mode into
 * an ADO.NET direction, and read a TypeUsage's primitive kind, its nullability and its MaxLength,
 * FixedLength and Unicode facets, looking facets up by exact-case name.
 */
using System;
using System.Data;
using System.Data.Metadata.Edm;

namespace Sybase.Data.AseClient
{
    /// <summary>
    /// Reads the facets and primitive kinds of EDM types for SybaseProviderServices.
    /// </summary>
    internal static class MetadataHelpers
    {
        internal static ParameterDirection ParameterModeToParameterDirection(ParameterMode mode)
        {
            switch (mode)
            {
                case ParameterMode.In:
                    return ParameterDirection.Input;
                case ParameterMode.Out:
                    return ParameterDirection.Output;
                case ParameterMode.InOut:
                    return ParameterDirection.InputOutput;
                case ParameterMode.ReturnValue:
                    return ParameterDirection.ReturnValue;
            }
            // Any mode other than the four named ones throws.
            throw new ArgumentOutOfRangeException("mode");
        }

        internal static bool IsNullable(TypeUsage type)
        {
            Facet facet;
            // A type counts as nullable unless a Nullable facet exists with a non-null value of
            // false.
            return !type.Facets.TryGetValue("Nullable", false, out facet) || facet.Value == null || (bool)facet.Value;
        }

        internal static PrimitiveTypeKind GetPrimitiveTypeKind(TypeUsage type)
        {
            PrimitiveType primitiveType = type.EdmType as PrimitiveType;
            if (primitiveType == null)
            {
                // Non-primitive types, such as entity or row types, throw with the EDM type's
                // name.
                throw new NotSupportedException(type.EdmType.Name);
            }
            return primitiveType.PrimitiveTypeKind;
        }

        internal static bool TryGetMaxLength(TypeUsage type, out int maxLength)
        {
            return TryGetFacet(type, "MaxLength", out maxLength);
        }

        internal static bool TryGetIsFixedLength(TypeUsage type, out bool isFixedLength)
        {
            return TryGetFacet(type, "FixedLength", out isFixedLength);
        }

        internal static bool TryGetIsUnicode(TypeUsage type, out bool isUnicode)
        {
            return TryGetFacet(type, "Unicode", out isUnicode);
        }

        /// <summary>
        /// Returns true only when the facet exists and its value is of type T. Otherwise value is
        /// default(T), so a null facet value or one of another type reads as absent.
        /// </summary>
        private static bool TryGetFacet<T>(TypeUsage type, string name, out T value)
        {
            Facet facet;
            if (type.Facets.TryGetValue(name, false, out facet) && facet.Value is T)
            {
                value = (T)facet.Value;
                return true;
            }
            value = default(T);
            return false;
        }
    }
}
