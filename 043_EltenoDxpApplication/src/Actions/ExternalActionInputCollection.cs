/*
 * Keeps an external action's ordered list of inputs as an undoable document property, and Add
 * keeps input names unique by ordinal comparison. It aggregates per-input state: it is enabled
 * only if every input is enabled, it gathers empty markings from disabled inputs, it passes
 * selection checks to each input, and it builds arguments while skipping omitted inputs.
 * TryCreateSignable converts every input into a signable form and stops at the first failure.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Actions
{
	[Serializable]
	[PersistenceVersion(56, 0)]
	[PersistenceCompatibilityTypeAdded(56, 0)]
	internal sealed class ExternalActionInputCollection : DocumentNode, IEnumerable<ExternalActionInput>
	{
		/// <summary>
		/// A list of the different names that the PropertyNames class declares.
		/// </summary>
		public abstract class PropertyNames : DocumentNode.PropertyNames
		{
			protected PropertyNames()
			{
			}

			/// <summary>
			/// The property name for the <see cref="Items"/> property.
			/// </summary>
			public static readonly PropertyName Items = CreatePropertyName("Items");
		}

		private readonly UndoableList<ExternalActionInput> items;

		[DoNotUseOutsideAssembly]
		internal ExternalActionInputCollection()
		{
			CreateProperty(PropertyNames.Items, out items);
		}

		private ExternalActionInputCollection(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			DeserializeProperty(info, context, PropertyNames.Items, out items);
		}

		public bool Enabled
		{
			get
			{
				// All returns true on an empty sequence, so a collection with no inputs counts as
				// enabled.
				return items.All(item => item.Enabled);
			}
		}

		internal HashSet<DataMarkingSelection> EmptyMarkings
		{
			get
			{
				var emptyMarkings = new HashSet<DataMarkingSelection>();
				// Only disabled inputs contribute, and the HashSet collapses markings shared by
				// several inputs into one entry.
				items.Where(input => !input.Enabled).ForEach(input =>
				{
					emptyMarkings.UnionWith(input.EmptyMarkings);
				});
				return emptyMarkings;
			}
		}

		internal void VerifySelections(List<string> removedSelections)
		{
			foreach (var externalActionInput in items)
			{
				externalActionInput.VerifySelections(removedSelections);
			}
		}

		internal bool TryCreateSignable(out SignableExternalActionInputCollection signableInputs, out ConsistencyError error)
		{
			var inputs = new ImmutableListBuilder<SignableNode>();
			foreach (var externalActionInput in items)
			{
				SignableExternalActionInput signableInput;
				// The first input that cannot be signed ends the loop. Its error is passed out
				// unchanged and no partial collection is returned.
				if (!externalActionInput.TryCreateSignable(out signableInput, out error))
				{
					signableInputs = null;
					return false;
				}
				inputs.Add(signableInput);
			}

			var signableNodes = inputs.Build();
			signableInputs = new SignableExternalActionInputCollection(signableNodes);
			error = null;
			return true;
		}

		public DataViewInput AddDataView(string name, bool required, params ValueParameter[] columns)
		{
			return Add(new DataViewInput(name, required, string.Empty, columns, 0, uint.MaxValue, false));
		}

		public ValueInput AddValue(ValueParameter parameter)
		{
			return Add(ValueInput.Create(parameter));
		}

		public IEnumerator<ExternalActionInput> GetEnumerator()
		{
			return items.GetEnumerator();
		}

		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			SerializeProperty(info, context, items);
		}
		

		internal TInput Add<TInput>(TInput input) where TInput : ExternalActionInput
		{
			// Names are compared ordinally, so "Input" and "input" are distinct. A duplicate name
			// throws before the list changes.
			if (items.FirstOrDefault(item => item.Name.EqualsOrdinal(input.Name)) != null)
			{
				throw ExceptionHelper.Argument("An input with name '" + input.Name + "' already exists.");
			}

			items.Add(input);
			return input;
		}

		internal bool Remove(ExternalActionInput input)
		{
			return items.Remove(input);
		}
		
		/// <summary>
		/// No name check runs here, unlike Add; the given inputs replace the current list as they
		/// are.
		/// </summary>
		internal void Replace(IEnumerable<ExternalActionInput> inputs)
		{
			items.ReplaceAll(inputs);
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return (IEnumerator)GetEnumerator();
		}

		/// <summary>
		/// Returns null when no input has that name under ordinal comparison.
		/// </summary>
		public ExternalActionInput this[string inputName]
		{
			get
			{
				return this.FirstOrDefault(i => i.Name.EqualsOrdinal(inputName));
			}
		}

		public ActionArguments GetArguments(ActionUserInputs userInputs)
		{
			// Each argument is built with forceComputation false and rowCountLimit -1. Omitted
			// inputs produce no argument, so the argument set can be shorter than the input list.
			return new ActionArguments(items.Where(item => !item.OmitInput()).Select(item => item.GetArgument(userInputs, false, -1)));
		}
	}
}
