/*
 * Keeps a data function's output implementations in an undoable dictionary keyed by output
 * parameter name, persisted as the Outputs property. Each change that alters the map (the indexer
 * setter, Add, Clear, and a Remove that finds its name) then calls ClearContext, which clears the
 * context of the nearest DataFunctionImpl ancestor. So this node must be attached under one before
 * it is modified. Before an entry is replaced, the setter embeds the producer of the old output if
 * its external reference is set. Lookups go by parameter name, or by a linear scan for a matching
 * ExternalColumnProducer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;

using Elteno.Dxp.Data;
using Elteno.Dxp.Data.NameMappers;
using Elteno.Dxp.Data.Producers;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.DataFunctions
{
	[Serializable]
	[PersistenceVersion(6, 0)]
	[DoNotUseOutsideAssembly]
	internal sealed class DataFunctionOutputCollectionImpl : DocumentNode, IEnumerable<DataFunctionOutputImpl>
	{
		/// <summary>
		/// Keys are OutputParameter.Name, so two parameters with the same name share one entry.
		/// </summary>
		private readonly UndoableDictionary<string, DataFunctionOutputImpl> outputResultNameToOutputMapping;

		public DataFunctionOutputCollectionImpl()
		{
			CreateProperty(PropertyNames.Outputs, out this.outputResultNameToOutputMapping);
		}

		#region Deserialization Constructor

		private DataFunctionOutputCollectionImpl(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			DeserializeProperty(info, context, PropertyNames.Outputs, out this.outputResultNameToOutputMapping);
		}

		#endregion

		public int Count => outputResultNameToOutputMapping.Count;

		public new abstract class PropertyNames : DocumentNode.PropertyNames
		{
			public static readonly PropertyName Outputs = CreatePropertyName("Outputs");

			protected PropertyNames()
			{
			}
		}

		#region API

		public DataFunctionOutputImpl this[OutputParameter outputResult]
		{
			get { return outputResultNameToOutputMapping[outputResult.Name]; }
			set
			{
				// The embedding has to run before the assignment, because once the entry is
				// overwritten the old output can no longer be found by name.
				EmbedProducerReferenceIfNeeded(outputResult);
				outputResultNameToOutputMapping[outputResult.Name] = value;
				ClearContext();
			}
		}

		private void EmbedProducerReferenceIfNeeded(OutputParameter outputResult)
		{
			DataFunctionOutputImpl oldOutput;
			// No embedding happens for a new name, a null old output, a reference that is not an
			// ExternalProducerReference, or one with HasReference false.
			if (outputResultNameToOutputMapping.TryGetValue(outputResult.Name, out oldOutput))
			{
				if (oldOutput is not null)
				{
					var oldExternalResult = oldOutput.Reference as ExternalProducerReference;
					if (oldExternalResult is not null && oldExternalResult.HasReference)
					{
						// If the old output exists and has a system producer reference
						// then we need to embed the system producer as external producer
						// before modifying the new output to pick up this reference
						oldExternalResult.Producer.Embed();
					}
				}
			}
		}

		public void Add(OutputParameter outputResult, DataFunctionOutputImpl output)
		{
			// Unlike the indexer setter, Add does not embed the producer of an existing output.
			outputResultNameToOutputMapping.Add(outputResult.Name, output);
			ClearContext();
		}

		public void Clear()
		{
			outputResultNameToOutputMapping.Clear();
			ClearContext();
		}

		public void Remove(OutputParameter outputResult)
		{
			Remove(outputResult.Name);
		}

		public void Remove(string name)
		{
			// ClearContext runs only when an entry was actually removed, so removing an unknown
			// name leaves the ancestor's context untouched.
			if (outputResultNameToOutputMapping.Remove(name))
			{
				ClearContext();
			}
		}

		public bool TryGetValue(OutputParameter outputResult, out DataFunctionOutputImpl outputMapping)
		{
			return TryGetValue(outputResult.Name, out outputMapping);
		}

		public bool TryGetValue(string outputResult, out DataFunctionOutputImpl outputMapping)
		{
			return outputResultNameToOutputMapping.TryGetValue(outputResult, out outputMapping);
		}

		/// <summary>
		/// Outputs are visited in dictionary order, and the first one whose
		/// ExternalProducerReference holds a producer equal to outputProducer wins. Outputs with
		/// any other kind of reference are skipped.
		/// </summary>
		public bool TryGetValue(ExternalColumnProducer outputProducer, out DataFunctionOutputImpl outputMapping)
		{
			foreach (DataFunctionOutputImpl output in this)
			{
				var reference = output.Reference as ExternalProducerReference;
				if (null != reference)
				{
					if (outputProducer.Equals(reference.Producer))
					{
						outputMapping = output;
						return true;
					}
				}
			}

			outputMapping = null;
			return false;
		}

		public IEnumerator<DataFunctionOutputImpl> GetEnumerator()
		{
			return outputResultNameToOutputMapping.Values.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

		#endregion API

		#region Internal API

		/// <summary>
		/// This is an iterator, so the dictionary is read only while the caller enumerates it, not
		/// when the method is called.
		/// </summary>
		internal IEnumerable<KeyValuePair<string, DataFunctionOutputImpl>> GetKeyValuePairs()
		{
			foreach (KeyValuePair<string, DataFunctionOutputImpl> outputs in outputResultNameToOutputMapping)
			{
				yield return outputs;
			}
		}

		#endregion Internal API

		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);

			SerializeProperty(info, context, outputResultNameToOutputMapping);
		}

		/// <summary>
		/// The ancestor is dereferenced without a null check, so this requires a DataFunctionImpl
		/// ancestor to be present.
		/// </summary>
		private void ClearContext()
		{
			Context.GetAncestor<DataFunctionImpl>().ClearContext();
		}
	}
}
