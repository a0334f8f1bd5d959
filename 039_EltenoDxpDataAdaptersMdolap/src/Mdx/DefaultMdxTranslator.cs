/*
 * Builds the MDX-specific pieces a translator needs: which result column to read for a query
 * column, and expression trees for a level's members or leaves. A column reads its plain name, its
 * member caption or its member unique name, depending on named sets, KEYOF calls and the measures
 * prefix.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Environment;
using Elteno.Dxp.Data.Adapters.Internals.Common;
using Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Query;

namespace Elteno.Dxp.Data.Adapters.Mdolap.Mdx
{
	internal abstract class DefaultMdxTranslator : MdxTranslator
	{
		protected const string MemberCaptionSuffix = ".[MEMBER_CAPTION]";
		protected const string MemberUniqueNameSuffix = ".[MEMBER_UNIQUE_NAME]";

		protected DefaultMdxTranslator(MdolapMetadata metadata, bool putWithSectionFormulasInQuotes) : base(metadata, putWithSectionFormulasInQuotes)
		{
		}

		/// <summary>
		/// Drops each calculated member whose formula is a KEYOF call (name matched
		/// case-insensitively) from both the formula map and the measure list. ToArray takes the
		/// names first, because removing dictionary entries while enumerating it would throw.
		/// </summary>
		protected static void FixCalculatedMembers(Dictionary<string, SqlExpression> calculatedMembers, IList<string> measureNames)
		{
			foreach (var name in calculatedMembers.Where(pair => (pair.Value as SqlFunctionCall)?.Name.Equals("KEYOF", StringComparison.OrdinalIgnoreCase) ?? false).Select(pair => pair.Key).ToArray())
			{
				calculatedMembers.Remove(name);
				measureNames.Remove(name);
			}
		}

		protected override MdxResultsColumnFormat ComposeMdxResultsColumnFormat(string columnName, SqlColumnReference sqlColumnReference, bool isCalculatedMemberInWithSection)
		{
			var namedSet = this.Environment.Metadata.LookUpNamedSet(columnName);
			if (namedSet != null)
			{
				return CreateLevelMdxResultsColumns(namedSet.MdxGroupByLevelName);
			}

			// KEYOF(column) reads that column's member unique name. A KEYOF whose first argument
			// is not a column name falls through to the plain column name. Other columns outside
			// the measures prefix read the member caption.
			if (!isCalculatedMemberInWithSection)
			{
				if (sqlColumnReference.Expression is SqlFunctionCall sqlFunctionCall && sqlFunctionCall.Name.Equals("KEYOF", StringComparison.OrdinalIgnoreCase) && sqlFunctionCall.Parameters.Any())
				{
					var sqlColumnName = sqlFunctionCall.Parameters[0] as SqlColumnName;
					if (sqlColumnName != null)
					{
						return new MdxResultsColumnFormat(sqlColumnName.ColumnName + MemberUniqueNameSuffix);
					}
				}
				else if (!columnName.StartsWith(SafeMeasuresDimensionPrefix, StringComparison.Ordinal))
				{
					return CreateLevelMdxResultsColumns(columnName);
				}
			}

			return new MdxResultsColumnFormat(columnName);
		}

		protected virtual MdxResultsColumnFormat CreateLevelMdxResultsColumns(string columnName)
		{
			return new MdxResultsColumnFormat(columnName + MemberCaptionSuffix);
		}

		protected override Expression CreateLeavesExpressions(HierarchyLevelDefinition minLevel, HierarchyLevelDefinition maxLevel)
		{
			// Level 1 takes all leaves of the hierarchy down to maxLevel in one DESCENDANTS call.
			// Deeper levels use GENERATE over minLevel's members and take the leaves under each
			// current member.
			if (minLevel.LevelNumber == 1)
			{
				return new FunctionCall("DESCENDANTS", new List<Expression>
				{
					new HierarchyReference(minLevel.ParentHierarchy),
					new LevelReference(maxLevel),
					Flag.Leaves
				});
			}

			var leftPart = new DotExpression(new LevelReference(minLevel), new Property("MEMBERS"));

			var rightPartPart = new List<Expression>(3)
			{
				new DotExpression(new HierarchyReference(minLevel.ParentHierarchy), new Property("CURRENTMEMBER")),
				new LevelReference(maxLevel),
				Flag.Leaves
			};

			return new FunctionCall("GENERATE", new List<Expression>(2) { leftPart, new FunctionCall("DESCENDANTS", rightPartPart) });
		}

		protected override Expression CreateMembersExpression(HierarchyLevelDefinition level)
		{
			return new DotExpression(new LevelReference(level), new Property("MEMBERS"));
		}
	}
}
