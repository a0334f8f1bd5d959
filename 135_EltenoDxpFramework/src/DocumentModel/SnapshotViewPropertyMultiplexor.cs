/*
 * Stores a view property's snapshot values per document view in an immutable dictionary keyed by
 * view id, and lets a view without its own entry inherit the nearest ancestor's value. Create
 * seeds the map with a single entry under id 0. UpdateValiditySpanInSnapshots returns a copy in
 * which a view gets the inherited value paired with a new validity span. Each value info holds a
 * value and its span, and both sharing directions swap the span for the factory's instance.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Framework.Commands;
using Elteno.Dxp.Framework.DocumentModel.Snapshots;
using Elteno.Dxp.Framework.DocumentModel.State;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel
{
	[DoNotUseOutsideAssemblyAttribute]
	internal static class SnapshotViewPropertyMultiplexor
	{
		public static SnapshotViewPropertyValueInfo<T> GetValueInfo<T>(ImmutableDictionary<int, SnapshotViewPropertyValueInfo<T>> valueMultiplexor, DocumentView documentView)
		{
			// Walks from the view's key up through its parents and returns the first entry found,
			// so a child without its own entry sees its parent's value; once the chain is
			// exhausted, it throws.
			for(DocumentViewKey current = documentView.DocumentViewKey; current != null; current = current.Parent)
			{
				SnapshotViewPropertyValueInfo<T> valueInfo;
				if(valueMultiplexor.TryGetValue(current.Id, out valueInfo))
				{
					return valueInfo;
				}
			}
			throw new InvalidOperationException("No value found for document view.");
		}

		public static ImmutableDictionary<int, SnapshotViewPropertyValueInfo<T>> UpdateValiditySpanInSnapshots<T>(ImmutableDictionary<int, SnapshotViewPropertyValueInfo<T>> valueMultiplexor, DocumentViewKey documentViewKey, ValiditySpan validitySpan)
		{
			// The search starts at the parent rather than at documentViewKey itself, and it climbs
			// until some ancestor has an entry; the loop relies on such an ancestor existing.
			DocumentViewKey parentKey = documentViewKey.Parent;
			T value;
			SnapshotViewPropertyValueInfo<T> valueInfo;
			for(;;)
			{
				if(valueMultiplexor.TryGetValue(parentKey.Id, out valueInfo) == false)
				{
					parentKey = parentKey.Parent;
					continue;
				}
				// RawGetValue is used so that copying the value does not call
				// LimitGenerationsUsedByRuntimeProperty, which GetValue does.
				value = valueInfo.RawGetValue();
				break;
			}
			valueInfo = new SnapshotViewPropertyValueInfo<T>(value, validitySpan);
			// The original map is copied into a new Dictionary before the new entry goes in, so
			// the input is unchanged. The collection initializer calls Add, so if
			// documentViewKey.Id already has an entry this throws instead of overwriting.
			return new ImmutableDictionary<int, SnapshotViewPropertyValueInfo<T>>(new Dictionary<int, SnapshotViewPropertyValueInfo<T>>(valueMultiplexor) { { documentViewKey.Id, valueInfo } });
		}

		public static ImmutableDictionary<int, SnapshotViewPropertyValueInfo<T>> Create<T>(SnapshotViewPropertyValueInfo<T> valueInfo)
		{
			return new ImmutableDictionary<int, SnapshotViewPropertyValueInfo<T>>(new Dictionary<int, SnapshotViewPropertyValueInfo<T>> { { 0, valueInfo } });
		}
	}

	[DoNotUseOutsideAssemblyAttribute]
	internal sealed class SnapshotViewPropertyValueInfo<T> : ISharedComponent
	{
		private readonly T value;
		private ValiditySpan validitySpan;

		public SnapshotViewPropertyValueInfo(T value, ValiditySpan validitySpan)
		{
			this.value = value;
			this.validitySpan = validitySpan;
		}

		public static SnapshotViewPropertyValueInfo<T> CreateFromValueInfo(ViewPropertyValueInfo<T> valueInfo)
		{
			return new SnapshotViewPropertyValueInfo<T>(valueInfo.RawGetValue(), valueInfo.ValiditySpan);
		}

		public T GetValue()
		{
			validitySpan.LimitGenerationsUsedByRuntimeProperty();
			return RawGetValue();
		}

		public T RawGetValue()
		{
			return value;
		}

		public ISharedComponent FromShared(SharedComponentFactory sharedComponentFactory)
		{
			// validitySpan is not readonly because both sharing directions let the factory replace
			// it through this callback; the value itself is kept as is.
			sharedComponentFactory.Get(validitySpan, span => validitySpan = span);

			return this;
		}

		public void RemoveSessionOverrides()
		{
		}

		public ISharedComponent ToShared(SharedComponentFactory sharedComponentFactory)
		{
			sharedComponentFactory.Get(validitySpan, span => validitySpan = span);

			return this;
		}
	}
}
