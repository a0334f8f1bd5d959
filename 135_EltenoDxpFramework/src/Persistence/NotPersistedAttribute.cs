using System;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Shared;

namespace Elteno.Dxp.Framework.Persistence
{
	/// <summary>
	/// Marks types to be excluded from serialization for persistence.
	/// </summary>
	[ApiVersion("2.0"), ActionModsApi("2.0", ActionModsApproval.Approved, ActionModCapability.DataAndState, "Attributes serve no function in scripts."), AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum, AllowMultiple=false, Inherited=true)]
	// Inheritance intentionally allowed for subclasses of classes to not the be persisted.
	public sealed class NotPersistedAttribute : Attribute
	{
		/// <summary>
		/// Constructs an instance.
		/// </summary>
		[ApiVersion("2.0")]
		public NotPersistedAttribute()
		{
		}

		static internal bool IsMarkedWithNotPersistedAttribute(Type t)
		{
			Type notPersistedAttributeType = typeof(NotPersistedAttribute);
			Type internalNotPersitedAttributeType = typeof(InternalNotPersistedAttribute);
			// Inherited attributes are included, so subclasses of a marked class are excluded as
			// well; this matches Inherited=true on the attribute.
			foreach (object customAttribute in t.GetCustomAttributes(true))
			{
				Type customAttributeType = customAttribute.GetType();
				// The attribute type is compared exactly, so a type derived from either attribute
				// class would not match.
				if (customAttributeType == notPersistedAttributeType || customAttributeType == internalNotPersitedAttributeType)
				{
					return true;
				}
			}
			return false;
		}
	}
}
