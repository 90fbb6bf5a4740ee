using System.Collections.Generic;

namespace Sybase.Data.AseClient
{
    /// <summary>
    /// What a binding variable of a command tree stands for in the generated SQL: the alias of a
    /// table or derived table, or (for a join) the symbols of the join's inputs by variable name.
    /// A join that was wrapped into a derived table keeps its inputs as members that share the
    /// derived table's alias and prefix their column names.
    /// </summary>
    internal sealed class Symbol
    {
        internal readonly string Name;
        internal readonly string Prefix;
        internal Dictionary<string, Symbol> Members;

        internal Symbol(string name, string prefix = "")
        {
            Name = name;
            Prefix = prefix;
        }
    }
}
