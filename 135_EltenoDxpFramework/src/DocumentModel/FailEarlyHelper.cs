using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.DocumentModel
{
	/// <summary>
	/// Checks that make misuse of the document model fail at once, with a message naming the
	/// node state or type at fault, instead of corrupting the document later.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal static class FailEarlyHelper
	{
		/// <summary>
		/// How a value of a checked type is handed out.
		/// </summary>
		internal enum ValueAccessContext
		{
			/// <summary>
			/// The stored value is copied (by reference) to every reader, so changing it would
			/// change it for all readers and behind the undo system.
			/// </summary>
			ValueIsCopiedOnAccess
		}

		/// <summary>
		/// The document node types already checked, with the violation found (null when none).
		/// </summary>
		private static readonly ConcurrentDictionary<Type, DocumentNodePatternViolation> checkedTypes =
			new ConcurrentDictionary<Type, DocumentNodePatternViolation>();

		/// <summary>
		/// Gets the exception for an operation that the node's current state does not allow.
		/// </summary>
		internal static InvalidOperationException InvalidStateError(string operation, Node node)
		{
			return ExceptionHelper.InvalidOperation(
				"Attempt to {0} a node of type '{1}' in state '{2}'.",
				operation,
				node.GetType().Name,
				node.InternalNodeState);
		}

		/// <summary>
		/// Throws unless a node in the given state may be modified.
		/// </summary>
		internal static void ValidateModificationAllowed(InternalNodeState internalNodeState)
		{
			if ((internalNodeState & InternalNodeStateInvariants.MayBeModified) == 0)
			{
				throw ExceptionHelper.InvalidOperation("Attempt to modify a node in state '{0}'.", internalNodeState);
			}
		}

		/// <summary>
		/// Returns a copy of the names, sorted ordinally.
		/// </summary>
		internal static string[] SortStringArray(string[] names)
		{
			string[] sorted = (string[])names.Clone();
			Array.Sort(sorted, StringComparer.Ordinal);
			return sorted;
		}

		/// <summary>
		/// Throws when a document node type breaks the document node design pattern: a node may
		/// declare no events, since its state must be held in its properties to take part in undo
		/// and in snapshots. Each type is checked once.
		/// </summary>
		internal static void ValidateDocumentNodeConformsToDesignPattern(Type documentNodeType)
		{
			DocumentNodePatternViolation violation = checkedTypes.GetOrAdd(documentNodeType, FindViolation);
			if (violation != null)
			{
				throw ExceptionHelper.InvalidOperation("{0}", violation.GetViolationReason());
			}
		}

		/// <summary>
		/// Returns null when the values of the type cannot be changed once made (primitives,
		/// strings, enums, the common value types and types marked <see cref="ImmutableAttribute"/>);
		/// otherwise a message saying why the type is not accepted.
		/// </summary>
		internal static string GetErrorMessageIfNotImmutable(Type type, ValueAccessContext valueAccessContext)
		{
			Type underlying = Nullable.GetUnderlyingType(type) ?? type;
			if (underlying.IsPrimitive || underlying.IsEnum
				|| underlying == typeof(string) || underlying == typeof(decimal)
				|| underlying == typeof(DateTime) || underlying == typeof(DateTimeOffset)
				|| underlying == typeof(TimeSpan) || underlying == typeof(Guid)
				|| underlying.IsDefined(typeof(ImmutableAttribute), false))
			{
				return null;
			}

			return Localization.FormatInvariant(
				"The type '{0}' is not immutable, and its values are {1}. Mark an immutable type with the Immutable attribute.",
				type.FullName,
				valueAccessContext == ValueAccessContext.ValueIsCopiedOnAccess ? "copied on access" : valueAccessContext.ToString());
		}

		private static DocumentNodePatternViolation FindViolation(Type documentNodeType)
		{
			string[] eventNames = documentNodeType
				.GetEvents(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
				.Where(e => e.DeclaringType != null && typeof(DocumentNode).IsAssignableFrom(e.DeclaringType))
				.Select(e => e.Name)
				.ToArray();

			return eventNames.Length == 0 ? null : DocumentNodePatternViolation.DeclaresEvents(documentNodeType, eventNames);
		}
	}
}
