/*
 * Defines a marker attribute with a free-text justification, usable on classes, structs, enums,
 * methods, interfaces and delegates, plus a sealed subtype whose constructor presets that
 * justification.
 */
using System;

namespace Elteno.Dxp.Internal
{

	[AttributeUsageAttribute(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum | AttributeTargets.Method | AttributeTargets.Interface | AttributeTargets.Delegate)]
	public class EltenoInternalAttribute : Attribute
	{
		public string Justification { get; set; }
	}

	[AttributeUsageAttribute(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum | AttributeTargets.Method | AttributeTargets.Interface | AttributeTargets.Delegate)]
	public sealed class DataAccessApi : EltenoInternalAttribute
	{
		/// <summary>
		/// Named arguments are applied after the constructor runs, so a usage that sets
		/// Justification replaces this preset text.
		/// </summary>
		public DataAccessApi()
		{
			//To make it clear that this should not be public in some way.
			Justification = "We are not having a public API for the 5.0 release.";
		}
	}
}
