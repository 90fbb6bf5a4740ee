/*
 * GenerateSql chooses a path by tree type. For query trees, Relation walks the relational nodes
 * recursively and builds one Select object per level. Each node is merged into its input's Select
 * when the clause it adds can join it; otherwise Wrap nests that Select as a derived table. Expr
 * renders scalar nodes, resolving variable and property references through the shared symbol table
 * to alias-qualified columns. The symbol table, parameter list and alias counter live on the
 * instance, so one generator serves one tree. DML trees route constants through Value into the
 * parameter list handed back to the caller.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.Common.CommandTrees;
using System.Data.Metadata.Edm;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Sybase.Data.AseClient
{
    /// <summary>
    /// Turns EF command trees into command text for SybaseProviderServices: function trees into
    /// stored-procedure calls, query trees into one SELECT (nested where a node cannot join the
    /// select below it), and insert, update and delete trees into statements whose values are
    /// parameters, followed by a SELECT of the values the tree's returning clause asks for.
    /// </summary>
    internal sealed class SqlGenerator
    {
        /// <summary>
        /// Maps each binding variable to the Symbol its columns are rendered through. Relation,
        /// Input, Join, GroupBy and the DML methods add entries, and Resolve looks them up.
        /// </summary>
        private readonly SymbolTable symbols = new SymbolTable();
        /// <summary>
        /// Null for query trees. For DML trees it is the same list GenerateSql returns through its
        /// out parameter, so every parameter Value appends reaches the caller.
        /// </summary>
        private List<DbParameter> parameters;
        /// <summary>
        /// Backs NextAlias and only grows, so the aliases S1, S2, ... are unique within one
        /// generator.
        /// </summary>
        private int aliasCount;

        /// <summary>One SELECT being built; Row is what a variable bound to its rows stands for (null once projected).</summary>
        private sealed class Select
        {
            internal bool Distinct;
            /// <summary>
            /// Each clause is SQL text, or null when absent; Top holds the rendered limit
            /// expression.
            /// </summary>
            internal string Top, Columns, From, Where, GroupBy, OrderBy;
            internal Symbol Row;

            public override string ToString()
            {
                SqlWriter w = new SqlWriter(new StringBuilder());
                // Null Columns renders as *. DISTINCT and TOP come before the list, so Distinct
                // with Top "10" and Columns a gives SELECT DISTINCT TOP 10 a.
                w.Write("SELECT " + (Distinct ? "DISTINCT " : "") + (Top != null ? "TOP " + Top + " " : "") + (Columns ?? "*"));
                w.Write("\r\n");
                w.Write("FROM " + From);
                // Clauses follow SQL order WHERE, GROUP BY, ORDER BY, each on its own
                // CRLF-separated line and only when set.
                if (Where != null) { w.Write("\r\n"); w.Write("WHERE " + Where); }
                if (GroupBy != null) { w.Write("\r\n"); w.Write("GROUP BY " + GroupBy); }
                if (OrderBy != null) { w.Write("\r\n"); w.Write("ORDER BY " + OrderBy); }
                return w.ToString();
            }
        }

        internal static string GenerateSql(DbCommandTree tree, out List<DbParameter> parameters, out CommandType commandType)
        {
            // Parameters stay null for query and function trees; only DML trees get a list.
            parameters = null;
            commandType = CommandType.Text;
            SqlGenerator g = new SqlGenerator();
            // Entered before any symbol is added; the generator is built per call and used for
            // this one tree.
            g.symbols.EnterScope();
            if (tree is DbQueryCommandTree)
            {
                // The outermost select's alias is Q, and ToString renders the finished Select as
                // the whole command text.
                return g.Relation(((DbQueryCommandTree)tree).Query, "Q").ToString();
            }
            // Created before the DML branches so Value can append to it while the caller holds the
            // same list.
            g.parameters = parameters = new List<DbParameter>();
            if (tree is DbInsertCommandTree)
            {
                return g.Insert((DbInsertCommandTree)tree);
            }
            if (tree is DbUpdateCommandTree)
            {
                return g.Update((DbUpdateCommandTree)tree);
            }
            if (tree is DbDeleteCommandTree)
            {
                return g.Delete((DbDeleteCommandTree)tree);
            }
            DbFunctionCommandTree functionTree = tree as DbFunctionCommandTree;
            if (functionTree == null)
            {
                // Any other tree kind is rejected with its type name.
                throw new NotSupportedException(tree.GetType().Name);
            }
            EdmFunction function = functionTree.EdmFunction;
            MetadataProperty property;
            string name = FunctionName(function);
            // A Schema value that is not a string reads as null, giving the bare name. With schema
            // sales and function GetOrders the text is sales.GetOrders, and FunctionName applies
            // any StoreFunctionNameAttribute first.
            string schema = function.MetadataProperties.TryGetValue("Schema", false, out property) ? property.Value as string : null;
            commandType = CommandType.StoredProcedure;
            return string.IsNullOrEmpty(schema) ? name : schema + "." + name;
        }

        #region relational nodes

        /// <summary>
        /// Returns a Select for one relational node. The alias names the table or derived table
        /// when this node opens a new FROM, and most cases take their input's Select and add one
        /// clause to it.
        /// </summary>
        private Select Relation(DbExpression e, string alias)
        {
            Select s;
            switch (e.ExpressionKind)
            {
                case DbExpressionKind.Scan:
                    // A scan opens a fresh select FROM the table under the alias, and its row
                    // symbol carries that alias, so columns render as alias.column.
                    return new Select { From = Table(((DbScanExpression)e).Target) + " " + alias, Row = new Symbol(alias) };
                case DbExpressionKind.Filter:
                    DbFilterExpression filter = (DbFilterExpression)e;
                    // WHERE cannot be put on top of GROUP BY, TOP or DISTINCT without changing
                    // which rows it filters, so such inputs are wrapped first: filtering a TOP 5
                    // select gives SELECT * FROM (SELECT TOP 5 ...) v WHERE ...
                    s = Input(filter.Input.Expression, filter.Input.VariableName, x => x.GroupBy != null || x.Top != null || x.Distinct);
                    string predicate = Expr(filter.Predicate);
                    // A second filter on the same select ANDs with the first, so an existing WHERE
                    // a becomes (a) AND b.
                    s.Where = s.Where == null ? predicate : "(" + s.Where + ") AND " + predicate;
                    return s;
                case DbExpressionKind.Project:
                    DbProjectExpression project = (DbProjectExpression)e;
                    // Only DISTINCT forces a wrap, because replacing the column list would change
                    // what DISTINCT compares.
                    s = Input(project.Input.Expression, project.Input.VariableName, x => x.Distinct);
                    // Projecting the bare variable leaves the select unchanged. Otherwise the
                    // columns are set and Row is cleared, so any later consumer goes through Input
                    // or Join and wraps the select before referencing its columns.
                    if (!(project.Projection is DbVariableReferenceExpression))
                    {
                        s.Columns = Columns(project.Projection);
                        s.Row = null;
                    }
                    return s;
                case DbExpressionKind.Sort:
                    DbSortExpression sort = (DbSortExpression)e;
                    // Inputs with TOP or DISTINCT are wrapped first; otherwise this ORDER BY
                    // replaces any earlier one on the select.
                    s = Input(sort.Input.Expression, sort.Input.VariableName, x => x.Top != null || x.Distinct);
                    // Each key renders as its expression followed by ASC or DESC, and keys are
                    // separated by commas.
                    s.OrderBy = string.Join(", ", sort.SortOrder.Select(k => Expr(k.Expression) + (k.Ascending ? " ASC" : " DESC")));
                    return s;
                case DbExpressionKind.Limit:
                    // TOP applies after the select's ORDER BY, so it joins the select below unless that has a TOP already.
                    DbLimitExpression limit = (DbLimitExpression)e;
                    s = Relation(limit.Argument, alias);
                    // An existing TOP is nested under a fresh alias, so TOP 3 over a TOP 10 select
                    // becomes SELECT TOP 3 * FROM (SELECT TOP 10 ...) S1. The inner ORDER BY is
                    // kept because that select has TOP.
                    if (s.Top != null) s = Wrap(s, NextAlias(), limit.Argument);
                    // The limit renders through Expr, so a constant gives a number and a parameter
                    // reference gives @name.
                    s.Top = Expr(limit.Limit);
                    return s;
                case DbExpressionKind.Distinct:
                    DbDistinctExpression distinct = (DbDistinctExpression)e;
                    s = Relation(distinct.Argument, alias);
                    // SQL applies DISTINCT before TOP, so DISTINCT over a select that already has
                    // TOP must be nested to keep TOP first.
                    if (s.Top != null) s = Wrap(s, NextAlias(), distinct.Argument);
                    s.Distinct = true;
                    return s;
                case DbExpressionKind.GroupBy:
                    return GroupBy((DbGroupByExpression)e);
                case DbExpressionKind.InnerJoin:
                case DbExpressionKind.LeftOuterJoin:
                case DbExpressionKind.FullOuterJoin:
                case DbExpressionKind.CrossJoin:
                    // A join's row symbol has no name and one member per input variable, filled by
                    // Join; columns of the inputs resolve through those members.
                    Symbol row = new Symbol(null) { Members = new Dictionary<string, Symbol>() };
                    return new Select { From = Join(e, row), Row = row };
                case DbExpressionKind.UnionAll:
                case DbExpressionKind.Intersect:
                case DbExpressionKind.Except:
                    DbBinaryExpression set = (DbBinaryExpression)e;
                    // Each side is a full select under its own fresh alias, and the combined text
                    // becomes a derived table named by the alias.
                    string op = e.ExpressionKind == DbExpressionKind.UnionAll ? "UNION ALL" : e.ExpressionKind == DbExpressionKind.Intersect ? "INTERSECT" : "EXCEPT";
                    return new Select
                    {
                        From = "(" + Relation(set.Left, NextAlias()) + "\r\n" + op + "\r\n" + Relation(set.Right, NextAlias()) + ") " + alias,
                        Row = new Symbol(alias)
                    };
            }
            // Any other relational kind throws with its kind name.
            throw new NotSupportedException(e.ExpressionKind.ToString());
        }

        /// <summary>
        /// The select for a binding's input, wrapped into a derived table named after the variable when
        /// it was projected or when wrap says the caller's clause cannot join it; the variable is bound to its rows.
        /// </summary>
        private Select Input(DbExpression input, string variable, Func<Select, bool> wrap)
        {
            // The input's select uses the variable as its alias, so a merged scan reads FROM t v
            // and v.col resolves.
            Select s = Relation(input, variable);
            // A null Row means the input was projected or grouped and has no addressable row.
            // Wrapping gives it one named after the variable.
            if (s.Row == null || wrap(s)) s = Wrap(s, variable, input);
            // Bound after any wrap, so the variable resolves to the derived table's row rather
            // than the inner one.
            symbols.Add(variable, s.Row);
            return s;
        }

        private Select Wrap(Select s, string alias, DbExpression input)
        {
            Symbol row = new Symbol(alias);
            // A derived table's rows have no order; ORDER BY stays only where it decides which rows TOP keeps.
            if (s.Top == null) s.OrderBy = null;
            if (s.Columns == null && s.Row != null && s.Row.Members != null)
            {
                // SELECT * over a join would repeat column names: each input's columns get its variable's name as a prefix.
                List<string> columns = new List<string>();
                // With join inputs a and b that both have a column Id, the inner select lists a.Id
                // AS a_Id, b.Id AS b_Id, and member a of the new row resolves Id as alias.a_Id.
                row.Members = Flatten(s.Row, ElementType(input), alias, "", columns);
                s.Columns = string.Join(", ", columns);
            }
            // The rendered select becomes the FROM of a new, otherwise empty select whose row is
            // the fresh symbol.
            return new Select { From = "(" + s + ") " + alias, Row = row };
        }

        /// <summary>
        /// Walks the join's row type property by property. A nested join recurses with a longer
        /// prefix such as a_b_, and a leaf input emits one aliased column per property of its
        /// element type.
        /// </summary>
        private Dictionary<string, Symbol> Flatten(Symbol join, EdmType rowType, string alias, string prefix, List<string> columns)
        {
            Dictionary<string, Symbol> members = new Dictionary<string, Symbol>();
            foreach (EdmProperty p in ((RowType)rowType).Properties)
            {
                // Every row property needs a member here; Join adds one for each input variable.
                Symbol inner = join.Members[p.Name];
                Symbol member = new Symbol(alias, prefix + p.Name + "_");
                if (inner.Members != null)
                {
                    member.Members = Flatten(inner, p.TypeUsage.EdmType, alias, member.Prefix, columns);
                }
                else
                {
                    // The leaf type is read as a StructuralType, and only its EdmProperty members
                    // produce columns, so members of other kinds are skipped.
                    foreach (EdmProperty c in ((StructuralType)p.TypeUsage.EdmType).Members.OfType<EdmProperty>())
                        columns.Add(Column(inner, c.Name) + " AS " + Quote(member.Prefix + c.Name));
                }
                members[p.Name] = member;
            }
            return members;
        }

        private string Join(DbExpression e, Symbol row)
        {
            DbJoinExpression join = e as DbJoinExpression;
            // A two-way join has Left and Right, while a cross join may have any number of inputs.
            IList<DbExpressionBinding> inputs = join != null ? new[] { join.Left, join.Right } : ((DbCrossJoinExpression)e).Inputs;
            // A cross join separates its inputs with commas, giving FROM a, b.
            string keyword = e.ExpressionKind == DbExpressionKind.InnerJoin ? " INNER JOIN " : e.ExpressionKind == DbExpressionKind.LeftOuterJoin
                ? " LEFT OUTER JOIN " : e.ExpressionKind == DbExpressionKind.FullOuterJoin ? " FULL OUTER JOIN " : ", ";
            StringBuilder text = new StringBuilder();
            foreach (DbExpressionBinding input in inputs)
            {
                Select s = Relation(input.Expression, input.VariableName);
                Symbol symbol = s.Row;
                // A nested join's FROM is parenthesized so its own ON clause stays with it.
                string source = s.Row != null && s.Row.Members != null ? "(" + s.From + ")" : s.From;
                // Any clause beyond a bare FROM, or a missing row, keeps the input from being
                // inlined in the FROM list, so it is wrapped under its variable name.
                if (s.Row == null || s.Columns != null || s.Where != null || s.OrderBy != null || s.Top != null || s.Distinct || s.GroupBy != null)
                {
                    s = Wrap(s, input.VariableName, input.Expression);
                    symbol = s.Row;
                    source = s.From;
                }
                // Each variable is bound both in the symbol table and as a member of the join row,
                // so a direct reference and a reference through the row both resolve.
                symbols.Add(input.VariableName, symbol);
                row.Members[input.VariableName] = symbol;
                // The keyword goes between inputs, never before the first.
                text.Append(text.Length == 0 ? "" : keyword).Append(source);
            }
            // ON is rendered after every input is bound, so the condition can reference any of
            // them.
            if (join != null) text.Append(" ON " + Expr(join.JoinCondition));
            return text.ToString();
        }

        private Select GroupBy(DbGroupByExpression g)
        {
            // GROUP BY over a grouped, TOP or DISTINCT select would change its meaning, so such
            // inputs are wrapped first.
            Select s = Input(g.Input.Expression, g.Input.VariableName, x => x.GroupBy != null || x.Top != null || x.Distinct);
            // The group variable stands for the same rows as the input variable, so aggregate
            // arguments written against it resolve too.
            symbols.Add(g.Input.GroupVariableName, s.Row);
            ReadOnlyMetadataCollection<EdmProperty> names = ((RowType)ElementType(g)).Properties;
            List<string> keys = g.Keys.Select(Expr).ToList();
            // Keys are named after the first properties of the result row and aggregates after the
            // rest, in order.
            List<string> columns = keys.Select((k, i) => k + " AS " + Quote(names[i].Name)).ToList();
            foreach (DbFunctionAggregate a in g.Aggregates)
            {
                // names[columns.Count] is read before the Add, so with one key the first aggregate
                // takes property 1: k AS key, COUNT(x) AS cnt. BigCount is written as COUNT.
                columns.Add(FunctionName(a.Function) + "(" + (a.Distinct ? "DISTINCT " : "") + string.Join(", ", a.Arguments.Select(Expr))
                    + ") AS " + Quote(names[columns.Count].Name));
            }
            s.Columns = string.Join(", ", columns);
            // With no keys there is no GROUP BY, and the aggregates run over the whole input.
            s.GroupBy = keys.Count > 0 ? string.Join(", ", keys) : null;
            // The input's ORDER BY is dropped, and clearing Row makes any later clause wrap the
            // grouped select.
            s.OrderBy = null;
            s.Row = null;
            return s;
        }

        private string Columns(DbExpression projection)
        {
            DbNewInstanceExpression row = projection as DbNewInstanceExpression;
            // Only a new row instance is accepted; anything else throws with its expression kind.
            if (row == null || !(row.ResultType.EdmType is RowType))
            {
                throw new NotSupportedException(projection.ExpressionKind.ToString());
            }
            ReadOnlyMetadataCollection<EdmProperty> names = ((RowType)row.ResultType.EdmType).Properties;
            // A predicate argument is turned into a 1 or 0 value with CASE WHEN p THEN 1 ELSE 0
            // END, and each argument is named after its row property in the same position.
            return string.Join(", ", row.Arguments.Select((a, i) => (IsPredicate(a) ? "CASE WHEN " + Expr(a) + " THEN 1 ELSE 0 END" : Expr(a))
                + " AS " + Quote(names[i].Name)));
        }

        #endregion

        #region scalar nodes

        private string Expr(DbExpression e)
        {
            switch (e.ExpressionKind)
            {
                case DbExpressionKind.Constant:
                    return Literal(((DbConstantExpression)e).Value);
                case DbExpressionKind.Null:
                    return "NULL";
                case DbExpressionKind.ParameterReference:
                    // A parameter reference renders as its name with @ in front.
                    return "@" + ((DbParameterReferenceExpression)e).ParameterName;
                case DbExpressionKind.Property:
                    DbPropertyExpression property = (DbPropertyExpression)e;
                    // The instance must resolve to a bound symbol; otherwise the column cannot be
                    // qualified and the instance kind is reported.
                    Symbol symbol = Resolve(property.Instance);
                    if (symbol == null) throw new NotSupportedException(property.Instance.ExpressionKind.ToString());
                    return Column(symbol, property.Property.Name);
                case DbExpressionKind.Equals: return Binary(e, " = ");
                case DbExpressionKind.NotEquals: return Binary(e, " <> ");
                case DbExpressionKind.LessThan: return Binary(e, " < ");
                case DbExpressionKind.LessThanOrEquals: return Binary(e, " <= ");
                case DbExpressionKind.GreaterThan: return Binary(e, " > ");
                case DbExpressionKind.GreaterThanOrEquals: return Binary(e, " >= ");
                case DbExpressionKind.And: return Binary(e, " AND ");
                case DbExpressionKind.Or: return Binary(e, " OR ");
                case DbExpressionKind.Plus: return Binary(e, " + ");
                case DbExpressionKind.Minus: return Binary(e, " - ");
                case DbExpressionKind.Multiply: return Binary(e, " * ");
                case DbExpressionKind.Divide: return Binary(e, " / ");
                case DbExpressionKind.Modulo: return Binary(e, " % ");
                case DbExpressionKind.UnaryMinus:
                    // Parenthesized so that -x keeps its meaning inside a larger expression.
                    return "(-" + Expr(((DbArithmeticExpression)e).Arguments[0]) + ")";
                case DbExpressionKind.Not:
                    return "NOT " + Expr(((DbUnaryExpression)e).Argument);
                case DbExpressionKind.IsNull:
                    return "(" + Expr(((DbUnaryExpression)e).Argument) + " IS NULL)";
                case DbExpressionKind.Like:
                    DbLikeExpression like = (DbLikeExpression)e;
                    // ESCAPE is added only when the escape expression is not a null expression.
                    return "(" + Expr(like.Argument) + " LIKE " + Expr(like.Pattern)
                        + (like.Escape.ExpressionKind == DbExpressionKind.Null ? "" : " ESCAPE " + Expr(like.Escape)) + ")";
                case DbExpressionKind.Case:
                    DbCaseExpression c = (DbCaseExpression)e;
                    StringBuilder text = new StringBuilder("CASE");
                    // When and Then are parallel lists, and each pair becomes one WHEN ... THEN.
                    for (int i = 0; i < c.When.Count; i++)
                        text.Append(" WHEN " + Expr(c.When[i]) + " THEN " + Expr(c.Then[i]));
                    // A null Else is left out, and SQL then yields NULL when no branch matches.
                    if (c.Else.ExpressionKind != DbExpressionKind.Null) text.Append(" ELSE " + Expr(c.Else));
                    return text.Append(" END").ToString();
                case DbExpressionKind.Cast:
                    // Sybase convert takes the target type first, and StoreType supplies it from
                    // the result type: an Int32 cast gives convert(int, x).
                    return "convert(" + StoreType(e.ResultType) + ", " + Expr(((DbCastExpression)e).Argument) + ")";
                case DbExpressionKind.Function:
                    return Function((DbFunctionExpression)e);
                case DbExpressionKind.Element:
                    // An element becomes a parenthesized full select under a fresh alias, used as
                    // a scalar subquery.
                    return "(" + Relation(((DbElementExpression)e).Argument, NextAlias()) + ")";
                case DbExpressionKind.IsEmpty:
                    return "NOT EXISTS (" + Relation(((DbIsEmptyExpression)e).Argument, NextAlias()) + ")";
            }
            throw new NotSupportedException(e.ExpressionKind.ToString());
        }

        /// <summary>
        /// Arithmetic nodes keep their operands in Arguments, and comparison and logical nodes keep
        /// them in Left and Right; both render as a parenthesized (a op b).
        /// </summary>
        private string Binary(DbExpression e, string op)
        {
            DbArithmeticExpression arithmetic = e as DbArithmeticExpression;
            if (arithmetic != null) return "(" + Expr(arithmetic.Arguments[0]) + op + Expr(arithmetic.Arguments[1]) + ")";
            DbBinaryExpression b = (DbBinaryExpression)e;
            return "(" + Expr(b.Left) + op + Expr(b.Right) + ")";
        }

        /// <summary>
        /// These are the kinds Columns wraps in CASE so that they yield 1 or 0 in a select list.
        /// </summary>
        private static bool IsPredicate(DbExpression e)
        {
            switch (e.ExpressionKind)
            {
                case DbExpressionKind.Equals: case DbExpressionKind.NotEquals: case DbExpressionKind.LessThan:
                case DbExpressionKind.LessThanOrEquals: case DbExpressionKind.GreaterThan: case DbExpressionKind.GreaterThanOrEquals:
                case DbExpressionKind.And: case DbExpressionKind.Or: case DbExpressionKind.Not: case DbExpressionKind.IsNull:
                case DbExpressionKind.Like: case DbExpressionKind.IsEmpty:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// A variable resolves through the symbol table. A property resolves through the Members of
        /// its resolved instance, which is how join inputs are reached. Anything else, including a
        /// property of a plain row, returns null.
        /// </summary>
        private Symbol Resolve(DbExpression e)
        {
            if (e.ExpressionKind == DbExpressionKind.VariableReference)
            {
                return symbols.Lookup(((DbVariableReferenceExpression)e).VariableName);
            }
            if (e.ExpressionKind == DbExpressionKind.Property)
            {
                Symbol instance = Resolve(((DbPropertyExpression)e).Instance);
                Symbol member;
                if (instance != null && instance.Members != null && instance.Members.TryGetValue(((DbPropertyExpression)e).Property.Name, out member))
                    return member;
            }
            return null;
        }

        private string Function(DbFunctionExpression f)
        {
            // All arguments are rendered first and in order, even in cases that use only some of
            // them.
            List<string> a = f.Arguments.Select(Expr).ToList();
            if (f.Function.NamespaceName != "Edm")
            {
                // A non-Edm (store) function is called by its store name with all its arguments.
                return FunctionName(f.Function) + "(" + string.Join(", ", a) + ")";
            }
            switch (f.Function.Name)
            {
                case "Concat": return "(" + a[0] + " + " + a[1] + ")";
                // charindex takes the searched-for string first, so Contains(s, t) becomes
                // charindex(t, s) > 0, and StartsWith requires position 1.
                case "Contains": return "(charindex(" + a[1] + ", " + a[0] + ") > 0)";
                case "StartsWith": return "(charindex(" + a[1] + ", " + a[0] + ") = 1)";
                // EndsWith compares the last char_length(t) characters of s with t.
                case "EndsWith": return "(right(" + a[0] + ", char_length(" + a[1] + ")) = " + a[1] + ")";
                // IndexOf passes its two arguments in the order given.
                case "IndexOf": return "charindex(" + a[0] + ", " + a[1] + ")";
                case "Length": return "char_length(" + a[0] + ")";
                case "Trim": return "ltrim(rtrim(" + a[0] + "))";
                case "Replace": return "str_replace(" + string.Join(", ", a) + ")";
                case "ToUpper": return "upper(" + a[0] + ")";
                case "ToLower": return "lower(" + a[0] + ")";
                // Round without a digit count rounds to 0 places.
                case "Round": return "round(" + a[0] + ", " + (a.Count > 1 ? a[1] : "0") + ")";
                case "CurrentDateTime": return "getdate()";
                case "Year": case "Month": case "Day": case "Hour": case "Minute": case "Second": case "Millisecond":
                    // The lower-cased Edm name is used as the datepart name, so Year gives
                    // datepart(year, x).
                    return "datepart(" + f.Function.Name.ToLowerInvariant() + ", " + a[0] + ")";
                case "Substring": case "Left": case "Right": case "LTrim": case "RTrim": case "Reverse":
                case "Abs": case "Ceiling": case "Floor": case "Power":
                    // These map to the lower-cased function of the same name with the same
                    // arguments.
                    return f.Function.Name.ToLowerInvariant() + "(" + string.Join(", ", a) + ")";
            }
            throw new NotSupportedException(f.Function.FullName);
        }

        private static string FunctionName(EdmFunction function)
        {
            if (function.NamespaceName == "Edm")
            {
                // Edm aggregates use their upper-cased name, so Sum gives SUM and BigCount gives
                // COUNT.
                return function.Name == "BigCount" ? "COUNT" : function.Name.ToUpperInvariant();
            }
            MetadataProperty property;
            // Store functions use the StoreFunctionNameAttribute value when one is set, otherwise
            // their own name.
            return function.MetadataProperties.TryGetValue("StoreFunctionNameAttribute", false, out property)
                && property.Value != null ? (string)property.Value : function.Name;
        }

        private static string Literal(object value)
        {
            // Single quotes are doubled, so it's becomes 'it''s'.
            if (value is string) return "'" + ((string)value).Replace("'", "''") + "'";
            if (value is bool) return (bool)value ? "1" : "0";
            // DateTime keeps milliseconds in an invariant yyyy-MM-dd HH:mm:ss.fff string.
            if (value is DateTime) return "'" + ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture) + "'";
            if (value is TimeSpan) return "'" + ((TimeSpan)value).ToString("hh\\:mm\\:ss\\.fff", CultureInfo.InvariantCulture) + "'";
            // The bytes {1, 171} give 0x01AB.
            if (value is byte[]) return "0x" + BitConverter.ToString((byte[])value).Replace("-", "");
            // R gives round-trip digits with an invariant dot, so 0.1 renders as 0.1 in every
            // culture.
            if (value is double) return ((double)value).ToString("R", CultureInfo.InvariantCulture);
            if (value is float) return ((float)value).ToString("R", CultureInfo.InvariantCulture);
            // Other values, such as integers and decimals, use invariant formatting.
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        private static string StoreType(TypeUsage type)
        {
            int length;
            bool flag;
            switch (MetadataHelpers.GetPrimitiveTypeKind(type))
            {
                case PrimitiveTypeKind.Boolean: return "bit";
                case PrimitiveTypeKind.Byte: return "tinyint";
                case PrimitiveTypeKind.Int16: return "smallint";
                case PrimitiveTypeKind.Int32: return "int";
                case PrimitiveTypeKind.Int64: return "bigint";
                case PrimitiveTypeKind.Single: return "real";
                case PrimitiveTypeKind.Double: return "float";
                case PrimitiveTypeKind.DateTime: return "datetime";
                case PrimitiveTypeKind.Time: return "time";
                case PrimitiveTypeKind.Decimal:
                    Facet precision, scale;
                    // Missing or null Precision and Scale facets default to 18 and 0, giving
                    // decimal(18, 0).
                    return "decimal(" + (type.Facets.TryGetValue("Precision", false, out precision) && precision.Value != null ? precision.Value : 18) + ", "
                        + (type.Facets.TryGetValue("Scale", false, out scale) && scale.Value != null ? scale.Value : 0) + ")";
                case PrimitiveTypeKind.Binary:
                    // Binary without MaxLength becomes varbinary(8000).
                    return "varbinary(" + (MetadataHelpers.TryGetMaxLength(type, out length) ? length : 8000) + ")";
                case PrimitiveTypeKind.String:
                    // A string is Unicode unless its facet says false. Without MaxLength, Unicode
                    // gives nvarchar(4000) and other strings give varchar(8000).
                    bool unicode = !MetadataHelpers.TryGetIsUnicode(type, out flag) || flag;
                    return (unicode ? "nvarchar(" : "varchar(") + (MetadataHelpers.TryGetMaxLength(type, out length) ? length : unicode ? 4000 : 8000) + ")";
            }
            // Kinds not listed, such as Guid, throw with the type name.
            throw new NotSupportedException(type.EdmType.Name);
        }

        #endregion

        #region insert, update, delete

        private string Insert(DbInsertCommandTree tree)
        {
            // The target is bound to a symbol with no name, so its columns render unqualified, as
            // the INSERT needs.
            symbols.Add(tree.Target.VariableName, new Symbol(null));
            string table = Table(((DbScanExpression)tree.Target.Expression).Target);
            SqlWriter w = new SqlWriter(new StringBuilder());
            Dictionary<string, string> values = new Dictionary<string, string>();
            foreach (DbSetClause set in tree.SetClauses)
                values[((DbPropertyExpression)set.Property).Property.Name] = Value(set.Value);
            // Keys and Values enumerate in matching order, so column i pairs with value i. With no
            // set clauses the statement is INSERT INTO t DEFAULT VALUES.
            w.Write("INSERT INTO " + table + (values.Count == 0 ? " DEFAULT VALUES" : " (" + string.Join(", ", values.Keys.Select(Quote))
                + ") VALUES (" + string.Join(", ", values.Values) + ")"));
            if (tree.Returning != null)
            {
                // The new row is found by its keys: the values inserted, or @@identity for a key the server generates.
                EntityTypeBase type = ((DbScanExpression)tree.Target.Expression).Target.ElementType;
                w.Write("\r\n");
                // A supplied key reuses the same @p name in both statements, so one parameter
                // serves both.
                w.Write("SELECT " + Columns(tree.Returning) + " FROM " + table + " WHERE " + string.Join(" AND ",
                    type.KeyMembers.Select(k => Quote(k.Name) + " = " + (values.ContainsKey(k.Name) ? values[k.Name] : "@@identity"))));
            }
            return w.ToString();
        }

        private string Update(DbUpdateCommandTree tree)
        {
            // The unnamed target symbol makes set targets and predicate columns render as bare
            // column names.
            symbols.Add(tree.Target.VariableName, new Symbol(null));
            string table = Table(((DbScanExpression)tree.Target.Expression).Target);
            SqlWriter w = new SqlWriter(new StringBuilder());
            w.Write("UPDATE " + table + " SET " + string.Join(", ", tree.SetClauses.Cast<DbSetClause>()
                .Select(set => Expr(set.Property) + " = " + Value(set.Value))));
            w.Write("\r\n");
            w.Write("WHERE " + Expr(tree.Predicate));
            if (tree.Returning != null)
            {
                w.Write("\r\n");
                // @@rowcount refers to the UPDATE just run, so the returning SELECT gives no row
                // when nothing was updated; the predicate is rendered a second time.
                w.Write("SELECT " + Columns(tree.Returning) + " FROM " + table + " WHERE @@rowcount > 0 AND " + Expr(tree.Predicate));
            }
            return w.ToString();
        }

        private string Delete(DbDeleteCommandTree tree)
        {
            symbols.Add(tree.Target.VariableName, new Symbol(null));
            // Delete adds no parameters, and constants in its predicate are written as literals by
            // Expr.
            return "DELETE FROM " + Table(((DbScanExpression)tree.Target.Expression).Target) + " WHERE " + Expr(tree.Predicate);
        }

        /// <summary>A value to store: constants become parameters (@p0, @p1, ...), other expressions stay SQL.</summary>
        private string Value(DbExpression value)
        {
            DbConstantExpression constant = value as DbConstantExpression;
            if (constant == null) return Expr(value);
            // Names follow the list's size, so the third constant becomes p2; the parameter takes
            // the constant's EDM type and value.
            string name = "p" + parameters.Count;
            parameters.Add(SybaseProviderServices.CreateAseParameter(name, constant.ResultType, ParameterMode.In, constant.Value));
            return "@" + name;
        }

        #endregion

        private static string Table(EntitySetBase set)
        {
            MetadataProperty property;
            // A DefiningQuery is used as written, as a parenthesized derived table.
            if (set.MetadataProperties.TryGetValue("DefiningQuery", false, out property) && property.Value != null)
                return "(" + property.Value + ")";
            string schema = set.MetadataProperties.TryGetValue("Schema", false, out property) ? property.Value as string : null;
            // The table name falls back to the entity set's name when there is no Table value, and
            // the schema prefix is optional.
            string table = set.MetadataProperties.TryGetValue("Table", false, out property) && property.Value != null ? (string)property.Value : set.Name;
            return (string.IsNullOrEmpty(schema) ? "" : Quote(schema) + ".") + Quote(table);
        }

        private static string Column(Symbol symbol, string name)
        {
            // A symbol named v with prefix a_ and column Id gives v.a_Id; an unnamed symbol gives
            // just the quoted column name.
            return (symbol.Name == null ? "" : symbol.Name + ".") + Quote(symbol.Prefix + name);
        }

        /// <summary>Names stay plain where they are plain identifiers, else they are quoted (quoted_identifier on).</summary>
        private static string Quote(string name)
        {
            // Plain means ASCII letters, digits and underscores with no leading digit, so Order_1
            // stays as it is, while 1st and Unit Price become "1st" and "Unit Price", with any
            // inner double quotes doubled.
            bool plain = name.Length > 0 && !char.IsDigit(name[0]) && name.All(ch => ch == '_' || (ch < 128 && char.IsLetterOrDigit(ch)));
            return plain ? name : "\"" + name.Replace("\"", "\"\"") + "\"";
        }

        private static EdmType ElementType(DbExpression e)
        {
            // Relational expressions have collection types; this returns the type of one element
            // row.
            return ((CollectionType)e.ResultType.EdmType).TypeUsage.EdmType;
        }

        private string NextAlias()
        {
            // Pre-increment, so the first alias is S1.
            return "S" + (++aliasCount);
        }
    }
}
