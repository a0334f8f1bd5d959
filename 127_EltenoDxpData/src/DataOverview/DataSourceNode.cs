using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.DataOverview
{
	/// <summary>
	/// A data source node containing display data for a data source.
	/// </summary>
	internal class DataSourceNode
	{
		/// <summary>
		/// Exactly one of iconPath and iconData is set by the factory methods, so a null IconPath
		/// means a custom icon.
		/// </summary>
		private DataSourceNode(string iconPath, byte[] iconData, string displayName)
		{
			this.DisplayName = displayName;
			this.IconPath = iconPath;
			this.IconData = iconData;
		}

		/// <summary>
		/// The name to display for the node
		/// </summary>
		public string DisplayName { get; }

		/// <summary>
		/// The path of the icon to display for the node. Null if a custom icon is used.
		/// </summary>
		public string IconPath { get; }

		/// <summary>
		/// The bytes comprising the thumbnail image, if specified
		/// </summary>
		public byte[] IconData { get; }

		/// <summary>
		/// Creates a node for the tree view with an icon from Images/Data/EditTable and the supplied name.
		/// </summary>
		/// <param name="iconName">The file name of an icon stored in Images/Data/EditTable</param>
		/// <param name="displayName">The name to display alongside the icon</param>
		/// <returns>The created node</returns>
		public static DataSourceNode Create(string iconName, string displayName)
		{
			// The icon name is appended to a relative path with a forward slash, so
			// "DataSource.svg" becomes "Images/Data/EditTable/DataSource.svg".
			return new DataSourceNode(@"Images/Data/EditTable/" + iconName, null, displayName);
		}

		/// <summary>
		/// Creates a node for the tree view with an icon from Images/Application/Fx and the supplied name.
		/// </summary>
		/// <param name="fxIconName">The file name of an icon stored in Images/Application/Fx</param>
		/// <param name="displayName">The name to display alongside the icon</param>
		/// <returns>The created node</returns>
		public static DataSourceNode CreateFx(string fxIconName, string displayName)
		{
			return new DataSourceNode(@"Images/Application/Fx/" + fxIconName, null, displayName);
		}

		/// <summary>
		/// Creates a node for the tree view with an icon at the supplied path and the supplied name.
		/// </summary>
		/// <param name="iconPath">The path specifying the icon to display</param>
		/// <param name="displayName">The name to display alongside the icon</param>
		/// <returns>The created node</returns>
		public static DataSourceNode CreateFullPath(string iconPath, string displayName)
		{
			return new DataSourceNode(iconPath, null, displayName);
		}

		/// <summary>
		/// Creates a node for the tree view with a custom icon.
		/// </summary>
		/// <param name="iconData">The bytes comprising an icon to display alongside the name for this node</param>
		/// <param name="displayName">The name to display alongside the icon</param>
		/// <returns>The created node</returns>
		public static DataSourceNode CreateCustom(byte[] iconData, string displayName)
		{
			// IconPath stays null here, which marks the node as using the supplied image bytes.
			return new DataSourceNode(null, iconData, displayName);
		}

		/// <summary>
		/// Creates a node with the general data source icon.
		/// </summary>
		/// <param name="displayName">The name to display alongside the icon</param>
		/// <returns>The created node</returns>
		public static DataSourceNode TodoGeneralDataSource(string displayName)
		{
			return Create("DataSource.svg", displayName);
		}

		/// <summary>
		/// Creates a node with the file data source icon.
		/// </summary>
		/// <param name="displayName">The name to display alongside the icon</param>
		/// <returns>The created node</returns>
		public static DataSourceNode TodoFileDataSource(string displayName)
		{
			return Create("FileDataSource.svg", displayName);
		}
	}
}
