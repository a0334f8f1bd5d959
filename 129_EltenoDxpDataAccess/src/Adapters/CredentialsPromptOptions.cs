using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Elteno.Dxp.Data.Access.Properties;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Access.Adapters
{
	/// <summary>
	/// Holds parameters for a credentials prompt
	/// </summary>
	[DataAccessApi]
	public sealed class CredentialsPromptOptions
	{
		/// <summary>
		/// Uses the standard data-connection name label as the label for the name row.
		/// </summary>
		internal CredentialsPromptOptions(
			string name,
			bool allowSkip,
			bool canUseCachedData,
			IEnumerable<LocalizedKeyValuePair> displayInfo)
			: this(
				name,
				allowSkip,
				canUseCachedData,
				displayInfo,
				Resources.DataConnectionNameLabel)
		{
		}

		internal CredentialsPromptOptions(
			string name,
			bool allowSkip,
			bool canUseCachedData,
			IEnumerable<LocalizedKeyValuePair> displayInfo,
			string nameLabel)
		{
			// An empty name is allowed and only leaves the name row out of DisplayInfo; a null
			// name is rejected.
			Robustness.ValidateArgumentNotNull(nameof(name), name);
			Robustness.ValidateArgumentNotNull(nameof(displayInfo), displayInfo);

			Name = name;
			AllowSkip = allowSkip;
			CanUseCachedData = canUseCachedData;
			// Copied into a list so later changes to the caller's sequence cannot alter this
			// instance, and so the sequence is enumerated only once.
			DataSourceDisplayInfo = displayInfo.ToList();

			// Example: name "Sales" with two source entries gives three DisplayInfo rows, the name
			// row first; an empty name gives just the two.
			var nameParams = string.IsNullOrEmpty(name)
				? Array.Empty<LocalizedKeyValuePair>()
				: new[] { new LocalizedKeyValuePair(nameLabel, name) };
			DisplayInfo = nameParams.Concat(DataSourceDisplayInfo).ToList();
		}

		/// <summary>
		/// A name for the credentials
		/// </summary>
		public string Name { get; }

		/// <summary>
		/// Whether to allow the user to skip the entering of credentials.
		/// </summary>
		public bool AllowSkip { get; }

		/// <summary>
		/// Whether to allow the user to skip credentials and use cached data instead.
		/// </summary>
		public bool CanUseCachedData { get; }

		/// <summary>
		/// The text to show in the skip button. Only allowed if <see cref="AllowSkip"/> is true.
		/// </summary>
		public string SkipButtonText
		{
			get
			{
				// The caption follows CanUseCachedData even when AllowSkip is false.
				return CanUseCachedData
					? Resources.UseCachedData
					: Resources.Skip;
			}
		}

		/// <summary>
		/// Display information about the data source of the credentials, may be used by a UI presentation.
		/// </summary>
		public IReadOnlyList<LocalizedKeyValuePair> DataSourceDisplayInfo { get; }

		/// <summary>
		/// Display information about the credentials and the data source, may be used by a UI presentation.
		/// </summary>
		public IReadOnlyList<LocalizedKeyValuePair> DisplayInfo { get; }

		/// <summary>
		/// Data source display information formated as a string
		/// </summary>
		public string FormattedDataSourceDisplayInfo
		{
			// Every entry ends with a line break, including the last; an empty list gives an empty
			// string.
			get
			{
				var formattedDataSource = new StringBuilder();
				foreach (var kv in DataSourceDisplayInfo)
				{
					formattedDataSource.Append(kv.Key);
					formattedDataSource.Append(Resources.ColonWithSpaceStringForDisplay);
					formattedDataSource.Append(kv.Value);
					formattedDataSource.AppendLine();
				}

				return formattedDataSource.ToString();
			}
		}

		/// <summary>
		/// Options for signing in again to a named source: the name is shown under the given
		/// label before the additional information, and there is no skip or cached-data option.
		/// </summary>
		internal static CredentialsPromptOptions CreateForReconnect(string name, string nameLabel, IEnumerable<LocalizedKeyValuePair> additionalInformation)
		{
			return new CredentialsPromptOptions(name, false, false, additionalInformation, nameLabel);
		}

		/// <summary>
		/// An empty name and no skip or cached-data option mean the prompt can only be answered.
		/// </summary>
		internal static CredentialsPromptOptions CreateMandatory(IEnumerable<LocalizedKeyValuePair> displayInfo)
		{
			return new CredentialsPromptOptions(string.Empty, false, false, displayInfo);
		}
	}
}
