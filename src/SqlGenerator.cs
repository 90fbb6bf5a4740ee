using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.Common.CommandTrees;
using System.Data.Metadata.Edm;

namespace Sybase.Data.AseClient
{
    /// <summary>
    /// Turns EF command trees into command text for SybaseProviderServices. Only function trees
    /// (stored procedures) are generated so far; query and DML trees are not (see the README).
    /// </summary>
    internal static class SqlGenerator
    {
        internal static string GenerateSql(DbCommandTree tree, out List<DbParameter> parameters, out CommandType commandType)
        {
            parameters = null;
            DbFunctionCommandTree functionTree = tree as DbFunctionCommandTree;
            if (functionTree == null)
            {
                throw new NotSupportedException(tree.GetType().Name);
            }
            EdmFunction function = functionTree.EdmFunction;
            MetadataProperty property;
            string name = function.MetadataProperties.TryGetValue("StoreFunctionNameAttribute", false, out property)
                && property.Value != null ? (string)property.Value : function.Name;
            string schema = function.MetadataProperties.TryGetValue("Schema", false, out property) ? property.Value as string : null;
            commandType = CommandType.StoredProcedure;
            return string.IsNullOrEmpty(schema) ? name : schema + "." + name;
        }
    }
}
