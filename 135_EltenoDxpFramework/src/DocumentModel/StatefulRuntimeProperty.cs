/*
 * Base for a document node whose Value is computed from its previous value. A runtime property
 * named Value is created with static delegates that cast the node and ask the last-value holder
 * inside the wrapper for the next value, and CreateTrigger supplies the property's dependencies.
 * The wrapper holds the last value between evaluations, and ShareNode swaps it for the factory's
 * instance. Snapshot serialization writes the whole wrapper, while other serialization writes only
 * the last value and builds a fresh wrapper from it on load.
 */
using System;
using System.Diagnostics.Contracts;
using Elteno.Dxp.Framework.DocumentModel.RuntimeProperties;
using Elteno.Dxp.Framework.Persistence;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.DocumentModel.State;
using Elteno.Dxp.Framework.DocumentModel.Triggers;

namespace Elteno.Dxp.Framework.DocumentModel
{
	[Serializable]
	[PersistenceVersion(10, 10)]
	internal abstract class StatefulRuntimeProperty<T> : DocumentNode
	{
		private readonly RuntimeProperty<T> value;
		private LastValueHolderWrapper<T> lastValueHolderWrapper;

		internal abstract T ComputeNextValue(T oldValue);
		internal abstract Trigger CreateTrigger();

		public StatefulRuntimeProperty(T initialValue)
		{
			// In both constructors the wrapper is assigned before the runtime property is created;
			// the Compute delegate reads it through Wrapper.
			lastValueHolderWrapper = new LastValueHolderWrapper<T>(initialValue);
			InitRuntimeProperties(out value);
		}

		protected StatefulRuntimeProperty(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			if (context.IsSnapshotSerialization())
			{
				// Snapshot serialization restores the holder object written under "ValueHolder";
				// any other context reads only the plain value saved under the Value property
				// name.
				lastValueHolderWrapper = (LastValueHolderWrapper<T>)info.GetValue("ValueHolder", typeof(LastValueHolderWrapper<T>));
			}
			else
			{
				var theValue = (T)info.GetValue(PropertyNames.Value.Internals.Name, typeof(T));
				lastValueHolderWrapper = new LastValueHolderWrapper<T>(theValue);
			}
			InitRuntimeProperties(out value);
		}

		public T Value
		{
			get
			{
				return value.Value;
			}
		}

		private LastValueHolderWrapper<T> Wrapper
		{
			get
			{
				return lastValueHolderWrapper;
			}
		}

		internal bool TryGetValidValue(out T evaluatedValue)
		{
			evaluatedValue = default(T);
			// Only a value that is already evaluated and valid in live is returned; otherwise
			// evaluatedValue stays default(T) and the result is false.
			if (value.IsEvaluatedAndValidInLive)
			{
				evaluatedValue = value.Value;
				return true;
			}
			return false;
		}
		protected T GetLastEvaluatedValue()
		{
			return Wrapper.GetValue();
		}

		internal override void ShareNode(SharedComponentFactory sharedComponentFactory)
		{
			// The callback replaces the field with whatever wrapper instance the factory supplies,
			// before the base class shares the rest of the node.
			sharedComponentFactory.Get(lastValueHolderWrapper, value => lastValueHolderWrapper = value);

			base.ShareNode(sharedComponentFactory);
		}

		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			if (context.IsSnapshotSerialization())
			{
				info.AddValue("ValueHolder", Wrapper, typeof(LastValueHolderWrapper<T>));
			}
			else
			{
				var theValue = Wrapper.GetValue();
				info.AddValue(PropertyNames.Value.Internals.Name, theValue, typeof(T));
			}
		}

		private void InitRuntimeProperties(out RuntimeProperty<T> value)
		{
			CreateRuntimeProperty(PropertyNames.Value, out value,
								  StaticDelegates<T>.Trigger, StaticDelegates<T>.Compute);
		}

		public abstract new class PropertyNames : DocumentNode.PropertyNames
		{
			protected PropertyNames()
			{
			}

			public static readonly PropertyName Value = CreatePropertyName("Value");
		}

		internal static class StaticDelegates<TValue>
		{
			/// <summary>
			/// The delegates are static readonly per value type, so all nodes of that type use one
			/// Compute and one Trigger instance, and each call casts the node back to
			/// StatefulRuntimeProperty&lt;TValue&gt;.
			/// </summary>
			private static TValue Compute_(DocumentNode node)
			{
				var castNode = (StatefulRuntimeProperty<TValue>)node;
				return castNode.Wrapper.LastValueHolder.ComputeNextValue(castNode);
			}

			private static Trigger Trigger_(DocumentNode node)
			{
				var castNode = (StatefulRuntimeProperty<TValue>)node;
				return castNode.CreateTrigger();
			}

			public static readonly StatelessPropertyComputer<TValue> Compute = Compute_;
			public static readonly StatelessDependencyDeclarer Trigger = Trigger_;
		}
	}
}
