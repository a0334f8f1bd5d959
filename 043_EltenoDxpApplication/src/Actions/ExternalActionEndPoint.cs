using System;
using System.Linq;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Application.Actions
{
	/// <summary>
	/// Represents an end point, somewhere the external action sends, or obtains information from.
	/// </summary>
	[Serializable]
	[PersistenceVersion(56, 0)]
	[PersistenceCompatibilityTypeAdded(56, 0)]
	internal abstract class ExternalActionEndPoint : ISerializable
	{
		/// <summary>
		/// Invokes an exchange with the external end point.
		/// </summary>
		/// <param name="arguments">Input arguments to the action.</param>
		/// <param name="serviceProvider">The service provider to be used.</param>
		public abstract void Invoke(ActionArguments arguments, IServiceProvider serviceProvider);

		/// <summary>
		/// Creates a bundle representation of this instance.
		/// 
		/// This method is intended for internal use
		/// only. The signatures and behaviors of methods marked with this attribute may
		/// change without notice.
		/// </summary>
		/// <param name="serviceProvider">The service provider to be used.</param>
		/// <returns>A bundle containing the information necessary to represent this external action.</returns>
		public abstract JsonBundle ToBundle(IServiceProvider serviceProvider);

		/// <summary>
		/// Tries to create the action inputs needed for this external action. This method
		/// may communicate with the service and request properties defining the inputs.
		/// If this is not successful, an error message will be passed in errorMessage parameter.
		/// </summary>
		public abstract ExternalActionInput[] TryCreateActionInputs(out string errorMessage);

		/// <summary>
		/// Carries settings from the old inputs onto new inputs with the same name, matched by
		/// ordinal key. New inputs with no match keep their defaults and old inputs with no match
		/// are dropped. ToDictionary throws if two current inputs share a name.
		/// </summary>
		public static void CopyConfiguration(ExternalActionInput[] currentInputs, ExternalActionInput[] newInputs)
		{
			var currentInputMap = currentInputs.ToDictionary(input => input.Name, input => input);
			foreach (var newInput in newInputs)
			{
				if (currentInputMap.ContainsKey(newInput.Name))
				{
					newInput.CopyConfiguration(currentInputMap[newInput.Name]);
				}
			}
		}

		#region ISerializable Members
		/// <summary>
		/// Serializes this instance.
		/// </summary>
		/// <param name="info">The info.</param>
		/// <param name="context">The context.</param>
		public abstract void GetObjectData(SerializationInfo info, StreamingContext context);
		#endregion

		/// <summary>
		/// Serialization constructor
		/// </summary>
		protected ExternalActionEndPoint()
		{
		}
		/// <summary>
		/// Serialization constructor
		/// </summary>
		/// <param name="info">The info.</param>
		/// <param name="context">The context.</param>
		protected ExternalActionEndPoint(SerializationInfo info, StreamingContext context)
		{
		}


		/// <summary>
		/// Obtains a JsonBundle describing the card where the external action is represented.
		/// </summary>
		/// <returns>Json representation of the card</returns>
		public abstract JsonBundle GetCardBundle();
	
		/// <summary>
		/// Lets a concrete end point say whether it can be written in the given persistence
		/// version.
		/// </summary>
		public abstract bool IsSupported(PersistenceVersionAttribute version);

		/// <summary>
		/// Returns true if the other object is of the same type as this instance.
		/// </summary>
		public override bool Equals(object other)
		{
			// Two end points are equal whenever they have the same runtime type, whatever their
			// state, so subclasses with state must override this to compare it.
			if (other == null || other.GetType() != GetType())
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Gets the hash code.
		/// </summary>
		public override int GetHashCode()
		{
			// Matches Equals: the hash depends only on the type, so equal end points share a hash.
			return GetType().GetHashCode();
		}
	}
}
