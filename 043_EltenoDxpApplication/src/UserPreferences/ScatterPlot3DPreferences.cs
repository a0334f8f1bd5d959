using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Preferences;

namespace Elteno.Dxp.Application.UserPreferences
{
	/// <summary>
	/// Contains the default values for the Scatter Plot 3D
	/// </summary>
	[PersistenceVersion(12, 0)]
	internal sealed class ScatterPlot3DPreferences : PreferenceBase, IHasDefaultTitlePreference
	{
		/// <summary>
		/// This stores the Shape3D object directly, with no enum conversion. The shape therefore
		/// lives in whatever form that type persists in.
		/// </summary>
		private readonly PreferenceProperty<Shape3D> fixedShape;
		private readonly PreferenceProperty<bool> legendVisible;
		private readonly PreferenceProperty<bool> showNavigation;
		private readonly PreferenceProperty<bool> useSeparateColorForMarkedItems;
		private readonly PreferenceProperty<string> defaultTitle;

		/// <summary>
		/// Initializes an instance of the <see cref="ScatterPlot3DPreferences"/> class.
		/// </summary>
		public ScatterPlot3DPreferences()
		{
			// Only this entry is registered with PreferenceUsage.NotEditable, while every other
			// preference in these files is SingleUser. Its default is a new cube shape created for
			// each instance of this class.
			fixedShape = AddPreference(new PreferenceProperty<Shape3D>("FixedShape", "1.0", PreferencePersistenceScope.Server, PreferenceUsage.NotEditable, new Shape3D(Shape3DType.Cube)));
			legendVisible = AddPreference(new PreferenceProperty<bool>("LegendVisible", "1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, true));
			showNavigation = AddPreference(new PreferenceProperty<bool>("ShowNavigation", "1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, true));
			useSeparateColorForMarkedItems = AddPreference(new PreferenceProperty<bool>("UseSeparateColorForMarkedItems", "5.5.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, false));
			// As in the other chart classes, the default title is the unresolved placeholder
			// "${AutoTitle}".
			defaultTitle = AddPreference(new PreferenceProperty<string>("DefaultTitle", "1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, "${AutoTitle}"));
		}

		/// <summary>
		/// Gets or sets the default title
		/// </summary>
		public string DefaultTitle
		{
			get { return defaultTitle.Value; }
			set { defaultTitle.Value = value; }
		}

		/// <summary>
		/// Gets or sets if a separate color shall be used for marked items
		/// </summary>
		public bool UseSeparateColorForMarkedItems
		{
			get { return useSeparateColorForMarkedItems.Value; }
			set { useSeparateColorForMarkedItems.Value = value; }
		}

		/// <summary>
		/// Gets or sets the fixed marker type
		/// </summary>
		public Shape3D FixedShape
		{
			// The getter returns the stored Shape3D instance itself. Whether callers that change
			// it also change the stored preference depends on Shape3D, which is not defined in
			// these files.
			get { return fixedShape.Value; }
			set { fixedShape.Value = value; }
		}

		/// <summary>
		/// Determines if legend is visible
		/// </summary>
		public bool LegendVisible
		{
			get { return legendVisible.Value; }
			set { legendVisible.Value = value; }
		}

		/// <summary>
		/// Determines if the icons should be show in the navigation pane
		/// </summary>
		public bool ShowNavigation
		{
			get { return showNavigation.Value; }
			set { showNavigation.Value = value; }
		}

		/// <summary>
		/// Gets the preferences category name.
		/// </summary>
		public override string Category
		{
			// Category and SubCategory are fixed strings. They must stay distinct from
			// "ScatterPlot" so that the 2D and 3D preferences do not share a group.
			get { return "ScatterPlot3D"; }
		}

		/// <summary>
		/// Gets the preferences sub category name.
		/// </summary>
		public override string SubCategory
		{
			get { return "ScatterPlot3DPreferences"; }
		}
	}
}
