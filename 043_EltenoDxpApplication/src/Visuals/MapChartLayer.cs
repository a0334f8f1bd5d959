namespace Elteno.Dxp.Application.Visuals
{
	using System;
	using System.Collections.Generic;
	using System.Runtime.Serialization;
	using Elteno.Dxp.Application.Visuals.Maps;
	using Elteno.Dxp.Framework.ApplicationModel;
	using Elteno.Dxp.Framework.DocumentModel;
	using Elteno.Dxp.Framework.Persistence;
	using Elteno.Dxp.Internal;
    using Elteno.Dxp.Xml;

    /// <summary>
    /// A produced layer of a map chart.
    /// </summary>
    [System.Obsolete("Use Elteno.Dxp.Application.Visuals.Maps.MapChartLayer instead.")]
    [Serializable, ApiVersion("2.0"), PersistenceVersion(2, 0)]
	public abstract class MapChartLayer : Elteno.Dxp.Framework.DocumentModel.DocumentNode
	{
        /// <summary>
        /// Name of the layer.
        /// </summary>
        [ApiVersion("2.0")]
        public abstract string Name
        {
            [ApiVersion("2.0")]
            get;
        }
        
        /// <summary>
        /// The constructor is internal, so only types in this assembly can derive from the layer,
        /// even though the class is public.
        /// </summary>
        internal MapChartLayer()
		{
		}

		/// <summary>
		/// Override to specify which triggers should be active.
		/// </summary>
		[DoNotUseOutsideAssembly]
        internal virtual void ConfigurePlotDataTriggers(IList<Trigger> triggers)
        {	
        }

		/// <summary>
		/// Deserialization constructor; it only hands the stream to the base so fields restored
		/// there come back in the same form the base saved them.
		/// </summary>
		internal MapChartLayer(SerializationInfo info, StreamingContext context): base(info, context)
		{
		}
	
		/// <summary>
		/// Sets the <see cref="T:System.Runtime.Serialization.SerializationInfo" /> with information about this object.
		/// </summary>
		/// <param name="info">The data that is required to serialize the target object.</param>
		/// <param name="context">The destination (see <see cref="T:System.Runtime.Serialization.StreamingContext" />) for this serialization.</param>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// No layer fields are added here, so what is saved is exactly what the base writes.
			base.GetObjectData(info, context);
		}
	}
}
