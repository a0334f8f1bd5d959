/*
 * Builds the tree of selectable members for a SAP BW variable prompt, either initially or for the
 * children of one node being expanded. Members are retrieved, labelled through a
 * StandardValueDisplayFormat chosen from the user's parameter attributes, and assembled with
 * MemberInfo.BuildHierarchy. The out value receives either the new tree or the expanded node with
 * its new children. A retrieval failure is returned as the error, with an empty tree in the out
 * value.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Adapters.Hierarchy;
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Data.Adapters.Mdolap;
using System.Threading;

namespace Elteno.Dxp.Data.Adapters.SapBw
{
	using HierarchyDefinition = Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Environment.HierarchyDefinition;
	internal static class VariableDataLoader
	{
		public static DataAdapterMethodError LoadDataForVariablePrompt(
			SapBwAdapterConnection connection,
			MetadataContainer metadata,
			Mdx.Environment.VariableDefinition variableDefinition,
			SqlParameterCollection parameters,
			ValuesNode nodeToExpand,
			CancellationToken cancellationToken,
			out ValuesNode valuesNode)
		{
			string uniqueNameToExpand = nodeToExpand?.Value.ToString();

			Mdolap.Mdx.Environment.HierarchyDefinition hierarchy = metadata.LookUpHierarchy(variableDefinition.HierarchyUniqueIdentifier);
			// Unknown hierarchies, or those with at most one level, are loaded with
			// onlyVisibleData set; deeper hierarchies are not.
			var onlyVisibleData = (hierarchy?.Levels.Count ?? 0) <= 1;

			DataAdapterMethodError dataAdapterMethodError = VariableMembersContainer.RetrieveVariableMembers(
				connection,
				variableDefinition,
				onlyVisibleData,
				uniqueNameToExpand, cancellationToken,
				out IList<MemberInfo> variableMembers);

			if (dataAdapterMethodError != null)
			{
				// The out value must still be assigned, so an empty immutable node accompanies the
				// error.
				valuesNode = new MutableValuesNode().AsImmutable();
				return dataAdapterMethodError;
			}

			StandardValueDisplayFormat formatter = GetValueDisplayFormat(
				parameters,
				variableDefinition.UniqueIdentifier);

			MutableValuesNode mutableHierarchy = MemberInfo.BuildHierarchy<MutableValuesNode>(
				variableMembers,
				(hierarchyMember, parent) => CreateMutableValuesNode(formatter, hierarchyMember, parent),
				(node1, node2) => node1.Children.Add(node2));

			// When expanding, the built root itself is dropped and only its children are attached
			// to the existing node. That node is then marked as having no more children.
			if (nodeToExpand != null)
			{
				MutableValuesNode mutableNodeToExpand = nodeToExpand.AsMutable();

				//Add retrieved children to the mutable current node
				foreach (MutableValuesNode newChild in mutableHierarchy.Children)
				{
					mutableNodeToExpand.Children.Add(newChild);
				}

				mutableNodeToExpand.HasMoreChildren = false;

				valuesNode = mutableNodeToExpand.AsImmutable();
				return null;
			}

			valuesNode = mutableHierarchy.AsImmutable();
			return null;
		}

		private static MutableValuesNode CreateMutableValuesNode(StandardValueDisplayFormat formatter, MemberInfo hierarchyMember, MutableValuesNode parent)
		{
			// A null member or parent yields a blank node with no value or text.
			if (hierarchyMember == null || parent == null)
			{
				return new MutableValuesNode();
			}

			var childNode = new MutableValuesNode
			{
				Value = hierarchyMember.UniqueIdentifier,
				Text = formatter.Format(hierarchyMember.Caption, hierarchyMember.UniqueIdentifier),
				InvariantText = hierarchyMember.Caption,
				Parent = parent,
				HasMoreChildren = hierarchyMember.HasChildren
			};

			return childNode;
		}

		/// <summary>
		/// Reads the ValueDisplayOption attribute stored for this parameter name. A missing or
		/// unparsable value falls back to the Text format.
		/// </summary>
		private static StandardValueDisplayFormat GetValueDisplayFormat(SqlParameterCollection parameters, string parameterName)
		{
			if (parameters.TryGetUserDefinedNamedParameterAttributes(out var parameterAttributes) &&
				parameterAttributes.TryGetValue(parameterName, out var parameterSpecificAttributes) &&
				parameterSpecificAttributes.TryGetValue(SapBwVariableSettingsPromptModel.ValueDisplayOptionKey, out var displayOptionString))
			{
				var formatter = StandardValueDisplayFormat.TryCreate(displayOptionString);
				if (formatter != null)
				{
					return formatter;
				}
			}

			return new StandardValueDisplayFormat(ValueDisplayOption.Text);
		}
	}
}
