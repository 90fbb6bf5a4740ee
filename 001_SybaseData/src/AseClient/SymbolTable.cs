/*
 * Holds a stack of case-insensitive name-to-Symbol scopes. EnterScope must run before Add, which
 * writes to the innermost scope. Lookup searches from innermost outward, so inner names hide outer
 * ones.
 */
using System;
using System.Collections.Generic;

namespace Sybase.Data.AseClient
{
	internal sealed class SymbolTable
	{
		#region Fields

		List<Dictionary<string, Symbol>> symbols = new List<Dictionary<string,Symbol>>();
		#endregion

		#region Methods

		internal void EnterScope()
		{
			symbols.Add(new Dictionary<string, Symbol>(StringComparer.OrdinalIgnoreCase));
		}

		internal void ExitScope()
		{
			symbols.RemoveAt(symbols.Count - 1);
		}
		
		internal void Add(string name, Symbol value)
		{
			// Adding a name already in this scope replaces the earlier symbol.
			symbols[symbols.Count - 1][name] = value;
		}

		internal Symbol Lookup(string name)
		{
			for (int i = symbols.Count - 1; i >= 0; i--)
				if (symbols[i].ContainsKey(name))
					return symbols[i][name];

			return null;
		}
		#endregion
	}
}
