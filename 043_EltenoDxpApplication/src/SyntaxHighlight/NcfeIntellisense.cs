using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Application.SyntaxHighlight
{
    internal sealed class NcfeIntellisense : INcfeStylerContext
    {
        public class Item : IComparable<Item>
        {
            private readonly string text;

            private readonly string description;


            /// <summary>
            /// Construct a new <see cref="Item"/> with the given text and description.
            /// </summary>
            public Item(string text, string description = null)
            {
                this.text = text;
                this.description = description;
            }

            /// <summary>
            /// The main text of this <see cref="Item"/>.
            /// </summary>
            public string Text
            {
                get { return text; }
            }

            /// <summary>
            /// The description of this <see cref="Item"/>, may be null.
            /// </summary>
            public string Description
            {
                get { return description; }
            }

            /// <inheritdoc cref="IComparable{T}.CompareTo"/>
            public int CompareTo(Item other)
            {
                // Case-insensitive ordering that matches Equals and GetHashCode, so sorting and
                // set membership agree. A null other throws.
                return StringComparer.OrdinalIgnoreCase.Compare(Text, other.Text);
            }

            /// <inheritdoc cref="object.Equals(object)"/>
            /// <exclude/>
            public override bool Equals(object obj)
            {
                var that = obj as Item;
                if (that == null)
                    return false;

                return that.Text.Equals(Text, StringComparison.OrdinalIgnoreCase);
            }

            /// <inheritdoc cref="object.GetHashCode"/>
            /// <exclude/>
            public override int GetHashCode()
            {
                // Upper-casing before hashing keeps the hash consistent with the case-insensitive
                // Equals.
                return Text.ToUpperInvariant().GetHashCodeOrdinal();
            }

            /// <inheritdoc cref="object.ToString"/>
            /// <exclude/>
            public override string ToString()
            {
                return Localization.Format("{0}", Text);
            }
        }

        /// <summary>
        /// Compares only by name, so each set keeps a single IPublicMethod per method name.
        /// </summary>
        private class MethodComparer : IEqualityComparer<IPublicMethod>
        {
            /// <summary>
            /// A shared instance of this comparer.
            /// </summary>
            public static readonly MethodComparer Instance = new MethodComparer();

            public bool Equals(IPublicMethod x, IPublicMethod y)
            {
                // Methods are the same when their names match exactly, so overloads collapse into
                // one entry. This check is case-sensitive, unlike Item.
                return x.Name == y.Name;
            }

            public int GetHashCode(IPublicMethod obj)
            {
                return obj.Name.GetHashCodeOrdinal();
            }
        }    


        private readonly IScintilla scintilla;

        private readonly NcfeStyler styler;

        private readonly Set<IPublicMethod> globalMethodNames = new Set<IPublicMethod>(MethodComparer.Instance);
        private readonly Set<IPublicMethod> methodNames = new Set<IPublicMethod>(MethodComparer.Instance);
        private readonly Set<IPublicMethod> navigationMethodNames = new Set<IPublicMethod>(MethodComparer.Instance);

        // Reserved words that can be present
        private readonly string[] reservedWordsToAutoComplete = { "as", "distinct", "when", "then", "else", "end", "true", "false", "is", "null",
            // NEST (Standard)/CROSS (Beta) is not ready to be used yet
            "OVER", "NEST", "CROSS"
        };       
        
        private bool allowPreprocessorSyntax;
        private IDataTable dataTable;

        private LicensedMethodRegistry globalLicensedMethodRegistry;
        private QualifiedTypeCheckContext mainTypeCheckContext;

        private QualifiedTypeCheckContext postAggregateTypeCheckContext;
        private IDataPropertyRegistry propertyRegistry;

        private bool enableCategoricalKeywordsAutoComplete;
        /// <summary>
        /// Creates a new <see cref="NcfeIntellisense"/>.
        /// </summary>
        public NcfeIntellisense(IScintilla scintilla, NcfeStyler styler)
        {
            this.scintilla = scintilla;
            this.styler = styler;

            // NEST and CROSS stay filtered out until EnableCategoricalKeywordsAutoComplete is
            // called.
            enableCategoricalKeywordsAutoComplete = false;
            
            allowPreprocessorSyntax = true;
            // Registers with the styler at once, so it can ask about scope before any context is
            // set.
            styler.SetNcfeContext(this);
        }

        /// <summary>
        /// The name of the default table
        /// </summary>
        public string DefaultTableName
        {
            get { return dataTable == null ? string.Empty : dataTable.Name; }
        }

        /// <summary>
        /// The styler for these <see cref="NcfeIntellisense"/>.
        /// </summary>
        public NcfeStyler Styler
        {
            get { return styler; }
        }

        /// <summary>
        /// Returns true when the syntax highlighter is in a mode where macros are supported.
        /// </summary>
        public bool AllowPreprocessorSyntax
        {
            get { return allowPreprocessorSyntax; }
        }

        /// <summary>
        /// Gets list for auto completion.
        /// </summary>
        /// <param name="intellisenseContext">On success contains the <see cref="NcfeIntellisenseContext"/> associated with the autocomplete
        /// data, on failure it is null.</param>
        /// <returns>The auto complete list or null.</returns>
        public List<string> GetAutoCompleteList(out NcfeIntellisenseContext intellisenseContext)
        {
            return GetAutoCompleteListEx(out intellisenseContext).Select(i => i.Text).ToList();
        }

        public List<Item> GetAutoCompleteListEx(out NcfeIntellisenseContext intellisenseContext)
        {
            HashSet<Item> autoCompleteSet = new HashSet<Item>();

            // If we don't have a typecheck context, styling will not work -- we need to just do methods.
            if (mainTypeCheckContext == null || postAggregateTypeCheckContext == null || globalLicensedMethodRegistry == null)
            {
                intellisenseContext = new NcfeIntellisenseContext(string.Empty, -1, null);
                autoCompleteSet.AddRange(methodNames.Select(m => new Item(m.Name, m.Description)));
            }
            else
            {                
                string line = scintilla.GetCurrentLine(out int caretLine, out int caretColumn, out _);
                int caretColumnChars = caretColumn;

                // An expression can contain non-ASCII characters, so we need to convert the byte index to a char index.
                Encoding encoding = scintilla.Encoding;
                // Scintilla reports the caret column in bytes, so when the line's byte count
                // differs from its char count the byte offset is converted to a char offset. Both
                // values are passed to the styler because it needs each form.
                if (line.Length != encoding.GetByteCount(line))
                {
                    byte[] bytesBeforeCaret = encoding.GetBytes(line);
                    // Counts the chars in the first caretColumn bytes. For "é+1" in UTF-8 with the
                    // caret after '+', the byte column is 3 and the char column is 2.
                    caretColumnChars = encoding.GetCharCount(bytesBeforeCaret, 0, caretColumn);
                }

                intellisenseContext = Styler.PerformStyling(line, caretLine, caretColumn, caretColumnChars);

                // An empty list inside a comment returns before the NEST/CROSS filtering, which
                // has nothing to remove there.
                if (intellisenseContext.InComment)
                {
                    return new List<Item>();
                }

                QualifiedTypeCheckContext context = intellisenseContext.InPostAggregate ? postAggregateTypeCheckContext : mainTypeCheckContext;

                bool isInMethodArgument = intellisenseContext.IsInMethodArgument(out string methodName, out int argumentIndex);

                string tableName = null;
                ITypeCheckMethodRegistry methodRegistry;

                // The post-aggregation methods are not table specific yet, so they we need to get the global list in that case.
                if (intellisenseContext.InPostAggregate)
                {
                    methodRegistry = globalLicensedMethodRegistry.TypeCheckMethodRegistry;
                }
                else
                {
                    tableName = intellisenseContext.TableName ?? DefaultTableName;
                    // On failure methodRegistry can be null; the argument branch treats that as
                    // having no signatures.
                    context.TryGetTableMethodRegistry(tableName, out methodRegistry);
                }

                // set of types of column that we can use in the current context
                Set<DataType> typesToUse = new Set<DataType>();

                // Checks in the various sub statements to see if the current statement
                // is inside them, if that is the case then we only want to propose
                // column names and hierarchies
                bool isInOver = intellisenseContext.IsInOver();

                // If we're trying to autocomplete a method's argument, then we only need to 
                // propose columns and methods which return a type accepted by that argument
                if (isInMethodArgument)
                {
                    IList<IDataMethodSignature> signatures;
                    if (methodRegistry == null || !methodRegistry.TryGetMethods(methodName, out signatures))
                    {
                        signatures = new List<IDataMethodSignature>();
                    }

                    foreach (var methodSignature in signatures.Where(m => m.MethodCategory != DataMethodCategory.NavigationMethod))
                    {
                        var argumentTypes = methodSignature.ArgumentTypes;
                        // Handle variadic types for methods like AddRow() / AddRowWhen()
                        if (argumentTypes.Any(ct => ct.VariableNumberOfArguments))
                        {
                            // Since argument count changes depending on the arity of the method we can only make sensible
                            // suggestions either when the first argument is being typed
                            int limit = 5;
                            // "If" is matched by exact, case-sensitive name, so only a signature
                            // named that way is cut to a single arity pass.
                            if (methodSignature.Name == "If")
                            {
                                // If the first argument is a variable argument, the arity of the second argument is always the same as the first.
                                limit = 1;
                            }
                            // Each assumed arity yields its own flattened list of argument types.
                            // Indexing every list at argumentIndex collects all types that
                            // position could take.
                            for (int argumentCount = 0; argumentCount <= limit; argumentCount++)
                            {
                                var possibleTypesForIndex = new List<DataType>();
                                foreach (var calculationType in argumentTypes)
                                {
                                    if (calculationType.VariableNumberOfArguments)
                                    {
                                        // Repeats the nested types argumentCount times, so
                                        // argumentCount 0 adds no variadic types and 4 adds
                                        // four copies. Across the loop this covers the arities
                                        // that the fixed limit allows.
                                        for (int j = 0; j < argumentCount; j++)
                                        {
                                            foreach (var t in calculationType.NestedTypes)
                                            {
                                                possibleTypesForIndex.Add(t.DataType);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        possibleTypesForIndex.Add(calculationType.DataType);
                                    }
                                }

                                // The flattened list may be shorter than argumentIndex for small
                                // arities, so out-of-range indexes are skipped and never throw.
                                if (argumentIndex >= 0 && argumentIndex < possibleTypesForIndex.Count)
                                {
                                    typesToUse.Add(possibleTypesForIndex[argumentIndex]);
                                }
                            }
                        }
                        else if (argumentIndex >= 0 && argumentIndex < argumentTypes.Count)
                        {
                            typesToUse.Add(argumentTypes[argumentIndex].DataType);
                        }
                    }

                    // If the argument accepts Boolean or Undefined, propose columns of all available types.
                    if (typesToUse.Contains(DataType.Boolean) || typesToUse.Contains(DataType.Undefined))
                    {
                        typesToUse.AddRange(DataType.AvailableDataTypes);
                    }
                    // A navigation signature for the method means the argument behaves like an
                    // OVER clause. isInOver is switched on so hierarchies are offered and the
                    // column type filter is bypassed.
                    if (signatures.Any(m => m.MethodCategory == DataMethodCategory.NavigationMethod))
                    {
                        isInOver = true;
                    }
                }

                if (intellisenseContext.InTable && !intellisenseContext.InPostAggregate && !isInOver)
                {
                    Set<string> tableNames = context.GetTableNames();
                    List<DataTable> dataTables = new List<DataTable>();

                    foreach (var t in tableNames)
                    {
                        DataTable d = null;
                        if (context.TryGetDataTable(t, out d))
                        {
                            dataTables.Add(d);
                        }
                    }

                    // Table names are offered if more than one table exists or if no column is
                    // expected. A lone table is not suggested while a column name is being typed.
                    if ((dataTables.Count > 1 || !intellisenseContext.InColumn))
                    {
                        autoCompleteSet.AddRange(dataTables.Select(t => new Item(t.Name)));
                    }
                }

                if (intellisenseContext.InColumn && !intellisenseContext.InTableProperty)
                {
                    bool containsTable = tableName != null && context.ContainsTable(tableName);

                    // Hierarchies and hierarchy properties are top-level, i.e. not associated with any table, 
                    // so we need to add them whenever we are in the state of awaiting a column name and are
                    // dealing with the main table (pure hierarchy properties cause this to happen a lot)
                    if (isInOver)
                    {
                        autoCompleteSet.AddRange(context.GetAxisHierarchies().Select(he => new Item("Axis." + he.Name.Name)));

                        // Data table hierarchies are offered only for a known, non-external table
                        // outside post-aggregation. Axis hierarchies are offered in every OVER
                        // case.
                        if (!intellisenseContext.InPostAggregate && containsTable && !context.IsExternal(tableName))
                        {
                            autoCompleteSet.AddRange(context.GetDataTableHierarchyNames(tableName).Select(c => new Item("Hierarchy." + c)));
                        }
                    }

                    if (containsTable)
                    {
                        foreach (var c in context.GetColumnNames(tableName))
                        {
                            var type = context.GetColumnDataType(new QualifiedName(c, tableName));

                            // Inside OVER the type filter is skipped, so every column of the table
                            // is offered even within a method argument.
                            if ((!isInMethodArgument || isInOver || typesToUse.Contains(type)))
                            {
                                autoCompleteSet.Add(new Item(c));
                            }
                        }
                        // We shouldn't display these names when we check for argument, e.g. after "Rank(", or after
                        // "wf("
                        if (!isInMethodArgument)
                        {
                            // display "CurrentRow", "RowId", etc for main table
                            autoCompleteSet.AddRange(NcfeStyler.ReservedColumnNames.Select(c => new Item(c)));
                        }
                    }
                    else // No current table or unknown table
                    {
                        foreach (var c in context.GetColumnNamesForAllNonHierarchyEntries())
                        {
                            var type = context.GetColumnDataType(c);

                            if (!isInMethodArgument || typesToUse.Contains(type))
                            {
                                autoCompleteSet.Add(new Item(c.Name));
                            }
                        }
                    }
                }

                if (intellisenseContext.InDocumentProperty && propertyRegistry != null)
                {
                    autoCompleteSet.AddRange(propertyRegistry.GetProperties(DataPropertyClass.Document).Select(property => new Item(property.Name)));
                }

                if (intellisenseContext.InTableProperty && propertyRegistry != null)
                {
                    autoCompleteSet.AddRange(propertyRegistry.GetProperties(DataPropertyClass.Table).Select(property => new Item(property.Name)));

                    if (intellisenseContext.InColumn)
                    {
                        var actualTableName = intellisenseContext.TableName ?? DefaultTableName;

                        autoCompleteSet.AddRange(context.GetColumnNames(actualTableName).Select(c => new Item(c)));

                        autoCompleteSet.AddRange(context.GetDataTableHierarchyNames(actualTableName).Select(h => new Item(h)));
                    }
                }

                if (intellisenseContext.InColumnProperty && propertyRegistry != null)
                {
                    autoCompleteSet.AddRange(propertyRegistry.GetProperties(DataPropertyClass.Column).Select(property => new Item(property.Name)));
                }

                if (intellisenseContext.InMethod)
                {
                    var globalOrDataTableMethods = intellisenseContext.InPostAggregate ? globalMethodNames : methodNames;
                    autoCompleteSet.AddRange(globalOrDataTableMethods.Select(m => new Item(m.Name, m.Description)));
                }

                if (isInOver && !intellisenseContext.InColumn)
                {
                    // Throw in navigation methods for OVER ()
                    autoCompleteSet.AddRange(navigationMethodNames.Select(m => new Item(m.Name, m.Description)));
                }

                bool isReservedWord = intellisenseContext.InReservedWord;

                // The fallback runs only when nothing else matched and no column is expected. It
                // also turns on reserved words so the list is never left to methods alone.
                if (autoCompleteSet.Count == 0 && !intellisenseContext.InColumn)
                {
                    // If there're no candidates and we are not supposed to propose column names, 
                    // maybe we can propose some methods
                    // (e.g. in ZoomIn(), '(' is removed from intellisense context due to parenthesis auto-close)
                    if (intellisenseContext.IsInOver())
                    {
                        // If in OVER (), we only want navigation methods
                        autoCompleteSet.AddRange(navigationMethodNames.Select(m => new Item(m.Name, m.Description)));
                    }
                    else
                    {
                        var globalOrDataTableMethods = intellisenseContext.InPostAggregate ? globalMethodNames : methodNames;    
                        autoCompleteSet.AddRange(globalOrDataTableMethods.Select(m => new Item(m.Name, m.Description)));
                    }
                    isReservedWord = true;
                }

                if (isReservedWord)
                {
                    autoCompleteSet.AddRange(reservedWordsToAutoComplete.Select(keyword => new Item(keyword)));
                }
            }

            // NEST and CROSS are removed by case-insensitive Item equality, so they are stripped
            // here even if they came from another source than the keyword array.
            if (!enableCategoricalKeywordsAutoComplete)
            {
                autoCompleteSet.Remove(new Item("NEST"));
                autoCompleteSet.Remove(new Item("CROSS"));
            }

            // The HashSet collapses names that differ only in case. The sort then orders the
            // remaining items case-insensitively.
            var autoCompleteList = new List<Item>(autoCompleteSet);
            autoCompleteList.Sort();

            return autoCompleteList;
        }

        /// <summary>
        /// Change the current table and the expression type checking context for autocomplete. 
        /// </summary>
            public void SetNcfeContext(IDataTable table, QualifiedTypeCheckContext qualifiedTypeCheckContext, LicensedMethodRegistry globalLicensedMethodRegistry, bool allowPreprocessorSyntax, 
                                       Func<IPublicMethod, bool> additionalFilterPredicate = null)
        {
            dataTable = table;
            this.globalLicensedMethodRegistry = globalLicensedMethodRegistry;
            mainTypeCheckContext = qualifiedTypeCheckContext;
            this.allowPreprocessorSyntax = allowPreprocessorSyntax;

            // With a null context the earlier post-aggregation context and property registry are
            // kept, while the main context becomes null. Autocomplete then falls back to methods
            // only.
            if (qualifiedTypeCheckContext != null)
            {
                postAggregateTypeCheckContext = qualifiedTypeCheckContext.CreatePostAggregationTypeCheckContext(DataType.Real, ColumnOrigin.Temporary);
                propertyRegistry = qualifiedTypeCheckContext.PropertyRegistry;
            }

            // The sets are rebuilt on every call, so methods from the previous table do not
            // linger.
            methodNames.Clear();
            navigationMethodNames.Clear();
            globalMethodNames.Clear();

            Func<IPublicMethod, bool> predicate = m =>
            {
                var method = m as DataMethod;
                // Filter out all the deprecated methods
                if (method != null && method.IsObsolete)
                {
                    return false;
                }

                // The Operators section also appears in the Linear and Other section -- we want to show it in just one place
                // so we exclude it here.
                if (m.Section == Sections.Operators)
                {
                    // In the Operators section only the logical operators pass, and the rest are
                    // excluded because they appear elsewhere. This rule returns before the
                    // test-method and extra filters are applied.
                    return new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "And", "Or", "Not", "Xor" }.Contains(m.Name);
                }

                // TestMethodBase objects are not designed to be visible to end users
                if (Elteno.Dxp.Data.Properties.Resources.RXTestMethod_DisplayName.Equals(m.Name, StringComparison.OrdinalIgnoreCase))
                {
                    return false;
                }

                // The caller's filter can only remove methods, never bring back ones excluded
                // above.
                if (additionalFilterPredicate != null && !additionalFilterPredicate(m))
                {
                    return false;
                }

                return true;
            };

            // Add the methods of the table to the method names
            methodNames.AddRange(GetMethods(table, qualifiedTypeCheckContext, 
                                            m => predicate(m) && m.MethodCategory != DataMethodCategory.NavigationMethod));

            // A null global registry leaves both the global and navigation sets empty.
            // IsMethodInScope then finds no navigation methods.
            if (this.globalLicensedMethodRegistry != null)
            {
                globalMethodNames.AddRange(this.globalLicensedMethodRegistry.GetPublicMethods().Where(
                    m => predicate(m) && m.MethodCategory != DataMethodCategory.NavigationMethod));

                navigationMethodNames.AddRange(this.globalLicensedMethodRegistry.GetPublicMethods().Where(
                    m => predicate(m) && m.MethodCategory == DataMethodCategory.NavigationMethod));
            }
        }

        /// <summary>
        /// Does the column or hierarchy exists in the current post-aggregation type check context?
        /// </summary>
        public bool IsInPostAggregateScope(string columnOrHierarchyName)
        {
            // The table name is a fixed token used only because IsInScope rejects an empty one. It
            // must match whatever name the post-aggregation context uses.
            return IsInScope(postAggregateTypeCheckContext, "PostAgg{2CA662FF-5314-477B-8FC0-C6C0728C90CF}", columnOrHierarchyName);
        }

        /// <summary>
        /// Does the column or hierarchy exists in the current type check context?
        /// </summary>
        public bool IsInScope(string tableName, string columnOrHierarchyName)
        {
            return IsInScope(mainTypeCheckContext, tableName, columnOrHierarchyName);
        }

        /// <summary>
        /// Does the method exists in the method list?
        /// </summary>
        /// <remarks>This will not add any method automatically, the <see cref="SetNcfeContext"/> should be called first!
        /// </remarks>
        public bool IsMethodInScope(string methodName, bool useGlobalMethodRegistry)
        {
            // The below methods are not exported from methodNames so that they are not shown in intellisense suggestions,
            // and users without proper license can still highlight them correctly without warnings.
            if ("PruneHierarchy".Equals(methodName, StringComparison.OrdinalIgnoreCase) 
                || "SE".Equals(methodName, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            if (useGlobalMethodRegistry)
            {
                return globalMethodNames.Any(m => m.Name.Equals(methodName, StringComparison.OrdinalIgnoreCase)) ||
                       navigationMethodNames.Any(m => m.Name.Equals(methodName, StringComparison.OrdinalIgnoreCase));
            }
            return methodNames.Any(m => m.Name.Equals(methodName, StringComparison.OrdinalIgnoreCase)) ||
                   navigationMethodNames.Any(m => m.Name.Equals(methodName, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Is the property in the current data table property registry?
        /// </summary>
        /// <remarks>This will not add any properties automatically, the <see cref="SetNcfeContext"/> should be called first!
        /// </remarks>
        public bool IsPropertyInScope(DataPropertyClass propertyClass, string propertyName)
        {
            if (propertyRegistry == null || string.IsNullOrEmpty(propertyName))
            {
                return false;
            }
            return propertyRegistry.ContainsProperty(propertyClass, propertyName);
        }

        /// <summary>
        /// Checks if the given table name exists in the QualifiedTypeCheckContext
        /// </summary>
        public bool IsTableInScope(string tableName)
        {
            if (mainTypeCheckContext == null)
            {
                return false;
            }
            return mainTypeCheckContext.ContainsTable(tableName);
        }

        /// <summary>
        /// The context takes precedence: every table's public methods are merged. The table's own
        /// registry is used only when there is no context.
        /// </summary>
        private static Elteno.Dxp.Internal.Utilities.Collections.Set<IPublicMethod> GetMethods(IDataTable table, QualifiedTypeCheckContext qualifiedTypeCheckContext, 
                                                                                                 Func<IPublicMethod, bool> predicate)
        {
            var set = new Set<IPublicMethod>();

            if (qualifiedTypeCheckContext != null)
            {
                foreach (var tableName in qualifiedTypeCheckContext.GetTableNames())
                {
                    ITypeCheckMethodRegistry list;
                    if (qualifiedTypeCheckContext.TryGetTableMethodRegistry(tableName, out list))
                    {
                        set.AddRange(list.GetPublicMethods().Where(predicate));
                    }
                }
            }
            else if (table != null)
            {
                set.AddRange(
                    table.MethodRegistry.GetPublicMethods().Where(predicate));
            }

            return set;
        }

        private bool IsInScope(QualifiedTypeCheckContext context, string tableName, string columnOrHierarchyName)
        {
            if (context == null || string.IsNullOrEmpty(tableName) || string.IsNullOrEmpty(columnOrHierarchyName))
            {
                return false;
            }

            if (context.ContainsColumn(new QualifiedName(columnOrHierarchyName, tableName)))
            {
                return true;
            }

            // Removes an "Axis." (5 chars) or "Hierarchy." (10 chars) prefix, matching the
            // prefixes added when suggestions are built.
            string hierarchyName = columnOrHierarchyName.StartsWith("Axis.", StringComparison.OrdinalIgnoreCase)
                ? columnOrHierarchyName.Substring(5)
                :columnOrHierarchyName.StartsWith("Hierarchy.", StringComparison.OrdinalIgnoreCase) 
                    ? columnOrHierarchyName.Substring(10)
                    : columnOrHierarchyName;

            if (context.ContainsValidDataTableHierarchy(new QualifiedName(hierarchyName, tableName)))
            {
                return true;
            }
            
            // Linear methods don't support post-aggregation
            return mainTypeCheckContext?.ContainsAxisHierarchy(hierarchyName) == true;

        }

        /// <summary>
        /// Enable the autocomplete of NEST and CROSS keywords.
        /// </summary>
        public void EnableCategoricalKeywordsAutoComplete()
        {
            enableCategoricalKeywordsAutoComplete = true;
        }
    }
}
