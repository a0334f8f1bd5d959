using System;
using System.Collections.Generic;
using System.IO;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Localization = Elteno.Dxp.Internal.Utilities.Localization;

namespace Elteno.Dxp.Data.DataFunctions
{
    /// <summary>
    ///     The <see cref="DataFunctionCategory"/> class can be used to group one or more data functions in the
    ///     Add Data Functions dialog and in the Used Data Functions dialog. All data functions always belong to at least one
    ///     category. See <see cref="DataFunctionCategory.AllCategories"/> and
    ///     <see cref="DataFunctionCategory.AllBuiltinCategories"/> for more information about categories.
    /// </summary>
    /// <remarks>
    ///     New in 12.1
    /// </remarks>
    [ApiVersion("12.1.0")]
    public sealed class DataFunctionCategory
    {
        /// <summary>
        /// The member order here is independent of the order in AllCategories, which is built
        /// explicitly in the properties below.
        /// </summary>
        private enum CategoryImpl
        {
            Default,
            AnomalyDetection,
            Audio,
            Clustering,
            Connection,
            DataAccess,
            Evaluation,
            Exploration,
            Forecasting,
            Prediction,
            Preparation,
            Similarities,
            Spatial,
            Text,
            Vision,
            Custom,
        }

        /// <summary>
        ///     Default category.
        /// </summary>
        /// <remarks>
        ///     New in 12.1
        /// </remarks>
        [ApiVersion("12.1.0")]
        public static readonly DataFunctionCategory Default = new(CategoryImpl.Default);

        /// <summary>
        ///     Anomaly Detection category.
        /// </summary>
        /// <remarks>
        ///     New in 12.1
        /// </remarks>
        [ApiVersion("12.1.0")]
        public static readonly DataFunctionCategory AnomalyDetection = new(CategoryImpl.AnomalyDetection);

        /// <summary>
        ///     Audio category.
        /// </summary>
        /// <remarks>
        ///     New in 12.1
        /// </remarks>
        [ApiVersion("12.1.0")]
        public static readonly DataFunctionCategory Audio = new(CategoryImpl.Audio);

        /// <summary>
        ///     Clustering category.
        /// </summary>
        /// <remarks>
        ///     New in 12.1
        /// </remarks>
        [ApiVersion("12.1.0")]
        public static readonly DataFunctionCategory Clustering = new(CategoryImpl.Clustering);

        /// <summary>
        ///     Connection category.
        /// </summary>
        /// <remarks>
        ///     New in 12.1
        /// </remarks>
        [ApiVersion("12.1.0")]
        public static readonly DataFunctionCategory Connection = new(CategoryImpl.Connection);

        /// <summary>
        ///     DataAccess category.
        /// </summary>
        /// <remarks>
        ///     New in 12.1
        /// </remarks>
        [ApiVersion("12.1.0")]
        public static readonly DataFunctionCategory DataAccess = new(CategoryImpl.DataAccess);

        /// <summary>
        ///     Evaluation category.
        /// </summary>
        /// <remarks>
        ///     New in 12.1
        /// </remarks>
        [ApiVersion("12.1.0")]
        public static readonly DataFunctionCategory Evaluation = new(CategoryImpl.Evaluation);

        /// <summary>
        ///     Exploration category.
        /// </summary>
        /// <remarks>
        ///     New in 12.1
        /// </remarks>
        [ApiVersion("12.1.0")]
        public static readonly DataFunctionCategory Exploration = new(CategoryImpl.Exploration);

        /// <summary>
        ///     Forecasting category.
        /// </summary>
        /// <remarks>
        ///     New in 12.1
        /// </remarks>
        [ApiVersion("12.1.0")]
        public static readonly DataFunctionCategory Forecasting = new(CategoryImpl.Forecasting);

        /// <summary>
        ///     Prediction category.
        /// </summary>
        /// <remarks>
        ///     New in 12.1
        /// </remarks>
        [ApiVersion("12.1.0")]
        public static readonly DataFunctionCategory Prediction = new(CategoryImpl.Prediction);

