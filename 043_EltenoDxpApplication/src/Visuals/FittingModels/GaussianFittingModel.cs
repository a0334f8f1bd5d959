using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Computations.CurveFit;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.FittingModels
{
    /// <summary>
    /// A fitting model that can fit a 2D gaussian curve. Supported by VisualContent.
    /// 
    /// Secondary and Tertiary axes are not supported.
    /// </summary>
    [PersistenceVersion(6, 0)]
    [ApiVersion("3.1.0")]
    [Serializable]
    public sealed class GaussianFittingModel : FittingModel
    {
        /// <summary>
        /// Used to specify the names of properties available on a <see cref="GaussianFittingModel"/>.
        /// </summary>
        [ApiVersion("3.1.0")]
        public new abstract class PropertyNames : FittingModel.PropertyNames
        {
            /// <summary>
            /// The name of the property determining if the Position property
            /// of the fitting model can be changed by the Fit to Data command.
            /// </summary>
            [ApiVersion("3.1.0")]
            public static readonly PropertyName PositionIsFixed = CreatePropertyName("PositionIsFixed");

            /// <summary>
            /// The name of the property determining if the Width property
            /// of the fitting model can be changed by the Fit to Data command.
            /// </summary>
            [ApiVersion("3.1.0")]
            public static readonly PropertyName WidthIsFixed = CreatePropertyName("WidthIsFixed");

            /// <summary>
            /// The name of the property determining if the Amplitude property
            /// of the fitting model can be changed by the Fit to Data command.
            /// </summary>
            [ApiVersion("3.1.0")]
            public static readonly PropertyName AmplitudeIsFixed = CreatePropertyName("AmplitudeIsFixed");

            /// <summary>
            /// The name of the property containing the current position of the gaussian. 
            /// </summary>
            [ApiVersion("3.1.0")]
            public static readonly PropertyName Position = CreatePropertyName("Position");

            /// <summary>
            /// The name of the property containing the current width of the gaussian. 
            /// </summary>
            [ApiVersion("3.1.0")]
            public static readonly PropertyName Width = CreatePropertyName("Width");

            /// <summary>
            /// The name of the property containing the current amplitude of the gaussian. 
            /// </summary>
            [ApiVersion("3.1.0")]
            public static readonly PropertyName Amplitude = CreatePropertyName("Amplitude");

        }


        /// <summary>
        /// The three IsFixed flags pair with the Position, Width and Amplitude values below. A
        /// fixed flag tells a fit to hold the matching value as a constant instead of solving for
        /// it.
        /// </summary>
        private readonly UndoableProperty<bool> positionIsFixed;
        private readonly UndoableProperty<bool> widthIsFixed;
        private readonly UndoableProperty<bool> amplitudeIsFixed;
        private readonly UndoableProperty<double> position;
        private readonly UndoableProperty<double> width;
        private readonly UndoableProperty<double> amplitude;

        #region .ctor and properties
        /// <summary>
        /// Default constructor.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal GaussianFittingModel()
            : base()
        {
            // Defaults are nothing fixed, position 0, width 1 and amplitude 1. Each property is
            // keyed by its PropertyNames entry, and the deserialization constructor reads it back
            // under the same name.
            CreateProperty(PropertyNames.PositionIsFixed, out positionIsFixed, false);
            CreateProperty(PropertyNames.WidthIsFixed, out widthIsFixed, false);
            CreateProperty(PropertyNames.AmplitudeIsFixed, out amplitudeIsFixed, false);
            CreateProperty(PropertyNames.Position, out position, 0d);
            CreateProperty(PropertyNames.Width, out width, 1d);
            CreateProperty(PropertyNames.Amplitude, out amplitude, 1d);

            // The curve fit model is created only to read its expression. The curve is registered
            // under the key "curve", which the Curve getter looks up, so the two strings must stay
            // equal.
            CurveFitModel curveType = new GaussianCurveFitModel();
            CreateCurve("curve", Properties.Resources.GaussianCurveName, curveType.Expression);
        }

        /// <summary>
        /// Deserialization constructor.
        /// </summary>
        /// <param name="info">Serialization data.</param>
        /// <param name="context">Serialization context.</param>
        private GaussianFittingModel(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Values are read by name, so the order need not match GetObjectData. Every property
            // serialized there must still be read here, or its field stays unassigned.
            DeserializeProperty(info, context, PropertyNames.PositionIsFixed, out positionIsFixed);
            DeserializeProperty(info, context, PropertyNames.WidthIsFixed, out widthIsFixed);
            DeserializeProperty(info, context, PropertyNames.AmplitudeIsFixed, out amplitudeIsFixed);
            DeserializeProperty(info, context, PropertyNames.Position, out position);
            DeserializeProperty(info, context, PropertyNames.Width, out width);
            DeserializeProperty(info, context, PropertyNames.Amplitude, out amplitude);
        }

        /// <summary>
        /// Returns reference to the reference curve
        /// </summary>
        /// <returns>The reference curve.</returns>
        public ReferenceCurve Curve
        {
            // This looks up the key "curve" that the constructor registered.
            [ApiVersion("3.1.0")]
            get { return GetCurve("curve"); }
        }

        /// <summary>
        /// Indicates whether the position of the gaussian should be fixed during
        /// a fit operation. By default this is false.
        /// </summary>
        public bool PositionIsFixed
        {
            [ApiVersion("3.1.0")]
            get { return positionIsFixed.Value; }
            [ApiVersion("3.1.0")]
            set { positionIsFixed.Value = value; }
        }

        /// <summary>
        /// Indicates whether the width of the gaussian should be fixed during
        /// a fit operation. By default this is false.
        /// </summary>
        public bool WidthIsFixed
        {
            [ApiVersion("3.1.0")]
            get { return widthIsFixed.Value; }
            [ApiVersion("3.1.0")]
            set { widthIsFixed.Value = value; }
        }

        /// <summary>
        /// Indicates whether the amplitude of the gaussian should be fixed during
        /// a fit operation. By default this is false.
        /// </summary>
        public bool AmplitudeIsFixed
        {
            [ApiVersion("3.1.0")]
            get { return amplitudeIsFixed.Value; }
            [ApiVersion("3.1.0")]
            set { amplitudeIsFixed.Value = value; }
        }

        /// <summary>
        /// Gets or sets the position of the gaussian. 
        /// </summary>
        /// <remarks>
        /// The position is the value on the axis the <see cref="FittingModel.YAxis"/> the gaussian is calculated in
        /// and hence the value where the maximum point of the gaussian is found.
        /// </remarks>
        public double Position
        {
            [ApiVersion("3.1.0")]
            get { return position.Value; }
            [ApiVersion("3.1.0")]
            set { position.Value = value; }
        }

        /// <summary>
        /// Gets or sets the width of the gaussian. 
        /// </summary>
        /// <remarks>
        /// The width of the gaussian (also known as the sigma in statistics) specifies the width of the distribution. 
        /// </remarks>
        public double Width
        {
            [ApiVersion("3.1.0")]
            get { return width.Value; }
            [ApiVersion("3.1.0")]
            set { width.Value = value; }
        }

        /// <summary>
        /// Gets or sets the amplitude of the gaussian. 
        /// </summary>
        /// <remarks>
        /// If <see cref="FittingModel.ShowInTrellis"/> is false, the amplitude specifies the area beneath the
        /// gaussian shape on the current axes.
        /// 
        /// If <see cref="FittingModel.ShowInTrellis"/> is true, the amplitude will be scaled by total number of data
        /// items shown in the trellis view.
        /// </remarks>
        public double Amplitude
        {
            [ApiVersion("3.1.0")]
            get { return amplitude.Value; }
            [ApiVersion("3.1.0")]
            set { amplitude.Value = value; }
        }
        #endregion

        #region ModelBase Members


        /// <summary>
        /// Configures the model
        /// </summary>
        /// <param name="configurator">The model configurator</param>
        protected override void ConfigureModelCore(FittingModelConfigurator configurator)
        {
            // Result variables come from the curve model's own variable list. Their names
            // therefore stay in step with the expression used for the curve.
            CurveFitModel curveType = new GaussianCurveFitModel();
            foreach (CurveFitVariable curveFitVariable in curveType.CurveFitVariables)
            {
                configurator.RegisterResultVariable(curveFitVariable.Name, DataType.Real, curveFitVariable.Name, curveFitVariable.Description);
            }
            // Default details are attached to this model's single curve.
            configurator.AddDefaultDetails(Curve);
        }

        /// <summary>
        /// Returns a trigger expressing what needs to happen for the fitting model to reconfigure.
        /// </summary>
        /// <returns>The configure trigger.</returns>
        protected override Trigger GetConfigureModelTriggerCore()
        {
            // A change to any of these six properties reconfigures the model. A property left out
            // of this list would not refresh the curve when it changes.
            return Trigger.CreatePropertyTrigger(this, PropertyNames.PositionIsFixed, PropertyNames.Position, PropertyNames.WidthIsFixed, PropertyNames.Width, PropertyNames.AmplitudeIsFixed, PropertyNames.Amplitude);
        }

        /// <summary>
        /// Handle fitting of the model
        /// </summary>
        protected override void Fit(FittingModelData data, FittingModelOutput output)
        {
            // A fresh curve model is built for every fit, so constant states from an earlier fit
            // never carry over. Each call passes the current flag together with the current value,
            // so a fixed parameter is held at the value stored on this model.
            var curveType = new GaussianCurveFitModel();
            curveType.SetPositionConstantState(this.PositionIsFixed, this.Position);
            curveType.SetWidthConstantState(this.WidthIsFixed, this.Width);
            curveType.SetAmplitudeConstantState(this.AmplitudeIsFixed, this.Amplitude);
            // The resource text is the message reported if this fit fails.
            FitAndHandleResult(curveType, data, output, Elteno.Dxp.Application.Properties.Resources.GaussianFitErrorMessage);
        }

        /// <summary>
        /// Serializes the object.
        /// </summary>
        /// <param name="info">Serialization data.</param>
        /// <param name="context">Serialization context.</param>
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // The base data is written first, then the six local properties. A property dropped
            // here would be lost on save while the deserialization constructor still expects it.
            base.GetObjectData(info, context);
            SerializeProperty(info, context, positionIsFixed);
            SerializeProperty(info, context, widthIsFixed);
            SerializeProperty(info, context, amplitudeIsFixed);
            SerializeProperty(info, context, position);
            SerializeProperty(info, context, width);
            SerializeProperty(info, context, amplitude);
        }

        #endregion

    }
}
