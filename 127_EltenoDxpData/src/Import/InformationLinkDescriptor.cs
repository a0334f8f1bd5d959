using System;
using System.Collections.Generic;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.InformationModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Services;

namespace Elteno.Dxp.Data.Import
{
	/// <summary> This class holds essential information about an information link
	/// 			and can be used to create an import settings object.</summary>
	[ApiVersion("2.2.0")]
	public sealed class InformationLinkDescriptor : InformationModelElementDescriptor
	{
		private IList<InformationLinkParameter> namedParameters;
		private IList<InformationLinkParameter> filterParameters;
		private IList<InformationLinkParameter> referencedParameters;
		private InformationLinkElement element;
		private InternalInformationModelManager manager;

		[DoNotUseOutsideAssembly]
		internal InformationLinkDescriptor(InformationLinkElement element, InternalInformationModelManager manager) : base(element)
		{
			this.element = element;
			this.manager = manager;
		}

		/// <summary> Gets the names of the parameters that may be set in the target information link. </summary>
		[ApiVersion("2.2.0")]
		public IList<InformationLinkParameter> NamedParameters
		{
			[ApiVersion("2.2.0")]
			get
			{
				if (namedParameters != null)
					return namedParameters;

				return GetNamedParameters();
			}
		}

		/// <summary> Gets the parameters used to create temporary prompt filters in the target information link. </summary>
		[ApiVersion("2.2.0")]
		public IList<InformationLinkParameter> FilterParameters
		{
			[ApiVersion("2.2.0")]
			get
			{
				if (filterParameters != null)
					return filterParameters;

				return GetFilterParameters();
			}
		}

		/// <summary> Gets the parameters that may be set in any of the referenced procedures. </summary>
		[ApiVersion("2.2.0")]
		public IList<InformationLinkParameter> ReferencedParameters
		{
			[ApiVersion("2.2.0")]
			get
			{
				if (referencedParameters != null)
					return referencedParameters;

				return GetReferencedParameters();
			}
		}

		/// <summary>
		/// Gets an  <see cref="InformationModelElementDescriptor"/> corresponding to the subelement of the
		/// element exposed by this descriptor with the specified <paramref name="id"/>. The descriptor will be null
		/// if no subelement with the specified id exists.
		/// </summary>
		/// <param name="id">
		/// The id of the subelement we are interested in.
		/// </param>
		/// <returns>Descriptor for a subelement of the element exposed by this descriptor.</returns>
		[ApiVersion("2.2.0")]
		[Obsolete("Use the overload that takes a guid instead.")]
		public InformationModelElementDescriptor GetReferencedElementDescriptor(string id)
		{
			return GetReferencedElementDescriptor(GuidConverter.Convert(id));
		}

		/// <summary>
		/// Without cached elements the element is loaded from the server and a server error becomes
		/// an ImportException. With a cache only the cache is searched, so an id it lacks gives
		/// null without a server call.
		/// </summary>
		[ApiVersion("3.1.0")]
		public InformationModelElementDescriptor GetReferencedElementDescriptor(Guid id)
		{
			InformationModelElement result = null;
			if (element.CachedElements == null)
			{
				try
				{
					result = manager.LoadElement(id);
				}
				catch (InformationModelException e)
				{
					throw new ImportException("Read element descriptor failed", e);
				}
			}
			else
			{
				element.CachedElements.TryGetValue(id, out result);
			}

			if (result != null)
				return new InformationModelElementDescriptor(result);

			return null;
		}
		
		private IList<InformationLinkParameter> GetNamedParameters()
		{
			List<InformationLinkParameter> result = new List<InformationLinkParameter>();
			if (element.NamedParameterDefinitions != null)
				AddParameters(result, element.NamedParameterDefinitions.Values);
			
			return namedParameters = result.AsReadOnly();
		}

		private IList<InformationLinkParameter> GetFilterParameters()
		{
			List<InformationLinkParameter> result = new List<InformationLinkParameter>();
			if (element.PromptableFilters != null)
				AddParameters(result, element.PromptableFilters);
			
			return filterParameters = result.AsReadOnly();
		}

		private static void AddParameters(List<InformationLinkParameter> target, ICollection<Parameter> source)
		{
			foreach (Parameter parameter in source)
			{
				target.Add(new InformationLinkParameter(parameter));
			}
		}

		/// <summary>
		/// Only procedure elements among the loaded elements add prompt parameters. The list is
		/// cached only when loading succeeds, so after an error the next access tries again.
		/// </summary>
		private IList<InformationLinkParameter> GetReferencedParameters()
		{
			List<InformationLinkParameter> result = new List<InformationLinkParameter>();

			try
			{
				IList<InformationModelElement> elements = element.LoadElements(manager);
				foreach (InformationModelElement element in elements)
				{
					if (element is ProcedureElement)
						AddParameters(result, element.GetPromptParameters());
				}

				return this.referencedParameters = result.AsReadOnly();
			}
			catch (InformationModelException e)
			{
				throw new ImportException("Read parameter failed", e);
			}
		}
	}
}
