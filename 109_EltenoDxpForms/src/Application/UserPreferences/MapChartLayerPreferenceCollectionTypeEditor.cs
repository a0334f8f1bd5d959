namespace Elteno.Dxp.Forms.Application.UserPreferences
{
    using System;
    using System.ComponentModel;
    using System.Drawing.Design;
    using System.Windows.Forms;
    using System.Windows.Forms.Design;

    using Elteno.Dxp.Application.UserPreferences;
    using Elteno.Dxp.Forms.Application.Administration;
    using Elteno.Dxp.Framework.ApplicationModel;
    using Elteno.Dxp.Framework.Services;
    using Elteno.Dxp.Internal;

	/// <summary>
	/// A type that provides a UI for a <see cref="MapChartLayerPreferenceCollection"/> as property.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class MapChartLayerPreferenceCollectionTypeEditor : UITypeEditor
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="MapChartLayerPreferenceCollectionTypeEditor"/> class.
		/// </summary>
		public MapChartLayerPreferenceCollectionTypeEditor()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="MapChartLayerPreferenceCollectionTypeEditor"/> class.
		/// </summary>
		/// <param name="collection">The <see cref="MapChartLayerPreferenceCollection"/> that is going to be edited.</param>
		public MapChartLayerPreferenceCollectionTypeEditor(MapChartLayerPreferenceCollection collection)
		{
			// Exists only for registration with the ViewRegistry; it always throws.
			throw new NotSupportedException("This constructor is only needed in order to register with the ViewRegistry.");
		}

		/// <summary>
		/// Gets the provided editing style that the associated object editor should use.
		/// </summary>
		/// <param name="context">The type descriptor context that can be used to gain additional context information.</param>
		/// <returns>A <see cref="UITypeEditorEditStyle"/> value that indicates the style of editor used by the value 
		/// property descriptor.</returns>
		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
		{
			// With no context, or a read-only property, the base style applies and no edit button
			// is shown.
			if (context == null || context.PropertyDescriptor.IsReadOnly)
			{
				return base.GetEditStyle(context);
			}

			return UITypeEditorEditStyle.Modal;
		}

		/// <summary>
		/// Edits the specified value using the editor style provided by the GetEditStyle method.
		/// </summary>
		/// <param name="context">The type descriptor context that can be used to gain additional context information.</param>
		/// <param name="provider">A service provider object through which editing services might be obtained.</param>
		/// <param name="value">The value to edit.</param>
		/// <returns>The new value of the object or original value in case of editing is canceled.</returns>
		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
		{
			// Values of any other type, including subclasses, are returned unchanged.
			if (value != null && (value.GetType() != typeof(MapChartLayerPreferenceCollection)))
			{
				return value;
			}

			if (provider == null)
			{
				return base.EditValue(context, provider, value);
			}

			// A null value is edited as an empty collection.
			MapChartLayerPreferenceCollection layers = value == null
				? new MapChartLayerPreferenceCollection() : new MapChartLayerPreferenceCollection((MapChartLayerPreferenceCollection)value);

			// This assumes the grid is editing a PreferenceWrapper whose Preference is a
			// MapChartPreferences; otherwise the cast throws.
			MapChartPreferences mapChartPreferences = (MapChartPreferences)((PreferenceWrapper)context.Instance).Preference;
            string defaultWebMapServiceListUrl = string.Empty;
            // Priority: the plain default list, if enabled and set; then the HTTPS default list,
            // if enabled and set; otherwise the built-in HTTPS service URL.
            if (mapChartPreferences.UseDefaultWebMapService && !string.IsNullOrEmpty(mapChartPreferences.DefaultWebMapServiceListUrl))
            {
                defaultWebMapServiceListUrl = mapChartPreferences.DefaultWebMapServiceListUrl;
            }
            else if (mapChartPreferences.UseDefaultHttpsWebMapService && !string.IsNullOrEmpty(mapChartPreferences.DefaultHttpsWebMapServiceListUrl))
            {
                defaultWebMapServiceListUrl = mapChartPreferences.DefaultHttpsWebMapServiceListUrl;
            }
            else
            {
                defaultWebMapServiceListUrl = MapChartPreferences.StandardTileLayerDefaultHttpsServiceUrl;
            }

            ConnectivityService connectivityService = provider.GetService<ConnectivityService>();
            // With no ConnectivityService the editor treats the session as connected, so feature
            // layers stay available.
            bool serverLess = connectivityService?.Serverless ?? false;
            
            using (MapChartDefaultLayersDialog dialog = new MapChartDefaultLayersDialog(layers, defaultWebMapServiceListUrl, mapChartPreferences, serverLess))
			{
                if (provider.GetService<IWindowsFormsEditorService>().ShowDialog(dialog) == DialogResult.OK)
                {
                    // On OK the grid receives a new collection built from the dialog's layers.
                    return new MapChartLayerPreferenceCollection(dialog.Layers);
                }
			}

			// Any other result returns the incoming value, so the property is left as it was.
			return base.EditValue(context, provider, value);
		}
	}
}
