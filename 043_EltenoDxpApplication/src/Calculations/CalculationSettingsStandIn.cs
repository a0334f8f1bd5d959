/*
 * Keeps calculation settings round-tripping through serialization and explicit cloning. The base
 * settings data is read and written first, then StandInHelper handles the MissingExtension record,
 * and StandInHelper also performs cloning. UpdateBehavior always reports the enum's default value.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Formats;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.DataOverview;
using Elteno.Dxp.Framework;
using System.Linq;

namespace Elteno.Dxp.Application.Calculations
{
	/// <summary>
	/// Stand-in for calculation settings whose extension is missing.
	/// </summary>
	[PersistenceVersion(2, 0)]
	[ExtensionStandIn]
	[Serializable]
	internal sealed class CalculationSettingsStandIn : CalculationSettings, IExplicitlyClonable
	{
		/// <summary>
		/// Assigned only in the deserialization constructor, so it stays null when the
		/// parameterless constructor is used.
		/// </summary>
		private readonly MissingExtension missingExtension;

		public CalculationSettingsStandIn()
		{
		}

		private CalculationSettingsStandIn(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			// Runs after base(info, context) has read the base settings; StandInHelper receives
			// base.GetObjectData as a delegate.
			missingExtension = StandInHelper.Deserialize(info, context, base.GetObjectData);
		}

		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			// Written after the base data, in the same order the deserialization constructor reads
			// it.
			StandInHelper.Serialize(info, context, missingExtension);
		}

		object IExplicitlyClonable.Clone(CloneDict dict, PersistenceContextState targetState, StreamingContext sContext, StreamingContext dContext)
		{
			return StandInHelper.Clone(this, dict, targetState, sContext, dContext);
		}

		void IExplicitlyClonable.UpdateReferences(CloneDict dict)
		{
			// Remaps references inside the MissingExtension through the CloneDict used for the
			// clone.
			missingExtension.UpdateReferences(dict);
		}

		#region Overrides inherited from class CalculationSettings

		public override CalculationUpdateBehavior UpdateBehavior
		{
			get
			{
				return default(CalculationUpdateBehavior);
			}
		}
		#endregion
	}
}
