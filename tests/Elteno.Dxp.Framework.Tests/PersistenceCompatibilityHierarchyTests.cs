/*
 * Checks that compatibility field markers declared on an abstract base class are returned for a
 * derived class declaring none: the added-field name through one attribute's hierarchy lookup, the
 * removed-field name through the other's.
 */
using System.Linq;
using Elteno.Dxp.Framework.Persistence;
using Xunit;

namespace Elteno.Dxp.Framework.Tests
{
	/// <summary>
	/// The field markers that a save for an older file version checks for a type.
	/// </summary>
	public class PersistenceCompatibilityHierarchyTests
	{
		[PersistenceCompatibilityFieldAdded(31, 0, "OriginalValue", typeof(object))]
		[PersistenceCompatibilityFieldRemoved(31, 0, "PreviousValue", typeof(object))]
		public abstract class ReplaceBase
		{
		}

		public sealed class ReplaceOne : ReplaceBase
		{
		}

		[Fact]
		public void MarkersOfABaseClassAreFoundForADerivedClass()
		{
			// ReplaceOne carries no markers itself, so each name can only come from ReplaceBase.
			Assert.Equal(new[] { "OriginalValue" }, PersistenceCompatibilityFieldAddedAttribute.GetAttributesInTypeHierarchy(typeof(ReplaceOne)).Select(a => a.FieldName));
			Assert.Equal(new[] { "PreviousValue" }, PersistenceCompatibilityFieldRemovedAttribute.GetAttributesInTypeHierarchy(typeof(ReplaceOne)).Select(a => a.FieldName));
		}
	}
}
