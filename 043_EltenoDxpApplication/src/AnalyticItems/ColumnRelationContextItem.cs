/*
 * Captures a user-defined column relation in a bookmark as the pretty-printed text of its left and
 * right column expressions, and writes and reads that text as a ColumnRelation XML element. When
 * the bookmark is applied, it finds the matching relation in the target document again.
 */
using System.Xml;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Expressions.SyntaxTree;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Xml;

namespace Elteno.Dxp.Application.AnalyticItems
{
	[DoNotUseOutsideAssembly]
	internal sealed class ColumnRelationContextItem : AnalyticContextItem<ColumnRelationNode>
	{
		private readonly string leftExpression;

		private readonly string rightExpression;

		public ColumnRelationContextItem(ColumnRelationNode relation)
		{
			// A side without an expression is stored as an empty string, which later makes
			// GetObjectToBind return null.
			leftExpression = (relation.TryGetLeftExpression(out var expression) ? expression.PrettyPrint(null) : string.Empty);
			rightExpression = (relation.TryGetRightExpression(out var expression2) ? expression2.PrettyPrint(null) : string.Empty);
		}

		public ColumnRelationContextItem(XmlElement xmlElement)
		{
			leftExpression = XmlStringConvert.Decode(xmlElement.GetAttribute("LeftExpression"));
			rightExpression = XmlStringConvert.Decode(xmlElement.GetAttribute("RightExpression"));
		}

		public override ColumnRelationNode GetObjectToBind(Document document, BookmarkApplyContext applyContext)
		{
			if (string.IsNullOrEmpty(leftExpression) || string.IsNullOrEmpty(rightExpression))
			{
				return null;
			}
			// The stored text is parsed again against the target document, so a relation whose
			// columns no longer parse there yields null.
			ColumnExpressionParsed columnExpressionParsed = ColumnExpressionParsed.Create(leftExpression, document);
			ColumnExpressionParsed columnExpressionParsed2 = ColumnExpressionParsed.Create(rightExpression, document);
			if (!columnExpressionParsed.IsValid || !columnExpressionParsed2.IsValid)
			{
				return null;
			}
			foreach (ColumnRelationNode userDefinedRelation in document.Data.ColumnRelations.UserDefinedRelations)
			{
				// Sides are compared in order, left with left and right with right, so a relation
				// defined with its expressions swapped does not match. The first match in
				// UserDefinedRelations wins.
				if (userDefinedRelation.TryGetLeftExpression(out var expression) && columnExpressionParsed.IsEqualTo(expression, false, false) && userDefinedRelation.TryGetRightExpression(out var expression2) && columnExpressionParsed2.IsEqualTo(expression2, false, false))
				{
					return userDefinedRelation;
				}
			}
			return null;
		}

		public override void Accept(AnalyticItemVisitor visitor)
		{
			visitor.Visit(this);
		}

		public override void WriteToXml(XmlWriter writer)
		{
			writer.WriteStartElement("ColumnRelation");
			writer.WriteAttributeString("LeftExpression", XmlStringConvert.Encode(leftExpression));
			writer.WriteAttributeString("RightExpression", XmlStringConvert.Encode(rightExpression));
			writer.WriteEndElement();
		}

		protected override void BuildHashCore(HashValueBuilder builder)
		{
			// Both expressions feed the hash in a fixed order.
			builder.Add(leftExpression);
			builder.Add(rightExpression);
		}
	}
}
