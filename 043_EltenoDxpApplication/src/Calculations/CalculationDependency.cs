namespace Elteno.Dxp.Application.Calculations
{
	using Elteno.Dxp.Framework.DocumentModel;
	using Elteno.Dxp.Internal;
	using Elteno.Dxp.Internal.Utilities;
	using System;
	using System.Collections.Generic;
	using System.Runtime.Serialization;

	/// <summary>
	/// A CalculationDependency describes a dependency between a <see cref="Calculation"/>
	/// and another object, such as a <see cref="DataTable"/> or <see cref="Column"/>.
	/// 
	/// The subclasses of this class describe a specific type of dependency. The relations of the dependency are
	/// then represented idenfied by the properties defined in the concrete implementation.
	/// </summary>
	[Serializable]
	[DoNotUseOutsideAssembly]
	[Elteno.Dxp.Framework.Persistence.PersistenceVersion(3, 0)]
	[ApiVersion("2.0")]
	public abstract class CalculationDependency : DocumentNode
	{
		private readonly CalculationDependencyIdentifier identifier;
		/// <summary>
		/// This is the minimum number of references that must exist. The default is 1, and 0 makes
		/// DependencyExists true regardless of the reference.
		/// </summary>
		private readonly UndoableProperty<int> howManySubdependenciesNeededForDependencyExists;

		[Protected]
		internal abstract Trigger DependencyExistsTrigger(DocumentNode node);
		[Protected]
		internal abstract bool DependencyExistsCompute();

		/// <summary>
		/// Protected constructor.
		/// </summary>
		[Protected]
		internal CalculationDependency(CalculationDependencyIdentifier identifier)
		{
			Robustness.ValidateArgumentNotNull("identifier", identifier);
			this.identifier = identifier;
			this.CreateProperty(PropertyNames.HowManySubdependenciesNeededForDependencyExists, out this.howManySubdependenciesNeededForDependencyExists, 1);
			this.InitRuntimeProperties();
		}

		private void InitRuntimeProperties()
		{
			// Both the normal and the serialization constructor call this method, so a
			// deserialized node raises DependencyExists notifications the same way a new one does.
			this.CreateEventRelay(PropertyNames.DependencyExists, new StatelessDependencyDeclarer(this.DependencyExistsTrigger), EventRelayMode.PropagateEventsInAffectedViews);
		}

		internal bool DependencyExists
		{
			get { return this.DependencyExistsCompute();}	
		}

		internal int HowManySubDependenciesNeededForDependencyExists
		{
			get { return this.howManySubdependenciesNeededForDependencyExists.Value;}
			set { this.howManySubdependenciesNeededForDependencyExists.Value = value;}
		}

		#region Serialization implementation

		/// <summary>
		/// Serialization constructor
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		protected CalculationDependency(SerializationInfo info, StreamingContext context) : base(info, context)
		{   
			this.DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.Identifier, out this.identifier);
			this.DeserializeProperty(info, context, PropertyNames.HowManySubdependenciesNeededForDependencyExists, out this.howManySubdependenciesNeededForDependencyExists);
			this.InitRuntimeProperties();
		}

		/// <summary>
		/// Serialization output
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			this.SerializeReadOnlyProperty(info, context, PrivatePropertyNames.Identifier, this.identifier);
			this.SerializeProperty(info, context, this.howManySubdependenciesNeededForDependencyExists);
		}

		#endregion

		#region Inner class PropertyNames

		/// <summary>
		/// The property names defined by the CalculationDependency class.
		/// </summary>
		[ApiVersion("2.0")]
		public new abstract class PropertyNames : DocumentNode.PropertyNames
		{
			/// <summary>
			/// Initializes a new instance of the <see cref="PropertyNames"/> class.
			/// </summary>
			protected PropertyNames()
			{
			}

			internal static readonly PropertyName DependencyExists = CreatePropertyName("DependencyExists");
			internal static readonly PropertyName HowManySubdependenciesNeededForDependencyExists = CreatePropertyName("HowManySubdependenciesNeededForDependencyExists");
		}

		private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
		{
			protected PrivatePropertyNames() { }

			public static readonly PropertyName Identifier = CreatePropertyName("Identifier");
		}

		#endregion
	}

	/// <summary>
	/// The CalculationDependency describes a dependency between a <see cref="Calculation"/>
	/// and another object. This class is a generic variant that can be used with calculation that only
	/// depend on a single entity, such as a <see cref="Page"/>, a <see cref="DataTable"/>, a <see cref="DataConnection"/> 
	/// or similar.
	/// </summary>
	/// <typeparam name="T">Any type inheriting from <see cref="DocumentNode"/></typeparam>
	[Serializable]
	[DoNotUseOutsideAssembly]
	[Elteno.Dxp.Framework.Persistence.PersistenceVersion(3, 0)]
	[ApiVersion("2.0")]
	public abstract class CalculationDependency<T> : CalculationDependency where T : DocumentNode
	{
		private readonly UndoableCrossReferenceProperty<T> dependency;

		/// <summary>
		/// Protected constructor for subclasses.
		/// </summary>
		/// <param name="identifier">The id (used e.g. when navigating references from a result)</param>
		/// <param name="dependencyNode">The node representing the dependency</param>
		internal CalculationDependency(CalculationDependencyIdentifier identifier, T dependencyNode) : base(identifier)
		{
			this.CreateDependencyProperty(out this.dependency, dependencyNode);
		}
			
		#region internal methods

		internal T DependencyNodeReference
		{
			get { return this.dependency.Value; }
			set { this.dependency.Value = value; }
		}

		#endregion

		
		/// <summary>
		/// The trigger must list every property that DependencyExistsCompute reads. If another
		/// input is added there without being added here, change notifications will be missed.
		/// </summary>
		internal sealed override Trigger DependencyExistsTrigger(DocumentNode node)
		{
			return Trigger.CreatePropertyTrigger(node, PropertyNames.DependencyReference, PropertyNames.HowManySubdependenciesNeededForDependencyExists);
		}

		internal sealed override bool DependencyExistsCompute ()
		{
			// With a threshold of 0 the result is true even when the reference is null. With 1, it
			// is true only while the referenced node is set.
			return this.HowManySubDependenciesNeededForDependencyExists == 0 || this.DependencyNodeReference != null;
		}

		#region Serialization implementation

		/// <summary>
		/// Serialization constructor
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		protected CalculationDependency(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			this.DeserializeDependencyProperty(info, context, out this.dependency);
		}

		/// <summary>
		/// Serialization output
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			this.SerializeDependencyProperty(info, context, this.dependency);
		}

		#endregion

		#region Protected virtual members
		
		[Protected]
		internal virtual void CreateDependencyProperty(out UndoableCrossReferenceProperty<T> dependency, T initialValue)
		{
			this.CreateProperty(PropertyNames.DependencyReference, out dependency, initialValue);
		}

		[Protected]
		internal virtual void SerializeDependencyProperty(SerializationInfo info, StreamingContext context, UndoableCrossReferenceProperty<T> dependency)
		{
			this.SerializeProperty(info, context, dependency);
		}

		[Protected]
		internal virtual void DeserializeDependencyProperty(SerializationInfo info, StreamingContext context, out UndoableCrossReferenceProperty<T> dependency)
		{
			this.DeserializeProperty(info, context, PropertyNames.DependencyReference, out dependency);
		}

		#endregion

		#region Inner class PropertyNames

		/// <summary>
		/// The property names defined by the CalculationDependency&lt;T&gt; generic class.
		/// </summary>
		[ApiVersion("2.0")]
		public new abstract class PropertyNames : CalculationDependency.PropertyNames
		{
			/// <summary>
			/// Initializes a new instance of the <see cref="PropertyNames"/> class.
			/// </summary>
			protected PropertyNames()
			{
			}

			internal static readonly PropertyName DependencyReference = CreatePropertyName("Dependency");
		}

		#endregion
	}
		
	/// <summary>
	/// A CalculationDependencyCollection describes a collection of dependency between a <see cref="Calculation"/>
	/// and another object or objects, such as a <see cref="DataTable"/> or <see cref="Column"/>.
	/// 
	/// An instance of a class built on top of this is a collection of instances of the same subclass of <see cref="CalculationDependency"/>.
	/// The subclasses of this class describe a specific type of dependency. The relations of the dependency are
	/// then represented idenfied by the properties defined in the concrete implementation.
	/// </summary>
	[Serializable]
	[ApiVersion("2.0")]
	[Elteno.Dxp.Framework.Persistence.PersistenceVersion(2, 0)]
	public abstract class CalculationDependencyCollection : DocumentNode
	{
		internal CalculationDependencyCollection()
		{
		}

		internal abstract bool DependencyExists
		{
			get;
		}

		internal abstract int HowManySubDependenciesNeededForDependencyExists
		{
			get;
			set;
		}

		#region Serialization implementation

		/// <summary>
		/// Serialization constructor
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		protected CalculationDependencyCollection(SerializationInfo info, StreamingContext context) : base(info, context)
		{   
		}

		/// <summary>
		/// Serialization output
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
		}

		#endregion

		#region Inner class PropertyNames

		/// <summary>
		/// The property names defined by the CalculationDependencyCollection class.
		/// </summary>
		[ApiVersion("2.0")]
		public new abstract class PropertyNames : DocumentNode.PropertyNames
		{
			/// <summary>
			/// Initializes a new instance of the <see cref="PropertyNames"/> class.
			/// </summary>
			protected PropertyNames()
			{
			}
		}

		#endregion
	}

	/// <summary>
	/// Generic variant that can be used when a calculation depends on any number of entities.
	/// </summary>
	/// <typeparam name="T">Any type inheriting from <see cref="CalculationDependency"/></typeparam>
	[Serializable]
	[ApiVersion("2.0")]
	[Elteno.Dxp.Framework.Persistence.PersistenceVersion(2, 0)]
	public abstract class CalculationDependencyCollection<T> :  CalculationDependencyCollection, IEnumerable<T> where T : CalculationDependency
	{
		private readonly UndoableProperty<int> howManySubdependenciesNeededForDependencyExists;
		private readonly UndoableList<T> dependencies;
		private readonly CalculationDependencyIdentifier identifier;

		#region internal methods

		internal CalculationDependencyIdentifier Id
		{
			get { return this.identifier;}
		}

		#endregion

		internal override bool DependencyExists
		{
			get { return this.DependencyExistsCompute(); }
		}

		internal override int HowManySubDependenciesNeededForDependencyExists
		{
			get { return this.howManySubdependenciesNeededForDependencyExists.Value;}
			set 
			{ 
				this.howManySubdependenciesNeededForDependencyExists.Value = value;
				// The new threshold is pushed to every current child. Dependencies assigned later
				// through the Dependencies setter keep whatever value they already had.
				foreach (T dependency in this.Dependencies)
				{
					dependency.HowManySubDependenciesNeededForDependencyExists = value;
				}
			}
		}

		internal IEnumerable<T> Dependencies
		{
			get
			{
				return this.dependencies;
			}
			set
			{
				// Running both steps in one transaction lets the replacement and the
				// OnDependenciesChanged side effects be undone as a single step.
				this.InternalTransaction(() =>
				                         	{
				                         		this.dependencies.ReplaceAll(value);
				                         		this.OnDependenciesChanged();
				                         	});
			}
		}

		[Protected]
		internal virtual void OnDependenciesChanged()
		{
		}

		internal CalculationDependencyCollection(CalculationDependencyIdentifier id, IEnumerable<T> deps)
		{
			// The list property must be created before AddRange, because the field is unset until
			// CreateProperty assigns it.
			this.CreateProperty(PropertyNames.Dependencies, out this.dependencies);
			this.identifier = id;
			this.dependencies.AddRange(deps);
			// The default threshold of 1 means at least one child dependency must exist.
			this.CreateProperty(PrivatePropertyNames.HowManySubdependenciesNeededForDependencyExists, out this.howManySubdependenciesNeededForDependencyExists, 1);
			this.InitRuntimeProperties();
		}

		private void InitRuntimeProperties()
		{
			this.CreateEventRelay(PropertyNames.DependencyExists, StaticDelegates.DependencyExistsTrigger, EventRelayMode.PropagateEventsInAffectedViews);
		}

		static Trigger DependencyExistsTrigger_(DocumentNode node)
		{
			// The trigger fires on changes to this node's list or threshold, and also on any
			// DependencyExists change of a CalculationDependency in the subtree, because the
			// result depends on each child's state.
			return Trigger.CreateCompositeTrigger(
				Trigger.CreatePropertyTrigger(node, PropertyNames.Dependencies, PrivatePropertyNames.HowManySubdependenciesNeededForDependencyExists),
				Trigger.CreateSubTreeTrigger(node, typeof(CalculationDependency), CalculationDependency.PropertyNames.DependencyExists));
		}
		
		private bool DependencyExistsCompute()
		{
			// Example: with threshold 2 and children [exists, missing, exists], the count reaches
			// 2 and the result is true. The threshold is checked before each child, so enumeration
			// stops as soon as it is met. With threshold 0 an empty list gives true.
			int count = 0;
			foreach (T dependency in this.Dependencies)
			{
				if (count >= this.HowManySubDependenciesNeededForDependencyExists)
				{
					return true;
				}
				if(dependency.DependencyExists)
				{
					count++;
				}
			}
			return count >= this.HowManySubDependenciesNeededForDependencyExists;
		}

		#region Serialization implementation

		/// <summary>
		/// Serialization constructor
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		protected CalculationDependencyCollection(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			this.DeserializeProperty(info, context, PrivatePropertyNames.HowManySubdependenciesNeededForDependencyExists, out this.howManySubdependenciesNeededForDependencyExists);
			this.DeserializeProperty(info, context, PropertyNames.Dependencies, out this.dependencies);
			this.DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.Identifier, out this.identifier);
			this.InitRuntimeProperties();
		}

		/// <summary>
		/// Serialization output
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			this.SerializeProperty(info, context, this.howManySubdependenciesNeededForDependencyExists);
			this.SerializeProperty(info, context, this.dependencies);
			this.SerializeReadOnlyProperty(info, context, PrivatePropertyNames.Identifier, this.identifier);
		}

		#endregion

		#region IEnumerable implementation

		/// <summary>
		/// See <see cref="IEnumerable{T}.GetEnumerator()"/>
		/// </summary>
		/// <returns>Enumerator</returns>
		[ApiVersion("2.0")]
		public IEnumerator<T> GetEnumerator()
		{
			return this.dependencies.GetEnumerator();
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}

		#endregion

		#region Inner class PropertyNames

		/// <summary>
		/// The property names defined by the CalculationDependencyCollection&lt;T&gt; generic class.
		/// </summary>
		[ApiVersion("2.0")]
		public new abstract class PropertyNames : CalculationDependencyCollection.PropertyNames
		{
			/// <summary>
			/// Initializes a new instance of the <see cref="PropertyNames"/> class.
			/// </summary>
			protected PropertyNames()
			{
			}

			internal static readonly PropertyName Dependencies = CreatePropertyName("Dependencies");
			internal static readonly PropertyName DependencyExists = CreatePropertyName("DependencyExists");
		}

		private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
		{
			protected PrivatePropertyNames() { }

			public static readonly PropertyName Identifier = CreatePropertyName("Identifier");
			internal static PropertyName HowManySubdependenciesNeededForDependencyExists = CreatePropertyName("HowManySubdependenciesNeededForDependencyExists");
		}

		#endregion

		private static class StaticDelegates
		{
			/// <summary>
			/// The delegate is cached in a static field so that all instances share one declarer
			/// instead of allocating a new one per node.
			/// </summary>
			internal static readonly StatelessDependencyDeclarer DependencyExistsTrigger = DependencyExistsTrigger_;
		}
	}

	/// <summary>
	/// Unique identifier of a calculation dependency.
	/// </summary>
	[Serializable]
	[ApiVersion("2.0")]
	[Elteno.Dxp.Framework.Persistence.PersistenceVersion(2, 0)]
	public sealed class CalculationDependencyIdentifier : IComparable<CalculationDependencyIdentifier>
	{
		private readonly string name;

		[DoNotUseOutsideAssembly]
		internal CalculationDependencyIdentifier(string name)
		{
			this.name = name;
		}

		/// <summary>
		/// Compare to.
		/// </summary>
		/// <param name="other">Another identifier to compare to.</param>
		/// <returns>Less than zero if this is less than the parameter; zero if the two are equal; 
		/// and greater than zero if this is greater than the parameter.</returns>
		[ApiVersion("2.0")]
		public int CompareTo(CalculationDependencyIdentifier other)
		{
			// A null identifier sorts before every non-null identifier.
			if (other == null)
			{
				return 1;
			}
			// The ordinal comparison here matches the ordinal hash code, so ordering, equality and
			// hashing agree on the same characters.
			return this.name.CompareToOrdinal(other.name);
		}

		/// <summary>
		/// See <see cref="Object.Equals(object)"/>.
		/// </summary>
		/// <param name="obj">The object to compare with the current object.</param>
		/// <returns>true if the specified System.Object is equal to the current object; otherwise, false.</returns>
		[ApiVersion("2.0")]
		public override bool Equals(object obj)
		{
			CalculationDependencyIdentifier otherId = obj as CalculationDependencyIdentifier;
			return otherId != null && Equals(this.name, otherId.name);
		}

		/// <summary>
		/// See <see cref="Object.GetHashCode"/>.
		/// </summary>
		/// <returns>A hash code for the current object.</returns>
		[ApiVersion("2.0")]
		public override int GetHashCode()
		{
			// A null name hashes to 0, and Equals treats two null names as equal through
			// object.Equals, so the two methods stay consistent.
			if (this.name == null)
			{
				return 0;
			}
			return this.name.GetHashCodeOrdinal();
		}
	}
}
