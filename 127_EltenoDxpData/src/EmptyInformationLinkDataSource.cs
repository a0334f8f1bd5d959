namespace Elteno.Dxp.Data
{
	using Elteno.Dxp.Data.DataOverview;
	using Elteno.Dxp.Data.Import;
	using Elteno.Dxp.Data.InformationModel;
	using Elteno.Dxp.Framework;
	using Elteno.Dxp.Framework.ApplicationModel;
	using Elteno.Dxp.Framework.ImmutableCollections;
	using Elteno.Dxp.Framework.License;
	using Elteno.Dxp.Framework.Licenses;
	using Elteno.Dxp.Framework.Persistence;
	using Elteno.Dxp.Internal;
	using Elteno.Dxp.Internal.Utilities.Collections;
	using Elteno.Dxp.Services;
	using Elteno.Dxp.Services.ZalviniaSoapServices;
	using System;
	using System.Collections.Generic;
	using System.Runtime.Serialization;
	using Resources = Elteno.Dxp.Data.Properties.Resources;

	/// <summary>
	/// An empty data source for Information link data sources.
	/// </summary>
	[DoNotUseOutsideAssembly]
	[Serializable]
	[PersistenceVersion(2, 0)]
	internal class EmptyInformationLinkDataSource : DataSource
	{
		#region Persisted instance fields
		private InformationLinkElement informationLink;
		#endregion

		#region Non-persisted instance fields
		[NonSerialized()]
		private IList<DataColumnProperties> columns;
		[NonSerialized()]
		private ResultProperties resultProperties;
		#endregion

		#region Constructors and destructors
		public EmptyInformationLinkDataSource(InformationLinkElement informationLink, InternalInformationModelManager internalInformationModelManager)
		{
			// Only the link is persisted; columns and result properties are rebuilt from the
			// library when constructed, so a deserialized instance starts with empty ones.
			this.informationLink = informationLink;
			this.resultProperties = new ResultProperties();
			if (this.informationLink != null)
			{
				try
				{
					// The local parameter is replaced by the link resolved from the job spec,
					// while the field keeps the link that was passed in and is the one persisted.
					informationLink = new InformationLinkElement(GetJobSpec(internalInformationModelManager));
					this.columns = informationLink.GetStaticResultColumnMetadata(false);
					this.resultProperties.SetProperty("Description", informationLink.Description);
					if (informationLink.Id != Guid.Empty)
					{
						this.resultProperties.SetProperty("ExternalId", GuidConverter.Convert(informationLink.Id));
					}
					foreach (KeyValuePair<string, string> property in informationLink.Properties)
					{
						this.resultProperties.SetProperty(property.Key, property.Value);
					}
				}
				catch (Exceptions.InformationModelException)
				{
					this.columns = new List<DataColumnProperties>();
				}
			}
			else
			{
				this.columns = new List<DataColumnProperties>();
			}
		}

		/// <summary>
		/// Restores a empty information link data source from a serialization stream. 
		/// This constructor is used to restore a serialized object. 
		/// </summary> 
		/// <param name="info">The <see cref="SerializationInfo"/> for the data source.</param> 
		/// <param name="context">The <see cref="StreamingContext"/> for the stream.</param> 
		public EmptyInformationLinkDataSource(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			// Columns and result properties are not persisted, so a restored instance starts
			// with an empty column list and empty result properties.
			this.informationLink = (InformationLinkElement)info.GetValue("InformationLink", typeof(InformationLinkElement));
			this.columns = new List<DataColumnProperties>();
			this.resultProperties = new ResultProperties();
		}

		private EmptyInformationLinkDataSource()
		{
		}
		#endregion

		public override bool IsLinkable
		{
			get { return true; }
		}

		/// <summary>
		/// Gets the columns of the data source.
		/// </summary>
		public IList<DataColumnProperties> Columns
		{
			get { return this.columns; }
		}

		/// <summary>
		/// Gets the information link used by this data source.
		/// </summary>
		public InformationLinkElement InformationLink
		{
			get { return this.informationLink; }
		}

		/// <summary> 
		/// Populates the provided <see cref="SerializationInfo"/> object with the data 
		/// needed to serialize the data source. 
		/// </summary> 
		/// <param name="info">The <see cref="SerializationInfo"/> to populate with data.</param> 
		/// <param name="context">The destination for this serialization (ignored).</param> 
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);

			info.AddValue("InformationLink", this.informationLink);
		}

		internal override DataSource Clone()
		{
			// The clone shares the column list and result properties with this instance, so a
			// change to either is seen by both.
			return new EmptyInformationLinkDataSource()
			{
				informationLink = this.informationLink,
				columns = this.columns,
				resultProperties = this.resultProperties
			};
		}

		internal override DataSourceNode GetDataOverviewDataSourceNode()
			=> DataSourceNode.Create("InformationLink.svg", DocumentTitle);

		/// <summary>
		/// Returns true if the application is online, loading data on demand and opening information links
		/// are licensed, and the information link has an id.
		/// </summary>
		/// <returns>True if this data source is editable, otherwise false.</returns>
		internal override bool ProducerIsEditable(DataColumnProducer producer)
		{
			if (!producer.Context.GetService<ConnectivityService>().IsOnline)
			{
				return false;
			}

			LicenseManager manager = producer.Context.GetService<LicenseManager>();
			if (!manager.IsEnabled(LicensedFeatures.LoadDataOnDemand) || !manager.IsEnabled(LicensedFeatures.OpenInformationLinks))
			{
				return false;
			}
			else
			{
				// Links without an id are identified only by their content, so they cannot be
				// reopened for editing.
				return this.informationLink != null && this.informationLink.Id != Guid.Empty;
			}
		}

		internal override Set<Guid> GetLibraryDependencies()
		{
			HashSet<Guid> set = new HashSet<Guid>();

			if (this.informationLink != null)
			{
				Guid id = this.informationLink.Id;
				// A link with an id is a dependency in its own right; one without an id reports
				// the dependencies it holds itself.
				if (id != Guid.Empty)
				{
					set.Add(id);
				}
				else
				{
					this.informationLink.AddLibraryDependencies(set);
				}
			}

			return new Set<Guid>(set);
		}

		protected override DataSourceConnection ConnectCore(IServiceProvider serviceProvider, DataSourcePromptMode promptMode)
		{
			return DataSourceConnection.CreateConnection2(this, CreateReader, serviceProvider);
		}

		protected override void GenerateDataHistoryCore(DataHistoryBuilder builder)
		{
			builder.AddDetail(Resources.DataTableHistory_Type, Resources.DataTableHistory_InformationLink);

			string linkPath = string.Empty;
			if (this.informationLink != null && this.informationLink.Path != null)
			{
				linkPath = this.informationLink.Path;
			}

			builder.AddDetail(Resources.DataTableHistory_LibraryPath, linkPath);
			// InformationLink is dereferenced here even though the path step above allows it to be
			// null.
			builder.AddDetail(Resources.DataTableHistory_LibraryId, GuidConverter.Convert(this.InformationLink.Id));
		}

		/// <summary>
		/// Gets the JobSpec for the information link: by the link itself when it has no id,
		/// otherwise by its id.
		/// </summary>
		/// <param name="internalInformationModelManager"></param>
		/// <returns></returns>
		private JobSpec GetJobSpec(InternalInformationModelManager internalInformationModelManager)
		{
			JobSpec jobSpec = null;
			// Only a link without an id is resolved from its own content; any other case,
			// including a null link, goes through the id.
			if (this.informationLink != null && this.informationLink.Id == Guid.Empty)
			{
				jobSpec = internalInformationModelManager.GetJobSpecForLink(this.informationLink);
			}
			else
			{
				jobSpec = internalInformationModelManager.GetJobSpecForId(this.informationLink.Id);
			}
			return jobSpec;
		}

		internal override DataOrigin CreateOrigin()
			=> DataOrigin.InformationLink(this.informationLink.Id, this.informationLink.Name);

		/// <summary>
		/// Create a row reader
		/// </summary>
		/// <returns>the reader</returns>
		private DataRowReader CreateReader(IServiceProvider serviceProvider)
		{
			ImmutableListBuilder<ColumnOrigin> builder = new ImmutableListBuilder<ColumnOrigin>();
			DataOrigin origin = this.CreateOrigin();
			foreach (DataColumnProperties property in this.Columns)
			{
				builder.Add(ColumnOrigin.SourceColumn(property.Name, ColumnOrigin.TryGetExternalId(property), origin));
			}

			// One origin entry is built per column in the same order as Columns, so the two lists
			// line up by index.
			return new DataRowReaderWrapper(new ColumnPropertiesReader(this.Columns, this.resultProperties, builder.Build()));
		}
	}
}