        /// <summary>
        ///     Preparation category.
        /// </summary>
        /// <remarks>
        ///     New in 12.1
        /// </remarks>
        [ApiVersion("12.1.0")]
        public static readonly DataFunctionCategory Preparation = new(CategoryImpl.Preparation);

        /// <summary>
        ///     Similarities category.
        /// </summary>
        /// <remarks>
        ///     New in 12.1
        /// </remarks>
        [ApiVersion("12.1.0")]
        public static readonly DataFunctionCategory Similarities = new(CategoryImpl.Similarities);

        /// <summary>
        ///     Spatial category.
        /// </summary>
        /// <remarks>
        ///     New in 12.1
        /// </remarks>
        [ApiVersion("12.1.0")]
        public static readonly DataFunctionCategory Spatial = new(CategoryImpl.Spatial);

        /// <summary>
        ///     Text category.
        /// </summary>
        /// <remarks>
        ///     New in 12.1
        /// </remarks>
        [ApiVersion("12.1.0")]
        public static readonly DataFunctionCategory Text = new(CategoryImpl.Text);

        /// <summary>
        ///     Vision category.
        /// </summary>
        /// <remarks>
        ///     New in 12.1
        /// </remarks>
        [ApiVersion("12.1.0")]
        public static readonly DataFunctionCategory Vision = new(CategoryImpl.Vision);

        /// <summary>
        ///     Custom category.
        /// </summary>
        /// <remarks>
        ///     New in 12.1
        /// </remarks>
        [ApiVersion("12.1.0")]
        public static readonly DataFunctionCategory Custom = new(CategoryImpl.Custom);

        private readonly CategoryImpl category;

        /// <summary>
        /// The constructor is private, so the static fields are the only instances and reference
        /// equality identifies a category.
        /// </summary>
        private DataFunctionCategory(CategoryImpl category)
        {
            this.category = category;
        }

        /// <summary>
        ///     The display name of the category. This is not localized and should not be presented to end users.
        /// </summary>
        /// <remarks>
        ///     New in 12.1
        /// </remarks>
        [ApiVersion("12.1.0")]
        public string Name
        {
            // Derived from the enum member's identifier, so renaming a CategoryImpl member changes
            // this name, the keywords and the value FromName accepts. For example AnomalyDetection
            // gives "anomalydetection".
            get { return category.ToString().ToLowerInvariant(); }
        }

        /// <summary>
        ///     The name of the category. This name is localized and should be presented to end users.
        /// </summary>
        /// <remarks>
        ///     New in 12.1
        /// </remarks>
        [ApiVersion("12.1.0")]
        public string DisplayName => category switch
        {
            CategoryImpl.Default => Properties.Resources.DataFunctionCategoryDefault,
            CategoryImpl.AnomalyDetection => Properties.Resources.DataFunctionCategoryAnomalyDetection,
            CategoryImpl.Audio => Properties.Resources.DataFunctionCategoryAudio,
            CategoryImpl.Clustering => Properties.Resources.DataFunctionCategoryClustering,
            CategoryImpl.Connection => Properties.Resources.DataFunctionCategoryConnect,
            CategoryImpl.DataAccess => Properties.Resources.DataFunctionCategoryDataAccess,
            CategoryImpl.Evaluation => Properties.Resources.DataFunctionCategoryEvaluate,
            CategoryImpl.Exploration => Properties.Resources.DataFunctionCategoryExplore,
            CategoryImpl.Forecasting => Properties.Resources.DataFunctionCategoryForecasting,
            CategoryImpl.Prediction => Properties.Resources.DataFunctionCategoryPredict,
            CategoryImpl.Preparation => Properties.Resources.DataFunctionCategoryPrepare,
            CategoryImpl.Similarities => Properties.Resources.DataFunctionCategorySimilarities,
            CategoryImpl.Spatial => Properties.Resources.DataFunctionCategorySpatial,
            CategoryImpl.Text => Properties.Resources.DataFunctionCategoryText,
            CategoryImpl.Vision => Properties.Resources.DataFunctionCategoryVision,
            CategoryImpl.Custom => Properties.Resources.DataFunctionCategoryCustom,
            _ => throw new ArgumentOutOfRangeException(),
        };

