using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Application.Visuals.ConditionalColoring;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Data.Columns;

namespace Elteno.Dxp.Application.Visuals
{
    /// <summary>
    /// Represents a visualization used in an individual scorecard.
    /// </summary>
    [PersistenceCompatibilityTypeAdded(25, 0)]
    [PersistenceVersionAttribute(25, 0)]
    [ApiVersionAttribute("7.8.0")]
    [Serializable]
    public sealed class KpiContent : DocumentNode, IVisual
    {
        private static readonly StatelessDependencyDeclarer TitleTrigger = new StatelessDependencyDeclarer(TitleTrigger_);
        private readonly KpiVisualization kpiVisualization;
        private readonly PreprocessorNode title;

        /// <summary>
        /// Holds the property names used by this type.
        /// </summary>
        [ApiVersionAttribute("7.8.0")]
        public abstract new class PropertyNames : DocumentNode.PropertyNames
        {
            /// <summary>
            /// The title of this visualization. This property is the evaluated
            /// result of the <see cref="PropertyNames.TitleExpression"/> property.
            /// </summary>
            [ApiVersionAttribute("7.8.0")]
            public static readonly PropertyName Title = CreatePropertyName("Title");

            /// <summary>
            /// The title expression for the visualization and it's title bar. This propery be infix
            /// expressions or JList expressions. The expression might contain titles and macros.
            /// </summary>
            internal static readonly PropertyName TitleExpression = CreatePropertyName("TitleExpression");
        }

        abstract class PrivatePropertyNames : DocumentNode.PropertyNames
        {
            /// <summary>
            /// The stored name is not the member name. Renaming it would stop saved documents from
            /// loading this property.
            /// </summary>
            public static readonly PropertyName KpiVisualization = CreatePropertyName("MiniatureVisualization");
        }

        internal KpiContent(KpiVisualization kpiVisualization)
        {
            // The title expression starts as an empty string.
            CreateReadOnlyProperty(PropertyNames.TitleExpression, new PreprocessorNode(string.Empty, string.Empty), out title);
            CreateReadOnlyProperty(PrivatePropertyNames.KpiVisualization, kpiVisualization, out this.kpiVisualization);
            // The title event relay is not serialized, so both constructors must recreate it.
            InitRuntimeProperties();
        }

        #region serialization

        private KpiContent(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            DeserializeReadOnlyProperty(info, context, PropertyNames.TitleExpression, out title);
            DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.KpiVisualization, out kpiVisualization);
            InitRuntimeProperties();
        }

        #endregion

        /// <summary>
        /// Gets or sets the title of the visualization. The value of the <see cref="TitleExpression"/>
        /// property will be set to match iff this method succeeds. This property, in this case, detaches the
        /// visualization title expression from the title property of the containing visualization and applies
        /// <paramref name="value"/> to <see cref="TitleExpression"/> directly.
        /// </summary>
        /// <exception cref="ArgumentException">
        /// Thrown if <paramref name="value"/> represents a syntactically invalid expression.
        /// Will leave the visualization's current expression untouched in this case.
        /// </exception>
        public string Title
        {
            // Reading the title returns the preprocessed (evaluated) expression. Writing sets the
            // raw input expression, so a value written may differ from the value read back.
            [ApiVersionAttribute("7.8.0")]
            get { return title.PreProcessedExpression; }
            [ApiVersionAttribute("7.8.0")]
            set { TitleExpression = value; }
        }

        /// <summary>
        /// Gets the visualization contained in this node.
        /// </summary>
        public KpiVisualization Visualization
        {
            [ApiVersionAttribute("7.8.0")]
            get { return kpiVisualization; }
        }

        #region IVisual Members

        /// <summary>
        /// Gets a document node that representing the visualization.
        /// </summary>
        DocumentNode IVisual.NodeContext
        {
            get { return this; }
        }

        /// <summary>
        /// Gets or sets an ITitle title expression. Setting this property to null is not allowed.
        /// </summary>
        string ITitledItem.TitleExpression
        {
            get { return this.TitleExpression; }
            set { TitleExpression = value; }
        }

