/*
 * Abstract axis that pairs the axis itself with a nested continuous-axis component built from the
 * same configuration. The component is held as a read-only document property, saved and restored
 * under one private property name, and handed out through GetContinuousAxis, while
 * GetCategoricalAxis reports none.
 */
using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// Represents an axis for a scatter plot where data is continuous.
	/// </summary>
	[Serializable]
	[PersistenceVersion(2, 10)]
    [ApiVersion("2.0")]
	public abstract class ContinuousAxisBase : Axis
	{
        /// <summary>
        /// The name keys the component both when it is created and when it is written and read, so
        /// it must not change between saving and loading.
        /// </summary>
        private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
		{
			public static readonly PropertyName ContinuousAxis = CreatePropertyName("ContinuousAxis");
        }

        /// <summary>
        /// Adds no members; it gives the component its own persisted type with the base's
        /// constructors.
        /// </summary>
        [Serializable]
        [PersistenceVersion(2, 10)]
        [DoNotUseOutsideAssembly]
        [ReflectionHelper.Required]
        internal sealed class ContinuousAxisBaseContinuous : Axis.ContinuousAxis
        {
	        [Protected]
	        [ReflectionHelper.Required]
            internal ContinuousAxisBaseContinuous(AxisConfiguration configuration)
	            : base(configuration)
            { }

            private ContinuousAxisBaseContinuous(SerializationInfo info, StreamingContext context)
                : base(info, context)
            { }
        }

		private readonly ContinuousAxisBaseContinuous continuousAxis;

        [DoNotUseOutsideAssembly]
        [ReflectionHelper.Required]
        internal ContinuousAxisBase(string name)
			: this(name, AxisConfiguration.ContinuousAxis())
		{ }

	    [DoNotUseOutsideAssembly]
	    [ReflectionHelper.Required]
		internal ContinuousAxisBase(string name, AxisConfiguration configuration)
			: base(name, configuration)
		{
			// The same configuration goes to the base axis and the component, so both start out
			// alike.
			CreateReadOnlyProperty(PrivatePropertyNames.ContinuousAxis, new ContinuousAxisBaseContinuous(configuration), out continuousAxis);
		}

        protected ContinuousAxisBase(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			// Restores the component from the entry GetObjectData writes under the same name.
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.ContinuousAxis, out continuousAxis);
		}

	    protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.ContinuousAxis, continuousAxis);
		}

		[DoNotUseOutsideAssembly]
		[ReflectionHelper.Required]
		internal ContinuousAxisBaseContinuous Continuous
		{
			get { return continuousAxis; }
		}

        /// <summary>
        /// Callers must expect null: this axis has no categorical side.
        /// </summary>
        internal override ICategoricalAxis GetCategoricalAxis()
        {
            return null;
        }

        internal override IContinuousAxis GetContinuousAxis()
        {
            return continuousAxis;
        }
	}
}