        internal IEnumerable<string> Keywords
        {
            get
            {
                // Default and Custom contribute no search keywords, so filtering by keyword never
                // matches them.
                if (category == CategoryImpl.Default || category == CategoryImpl.Custom)
                {
                    yield break;
                }

                yield return Name;
                // The localized name is lowered with the UI culture, while Name is lowered
                // invariantly. It is yielded only when it differs, so an English UI gives a single
                // keyword for most categories.
                string displayName = DisplayName.ToLower(Localization.CurrentUICulture);
                if (displayName != Name)
                {
                    yield return displayName;
                }
            }
        }

        internal string IconPathRelative
        {
            get
            {
                var dir = "Images/Application/Fx";
                switch (category)
                {
                    case CategoryImpl.Default: return $"{dir}/icon_fx.svg";
                    // Custom has no icon path, so IconPathAbsolute and ReadIconBytes must not be
                    // used for Custom: the Replace call would throw on null.
                    case CategoryImpl.Custom: return null;
                    // The file name uses the enum identifier with its original casing, not Name,
                    // so Vision maps to "Images/Application/Fx/Categories/Vision.svg". Renaming a
                    // member requires renaming the icon file.
                    default: return $"{dir}/Categories/{category}.svg";
                }
            }
        }

        internal string IconPathAbsolute
        {
            get
            {
                var fileLocation = typeof(DataFunctionCategory).Assembly.Location;
                // The relative path uses forward slashes and is converted to the platform
                // separator, then resolved under a WebView folder beside the assembly file.
                return Path.Combine(Path.GetDirectoryName(fileLocation), "WebView", IconPathRelative.Replace('/', Path.DirectorySeparatorChar));
            }
        }

        internal byte[] ReadIconBytes() => File.ReadAllBytes(IconPathAbsolute);

        internal static IList<DataFunctionCategory> AllCategories
        {
            get
            {
                // The order is fixed: Default first, then the built-in categories, and Custom
                // last. A new list is built on every access, so callers may modify it without
                // affecting other callers.
                return new List<DataFunctionCategory> { Default }
                    .Apply(list => list.AddRange(AllBuiltinCategories))
                    .Apply(list => list.Add(Custom));
            }
        }

        internal static IList<DataFunctionCategory> AllBuiltinCategories
        {
            get
            {
                // Default and Custom are excluded here. A new enum member must be added to this
                // array and to both switch expressions, or DisplayName and FromName will throw for
                // it.
                return new[] { AnomalyDetection, Audio, Clustering, Connection, DataAccess, Evaluation, Exploration, Forecasting, Prediction, Preparation, Similarities, Spatial, Text, Vision };
            }
        }

        internal static DataFunctionCategory FromName(string name)
        {
            // The match ignores case and also accepts numeric strings that Enum.TryParse
            // understands. An unknown name returns null instead of throwing.
            if (Enum.TryParse(name, true, out CategoryImpl categoryImpl))
            {
                return categoryImpl switch
                {
                    CategoryImpl.Default => Default,
                    CategoryImpl.AnomalyDetection => AnomalyDetection,
                    CategoryImpl.Audio => Audio,
                    CategoryImpl.Clustering => Clustering,
                    CategoryImpl.Connection => Connection,
                    CategoryImpl.DataAccess => DataAccess,
                    CategoryImpl.Evaluation => Evaluation,
                    CategoryImpl.Exploration => Exploration,
                    CategoryImpl.Forecasting => Forecasting,
                    CategoryImpl.Prediction => Prediction,
                    CategoryImpl.Preparation => Preparation,
                    CategoryImpl.Similarities => Similarities,
                    CategoryImpl.Spatial => Spatial,
                    CategoryImpl.Text => Text,
                    CategoryImpl.Vision => Vision,
                    CategoryImpl.Custom => Custom,
                    _ => throw new ArgumentOutOfRangeException(),
                };
            }
            return null;
        }
    }
}
