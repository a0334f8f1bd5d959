/*
 * Exposes a typechecked hierarchy's alias and its per-level data: the level count, each level's
 * data type and each level's column properties, all read in order from the typechecked syntax
 * tree.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Typechecked;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Expressions
{
    internal sealed class HierarchyExpressionTypeChecked : TypecheckedExpression<TypecheckedHierarchyStatement>
	{
        [DoNotUseOutsideAssemblyAttribute]
        internal HierarchyExpressionTypeChecked(TypecheckedHierarchyStatement statement, Func<string> originalExpressionGenerator, UsedPreprocessorVariables usedPreprocessorVariables)
            : base(statement, originalExpressionGenerator, usedPreprocessorVariables)
		{
		}

		public string Alias
		{
            get { return TypecheckedSyntaxTree.Parsed.Name; }
		}

        public int LevelCount
        {
            get => TypecheckedSyntaxTree.Levels.Count;
        }

        public IEnumerable<DataType> LevelTypes
        {
            get
            {
                // Yields lazily, so each enumeration walks the levels again.
                foreach (var item in TypecheckedSyntaxTree.Levels)
                {
                    yield return item.ReturnType.DataType;
                }
            }
        }

        public IEnumerable<ImmutableDataColumnProperties> LevelProperties
        {
            // Select is deferred, so the properties are read only when the result is enumerated.
            get => TypecheckedSyntaxTree.Levels.Select(level => level.Properties);
        }
	}
}
