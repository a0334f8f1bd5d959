namespace Elteno.Dxp.Application.Visuals
{
	using System;
	using Elteno.Dxp.Data;
    using System.Runtime.Serialization;
    using Elteno.Dxp.Framework.Persistence;
    using Elteno.Dxp.Framework.DocumentModel;
    using Elteno.Dxp.Framework.ApplicationModel;

    /// <summary>
    /// Class that represents expression columns in the Map Chart.
    /// </summary>
    [Serializable, PersistenceVersion(13, 0)]
	internal class MapExpressionColumn : ExpressionColumn
	{
		private readonly string nameInPlotView;

        internal MapExpressionColumn(string nameInPlotView, string expression) : base(expression)
        {
            // The view name is stored as a read-only document property and also copied into the
            // field, so it cannot change after construction.
            CreateReadOnlyProperty(PrivatePropertyNames.NameInPlotView, nameInPlotView, out this.nameInPlotView);
        }

        private MapExpressionColumn(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            // Must read the same property name that GetObjectData writes, or older saved documents
            // lose their view name.
            DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.NameInPlotView, out nameInPlotView);
        }

		/// <summary>
		/// The column is identified by its plot view name, not by its expression, so two columns
		/// with equal expressions but different names stay distinct.
		/// </summary>
		internal override string Id
		{
			get { return nameInPlotView; }
		}
		
		internal override bool IsInner
		{
			get { return false; }
		}

		#region custom data

		/// <summary>
		/// Sets the <see cref="T:System.Runtime.Serialization.SerializationInfo" /> with 
		/// information about this object.
		/// </summary>
		/// <param name="info">The data that is required to serialize the target object.</param>
		/// <param name="context">The destination (see <see cref="T:System.Runtime.Serialization.StreamingContext" />) for 
		/// this serialization.</param>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
            // Written after the base data, under the key that the deserialization constructor
            // reads back.
            SerializeReadOnlyProperty(info, context, PrivatePropertyNames.NameInPlotView, nameInPlotView);
        }

        /// <summary>
        /// Hides the inherited PropertyNames so the view name key stays private to this class.
        /// </summary>
        private new abstract class PrivatePropertyNames : DocumentNode.PropertyNames
        {
            protected PrivatePropertyNames() { }
            public static readonly PropertyName NameInPlotView = CreatePropertyName(nameof(NameInPlotView));
        }

		#endregion
	}
}