        /// <summary>
        /// Gets this kpi content's visualization.
        /// </summary>
        Visualization IVisual.Visualization
        {
            get { return this.Visualization; }
        }

        /// <summary>
        /// Gets a true value. Setting this property has no effect.
        /// </summary>
        bool IVisual.ShowTitle
        {
            // KPI tiles always show their title, so setting this is deliberately ignored.
            get { return true; }
            set { }
        }

        /// <summary>
        /// Gets or sets the unevalauted title expression.
        /// </summary>
        internal string TitleExpression
        {
            get { return title.InputExpression; }
            set
            {
                // Null is rejected. An empty string is accepted.
                Robustness.ValidateArgumentNotNull("Title", value);
                title.SetExpression(value);
            }
        }

        Trigger IVisual.GetShowTitleTrigger()
        {
            // The title is always shown, so its visibility never changes and no trigger is needed.
            return Trigger.NeverTrigger;
        }

        Trigger IVisual.GetTitleTrigger()
        {
            // The trigger fires on the Title relay, which in turn follows changes to the
            // preprocessed expression.
            return Trigger.CreatePropertyTrigger(this, PropertyNames.Title);
        }

        #endregion

        /// <summary>
        /// Duplicates this KpiContent.
        /// </summary>
        /// <returns>An exact copy of this KpiContent, that is still in the same document.</returns>
        [DoNotUseOutsideAssemblyAttribute]
        internal KpiContent InternalDuplicate()
        {
            // The copy stays in the same document and is not yet attached, so the caller must
            // insert it.
            return DuplicateSubtree<KpiContent>();
        }

        #region serialization
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            SerializeReadOnlyProperty(info, context, PropertyNames.TitleExpression, this.title);
            SerializeReadOnlyProperty(info, context, PrivatePropertyNames.KpiVisualization, this.kpiVisualization);
        }
        #endregion

        /// <summary>
        /// Fetches an interface of a given service type, where applicable.
        /// </summary>
        /// <param name="serviceType">The type of service to return.</param>
        /// <returns>A service object of type serviceType, or null if there is no such service.</returns>
        protected override object GetService(Type serviceType)
        {
            if (serviceType == typeof (IVisual))
            {
                return this;
            }
            if (serviceType == typeof (IColorRuleVisualization))
            {
                return this.Visualization;
            }
            //Handle IDataPropertyRegistry specifically here to statically wrap the real request with a more specific data properties registry.
            //Otherwise each node need to specifically intersept the request by overriding with their own GetService implementations.
            if (serviceType == typeof(IDataPropertyRegistry) && InternalNodeState != InternalNodeState.New)
            {
                IDataPropertyRegistry registry = (IDataPropertyRegistry)base.GetService(serviceType);
                // Without a visualization, the base registry is passed through unchanged.
                return Visualization != null ? Visualization.GetDataPropertyRegistry(registry) : registry;
            }
            return base.GetService(serviceType);
        }

        private static Trigger TitleTrigger_(DocumentNode node)
        {
            // The trigger follows the evaluated expression, not the input, so the Title relay
            // fires when the evaluated result changes.
            return Trigger.CreatePropertyTrigger(((KpiContent)node).title,
                                                 PreprocessorNode.PropertyNames.PreProcessedExpression);
        }

        private void InitRuntimeProperties()
        {
            CreateEventRelay(PropertyNames.Title, TitleTrigger);
        }
    }

    /// <summary>
    /// An instance of this class represents a 
    /// <see cref="Elteno.Dxp.Data.SortKey"/> in an <see cref="Elteno.Dxp.Application.Visuals.KpiChart"/> visualization.
    /// </summary>
    [PersistenceCompatibilityTypeAdded(25, 0)]
    [PersistenceVersionAttribute(27, 0)]
    [ApiVersionAttribute("7.8.0")]
    [Serializable]
    public sealed class KpiSortColumn : ExpressionColumn
    {
        /// <summary>
        /// This constructor should not be used as you should get an existing instance from the Sorting collection of the axis instead.
        /// </summary>
        [DoNotUseOutsideAssemblyAttribute]
        internal KpiSortColumn(string expression) : base(expression)
        {
        }

        #region serialization
        KpiSortColumn(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
        }
        #endregion
    }
}
