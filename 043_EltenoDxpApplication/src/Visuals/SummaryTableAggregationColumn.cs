using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// A statistical measure shown as a column of a <see cref="SummaryTable"/>, named by its
	/// aggregation method (for example "Sum" or "Avg").
	/// </summary>
	[Serializable]
	[ApiVersion("2.0")]
	[PersistenceVersion(2, 0)]
	public sealed class SummaryTableAggregationColumn : DocumentNode
	{
		/// <summary>
		/// Base class for all properties used by <see cref="SummaryTableAggregationColumn"/> in event
		/// handlers, bindings and undo/redo descriptions.
		/// </summary>
		[ApiVersion("2.0")]
		public new abstract class PropertyNames : DocumentNode.PropertyNames
		{
			/// <summary>
			/// The name of the aggregation method.
			/// </summary>
			[ApiVersion("2.0")]
			public static readonly PropertyName MethodName = CreatePropertyName("MethodName");

			/// <summary>
			/// Base constructor for implicitly derived classes.
			/// </summary>
			protected PropertyNames()
			{
			}
		}

		private readonly UndoableProperty<string> methodName;

		/// <summary>
		/// Creates a measure column for the aggregation method <paramref name="methodName"/>.
		/// </summary>
		[ApiVersion("2.0")]
		public SummaryTableAggregationColumn(string methodName)
		{
			Robustness.ValidateArgumentNotNull("methodName", methodName);
			CreateProperty(PropertyNames.MethodName, out this.methodName, methodName);
		}

		/// <summary>
		/// This constructor is used during deserialization.
		/// </summary>
		private SummaryTableAggregationColumn(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			DeserializeProperty(info, context, PropertyNames.MethodName, out this.methodName);
		}

		/// <summary>
		/// Gets the name of the aggregation method.
		/// </summary>
		public string MethodName
		{
			[ApiVersion("2.0")]
			get { return this.methodName.Value; }
		}

		/// <summary>
		/// Gets the display name of the aggregation method, or null when the method is unknown to
		/// the method registry of the document.
		/// </summary>
		public string DisplayName
		{
			[ApiVersion("2.0")]
			get
			{
				LicensedMethodRegistry registry = Context.GetService<LicensedMethodRegistry>();
				IPublicMethod method = registry == null ? null : registry.GetMethod(MethodName);
				return method == null ? null : method.DisplayName;
			}
		}

		/// <summary>
		/// Called when objects are being constructed during serialization.
		/// </summary>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			SerializeProperty(info, context, this.methodName);
		}
	}
}
