using System.Collections.Generic;
using System.Windows.Forms;
using Elteno.Dxp.Data.InformationModel;
using Elteno.Dxp.Forms.Data.InformationDesigner.Cache;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Data.InformationDesigner
{
	/// <summary>
	/// Shows the named parameters an information link defines: name, data type and value.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class ParameterDefinitionsPanel : UserControl
	{
		private readonly DataGridView parametersGrid;
		private CachedInformationLinkElement informationLink;

		/// <summary>
		/// Creates an empty panel.
		/// </summary>
		public ParameterDefinitionsPanel()
		{
			parametersGrid = new DataGridView();
			parametersGrid.Dock = DockStyle.Fill;
			parametersGrid.ReadOnly = true;
			parametersGrid.AllowUserToAddRows = false;
			parametersGrid.AllowUserToDeleteRows = false;
			parametersGrid.RowHeadersVisible = false;
			parametersGrid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
			parametersGrid.Columns.Add("name", "Name");
			parametersGrid.Columns.Add("dataType", "Data type");
			parametersGrid.Columns.Add("value", "Value");
			Controls.Add(parametersGrid);
		}

		/// <summary>
		/// Gets or sets the information link whose named parameters are shown; null shows none.
		/// </summary>
		public CachedInformationLinkElement InformationLink
		{
			get { return informationLink; }
			set
			{
				informationLink = value;
				UpdateParameters();
			}
		}

		private void UpdateParameters()
		{
			parametersGrid.Rows.Clear();
			if (informationLink == null)
			{
				return;
			}

			foreach (KeyValuePair<string, Parameter> definition in informationLink.NamedParameterDefinitions)
			{
				Parameter parameter = definition.Value;
				object value = parameter.Values != null && parameter.Values.Length > 1 ? string.Join(", ", parameter.Values) : parameter.Value;
				parametersGrid.Rows.Add(definition.Key, parameter.DataType, value);
			}
		}
	}
}
