/*
 * Holds the connection settings for an Essbase source as an immutable value and round-trips them
 * through XML. One constructor takes the values directly. The other rebuilds them from an element
 * that WriteToXml produced. Both constructors apply the same rule: the member display format
 * string exists only when both member name and alias are shown, and it then falls back to "{0},
 * {1}". Flags read from XML are true only for a case-insensitive "true", and each missing
 * attribute takes a fixed default.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Xml;

using Elteno.Dxp.Data.Adapters.Internals;
using Elteno.Dxp.Xml;

namespace Elteno.Dxp.Data.Adapters.Essbase
{
	/// <summary>
	/// Object that stores the settings
	/// </summary>
	[ImmutableObject( true )]
	internal class EssbaseConnectionSettings : IXmlSerializableObject
	{
		/// <summary>
		/// String arguments are stored as given, except that a null designated account dimension
		/// becomes an empty string.
		/// </summary>
		public EssbaseConnectionSettings( string serverAddress, bool integratedAuthenticationMode,
											string applicationName, string cubeName,
											bool useAliases, string aliasTableName,
											bool useBothMemberNameAndAliasInDisplayName, string memberDisplayFormatString,
											string designatedAccountDimension,
											int operationTimeout,
											bool allowMdxAggregation )
		{
			ServerAddress = serverAddress;
			IntegratedAuthenticationMode = integratedAuthenticationMode;
			ApplicationName = applicationName;
			CubeName = cubeName;
			UseAliases = useAliases;
			AliasTableName = aliasTableName;
			UseBothMemberNameAndAliasInDisplayName = useBothMemberNameAndAliasInDisplayName;
			// When the combined display flag is off, any passed format is dropped; for example,
			// false with "{1} ({0})" stores null. When the flag is on, a null format becomes the
			// default, but an empty string is kept.
			MemberDisplayFormatString = useBothMemberNameAndAliasInDisplayName ? memberDisplayFormatString ?? DefaultMemberDisplayFormatString : null;
			DesignatedAccountDimension = designatedAccountDimension ?? string.Empty;
			OperationTimeout = operationTimeout;
			AllowMdxAggregation = allowMdxAggregation;
		}

		/// <summary>
		/// Constructor for deserialization.
		/// </summary>
		internal EssbaseConnectionSettings( XmlElement connectionSettingsElement )
		{
			// The element must be named ConnectionSettings. A null element or any other name
			// throws instead of yielding partial settings.
			if ( connectionSettingsElement == null || connectionSettingsElement.LocalName != XmlLocalName )
			{
				throw ExceptionHelper.InvalidOperation( "Attempt to select non existing required node '{0}'.", XmlLocalName );
			}

			ServerAddress = connectionSettingsElement.ReadAttribute( ServerAddressXmlAttrName, string.Empty );
			// Any value other than a case-insensitive "true", such as "yes" or "1", reads as
			// false.
			string isString = connectionSettingsElement.ReadAttribute( IntegratedSecurityXmlAttrName, "FALSE" ).ToUpperInvariant();
			IntegratedAuthenticationMode = isString.Equals( "TRUE", StringComparison.Ordinal );
			ApplicationName = connectionSettingsElement.ReadAttribute( ApplicationNameXmlAttrName, string.Empty );
			CubeName = connectionSettingsElement.ReadAttribute( CubeNameXmlAttrName, string.Empty );

			// UseAliases is the only flag that defaults to true when its attribute is missing.
			string useAliasesStr = connectionSettingsElement.ReadAttribute( UseAliasesXmlAttrName, "TRUE" ).ToUpperInvariant();
			UseAliases = useAliasesStr.Equals( "TRUE", StringComparison.Ordinal );
			AliasTableName = connectionSettingsElement.ReadAttribute( AliasTableNameXmlAttrName, string.Empty );

			string useBothMemberNameAndAliasInDisplayNameStr = connectionSettingsElement.ReadAttribute( UseBothMemberNameAndAliasInDisplayNameXmlAttrName, "FALSE" ).ToUpperInvariant();
			UseBothMemberNameAndAliasInDisplayName = useBothMemberNameAndAliasInDisplayNameStr.Equals( "TRUE", StringComparison.Ordinal );
			if ( UseBothMemberNameAndAliasInDisplayName )
			{
				string memberDisplayFormatString = connectionSettingsElement.ReadAttribute( MemberDisplayFormatStringXmlAttrName, string.Empty );
				// Unlike the direct constructor, this one also replaces an empty or
				// whitespace-only format with the default.
				MemberDisplayFormatString = ( string.IsNullOrWhiteSpace( memberDisplayFormatString ) )
											? DefaultMemberDisplayFormatString
											: memberDisplayFormatString;
			}
			else
			{
				MemberDisplayFormatString = null;
			}
			DesignatedAccountDimension = connectionSettingsElement.ReadAttribute( DesignatedAccountDimensionXmlAttrName, string.Empty);

			string timeoutStr = connectionSettingsElement.ReadAttribute(OperationTimeoutXmlAttrName, string.Empty );
			// A value of "30" with OperationTimeoutDefault absent or false gives 30. A value that
			// is missing, non-numeric, or marked as default gives the current default instead. As
			// a result, settings saved at the default follow any later change to
			// EssbaseClientManager.DefaultOperationTimeout.
			if ( ( !string.IsNullOrWhiteSpace( timeoutStr ) ) && int.TryParse( timeoutStr, out int operationTimeout ) &&
				 ! ( connectionSettingsElement.ReadAttribute( OperationTimeoutDefaultXmlAttrName, false ) ) )
			{
				OperationTimeout = operationTimeout;
			}
			else
			{
				OperationTimeout = EssbaseClientManager.DefaultOperationTimeout;
			}

			string allowMdxAggregationStr = connectionSettingsElement.ReadAttribute( AllowMdxAggregationXmlAttrName, "FALSE" ).ToUpperInvariant();
			AllowMdxAggregation = allowMdxAggregationStr.Equals( "TRUE", StringComparison.Ordinal );
		}

		/// <summary>
		/// Server address
		/// </summary>
		internal string ServerAddress { get; private set; }

		/// <summary>
		/// Every property has a private setter and is assigned only in the constructors, which
		/// keeps the object unchanged after it is built.
		/// </summary>
		internal bool IntegratedAuthenticationMode { get; private set; }

		internal string ApplicationName { get; private set; }
		internal string CubeName { get; private set; }
		internal bool UseAliases { get; private set; }
		internal string AliasTableName { get; private set; }
		internal bool UseBothMemberNameAndAliasInDisplayName { get; private set; }
		internal string MemberDisplayFormatString { get; private set; }
		internal string DesignatedAccountDimension { get; private set; }
		internal int OperationTimeout { get; private set; }
		internal bool AllowMdxAggregation { get; private set; }

		public void WriteToXml( XmlWriter writer ) 
		{
			writer.WriteStartElement( XmlLocalName );

			writer.WriteAttributeString( "SerVersion", "1.1" );
			writer.WriteAttributeString( ServerAddressXmlAttrName, ServerAddress );
			writer.WriteAttributeString( IntegratedSecurityXmlAttrName, ( IntegratedAuthenticationMode ? "true" : "false" ) );
			writer.WriteAttributeString( ApplicationNameXmlAttrName, ApplicationName );
			writer.WriteAttributeString( CubeNameXmlAttrName, CubeName );
			writer.WriteAttributeString( UseAliasesXmlAttrName, UseAliases ? "true" : "false" );
			writer.WriteAttributeString( AliasTableNameXmlAttrName, AliasTableName );
			writer.WriteAttributeString( UseBothMemberNameAndAliasInDisplayNameXmlAttrName, UseBothMemberNameAndAliasInDisplayName ? "true" : "false" );
			// The format is written only when the combined display flag is on, since the reader
			// ignores it otherwise.
			if (UseBothMemberNameAndAliasInDisplayName) {
				writer.WriteAttributeString( MemberDisplayFormatStringXmlAttrName, MemberDisplayFormatString );
			}
			writer.WriteAttributeString( DesignatedAccountDimensionXmlAttrName, DesignatedAccountDimension );
			writer.WriteAttributeString( OperationTimeoutXmlAttrName, OperationTimeout.ToString( CultureInfo.InvariantCulture ) );
			// Marks a timeout that equals the default at write time, so the reader can substitute
			// whatever default applies when it loads.
			writer.WriteAttributeString( OperationTimeoutDefaultXmlAttrName, ( OperationTimeout == EssbaseClientManager.DefaultOperationTimeout ? "true" : "false" ) );
			// The attribute is omitted when false, because a missing attribute reads back as
			// false.
			if ( AllowMdxAggregation )
			{
				writer.WriteAttributeString( AllowMdxAggregationXmlAttrName, "true" );
			}

			writer.WriteEndElement();
		}

		/// <summary>
		/// These attribute names form the saved XML format. Renaming one makes previously saved
		/// settings fall back to defaults on load.
		/// </summary>
		internal const string XmlLocalName = "ConnectionSettings";
		private const string ServerAddressXmlAttrName = "Server";
		private const string IntegratedSecurityXmlAttrName = "IntegratedSecurity";
		private const string ApplicationNameXmlAttrName = "Application";
		/// <summary>
		/// The cube name is stored under the attribute name "Database".
		/// </summary>
		private const string CubeNameXmlAttrName = "Database";
		private const string UseAliasesXmlAttrName = "UseAliases";
		private const string AliasTableNameXmlAttrName = "AliasTable";
		private const string UseBothMemberNameAndAliasInDisplayNameXmlAttrName = "UseBothMbrAndAliasInDisplayName";
		private const string MemberDisplayFormatStringXmlAttrName = "MemberDisplayFormatString";
		private const string DesignatedAccountDimensionXmlAttrName = "DesignatedAccountDimension";
		private const string OperationTimeoutXmlAttrName = "OperationTimeout";
		private const string OperationTimeoutDefaultXmlAttrName = "OperationTimeoutDefault";
		private const string AllowMdxAggregationXmlAttrName = "AllowMdxAggregation";
		private const string DefaultMemberDisplayFormatString = "{0}, {1}";
	}
}
