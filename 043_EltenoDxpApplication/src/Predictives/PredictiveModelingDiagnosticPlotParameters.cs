/*
 * Defines a serializable document node holding the settings for one diagnostic plot. It stores the
 * plot type, the title, the table and column names for the X and Y data, and whether the plot
 * belongs to an evaluation layout. Each value is set once, either by the public constructor or by
 * the deserialization constructor. The class exposes only getters. GetObjectData writes the seven
 * values under the same private names that the deserialization constructor reads.
 */
using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Predictives
{
	[PersistenceVersion(11, 0)]
	[Serializable]
	[DoNotUseOutsideAssembly]
	internal class PredictiveModelingDiagnosticPlotParameters : DocumentNode
	{
		public PredictiveModelingDiagnosticPlotParameters(string plotType, string plotTitle, string xTableName,
					string xColumnName, string yTableName, string yColumnName, bool isEvaluation)
		{
			// Values are stored as given, with no checks, so null or empty names are accepted.
			CreateProperty(PrivatePropertyNames.PlotType, out this.plotType, plotType);
			CreateProperty(PrivatePropertyNames.PlotTitle, out this.plotTitle, plotTitle);
			CreateProperty(PrivatePropertyNames.XTableName, out this.xTableName, xTableName);
			CreateProperty(PrivatePropertyNames.XColumnName, out this.xColumnName, xColumnName);
			CreateProperty(PrivatePropertyNames.YTableName, out this.yTableName, yTableName);
			CreateProperty(PrivatePropertyNames.YColumnName, out this.yColumnName, yColumnName);
			// The isEvaluation argument is stored under the IsEvaluationLayout name.
			CreateProperty(PrivatePropertyNames.IsEvaluationLayout, out isEvaluationLayout, isEvaluation);
		}

		private PredictiveModelingDiagnosticPlotParameters(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			// Each value is read by the name GetObjectData writes it under, so the two lists must
			// name the same seven properties.
			DeserializeProperty(info, context, PrivatePropertyNames.PlotType, out plotType);
			DeserializeProperty(info, context, PrivatePropertyNames.PlotTitle, out plotTitle);
			DeserializeProperty(info, context, PrivatePropertyNames.XTableName, out xTableName);
			DeserializeProperty(info, context, PrivatePropertyNames.XColumnName, out xColumnName);
			DeserializeProperty(info, context, PrivatePropertyNames.YTableName, out yTableName);
			DeserializeProperty(info, context, PrivatePropertyNames.YColumnName, out yColumnName);
			DeserializeProperty(info, context, PrivatePropertyNames.IsEvaluationLayout, out isEvaluationLayout);
		}

		public string PlotType
		{
			get { return plotType.Value; }
		}

		public string PlotTitle
		{
			get { return plotTitle.Value; }
		}

		public string XTableName
		{
			get { return xTableName.Value; }
		}

		public string XColumnName
		{
			get { return xColumnName.Value; }
		}

		public string YTableName
		{
			get { return yTableName.Value; }
		}

		public string YColumnName
		{
			get { return yColumnName.Value; }
		}

		public bool IsEvaluationLayout
		{
			get { return isEvaluationLayout.Value; }
		}

		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			SerializeProperty(info, context, plotType);
			SerializeProperty(info, context, plotTitle);
			SerializeProperty(info, context, xTableName);
			SerializeProperty(info, context, xColumnName);
			SerializeProperty(info, context, yTableName);
			SerializeProperty(info, context, yColumnName);
			SerializeProperty(info, context, isEvaluationLayout);
		}

		/// <summary>
		/// These fields are declared after the members that use them. C# allows this, and readonly
		/// fields can still be assigned through out arguments in a constructor.
		/// </summary>
		private readonly UndoableProperty<string> plotType;
		private readonly UndoableProperty<string> plotTitle;
		private readonly UndoableProperty<string> xTableName;
		private readonly UndoableProperty<string> xColumnName;
		private readonly UndoableProperty<string> yTableName;
		private readonly UndoableProperty<string> yColumnName;
		private readonly UndoableProperty<bool> isEvaluationLayout;

		/// <summary>
		/// Public names class with no entries of its own, so outside code sees only the base names;
		/// the plot names stay in the private class below.
		/// </summary>
		[DoNotUseOutsideAssembly]
		public abstract class PropertyNames : DocumentNode.PropertyNames
		{
		}

		private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
		{
			public static readonly PropertyName PlotType = CreatePropertyName("PlotType");
			public static readonly PropertyName PlotTitle = CreatePropertyName("PlotTitle");
			public static readonly PropertyName XTableName = CreatePropertyName("XTableName");
			public static readonly PropertyName XColumnName = CreatePropertyName("XColumnName");
			public static readonly PropertyName YTableName = CreatePropertyName("YTableName");
			public static readonly PropertyName YColumnName = CreatePropertyName("YColumnName");
			public static readonly PropertyName IsEvaluationLayout = CreatePropertyName("IsEvaluationLayout");
		}
	}
}
