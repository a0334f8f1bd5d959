/*
 * Describes the ways a type can break the rules checked for document node types. Each kind of
 * violation is a private subclass of an abstract base, and callers reach it only through the
 * internal static factory methods. Every violation carries the offending type and gives a readable
 * reason through GetViolationReason. It also gives GetConstructionExpression, which is C# text
 * that calls the matching factory. Each kind overrides Equals and GetHashCode, so two violations
 * of one kind built from the same names compare equal.
 */
namespace Elteno.Dxp.Framework.DocumentModel
{
	using System;
	using System.Text;

	using Elteno.Dxp.Internal;
	using Elteno.Dxp.Internal.Utilities;

	[DoNotUseOutsideAssembly]
	internal abstract class DocumentNodePatternViolation
	{
		/// <summary>
		/// Equality and hashing use only the interface name; the violating type and the reason take
		/// no part in them.
		/// </summary>
		private class ImplementsForbiddenInterfaceViolation : DocumentNodePatternViolation
		{
			string _interfaceName;
			string _reason;

			internal ImplementsForbiddenInterfaceViolation( Type violatingType, string interfaceName, string reason )
				: base( violatingType )
			{
				_interfaceName = interfaceName;
				_reason = reason;
			}

			public override bool Equals( object obj )
			{
				var o = obj as ImplementsForbiddenInterfaceViolation;
				return o != null && o._interfaceName == _interfaceName;
			}

			public override int GetHashCode()
			{
				return _interfaceName.GetHashCode();
			}

			internal override string GetViolationReason()
			{
				// The reason is appended after a period and a space. The two-argument factory
				// passes an empty reason, which gives for example "implementing IFoo. ".
				return "implementing " + _interfaceName + ". " + _reason;
			}

			public override string GetConstructionExpression()
			{
				// Only the type and the interface name are emitted, so the generated text calls
				// the two-argument ImplementsInterface overload and leaves out the reason.
				return Localization.Format( "DocumentNodePatternViolation.ImplementsInterface(typeof({0}), \"{1}\")", ViolatingType, _interfaceName );
			}
		}

		private class HasMutableFieldsViolation : DocumentNodePatternViolation
		{
			private string[] _fieldNames;

			internal HasMutableFieldsViolation( Type violatingType, string[] fieldNames )
				: base( violatingType )
			{
				// Names are stored as FailEarlyHelper.SortStringArray returns them. Equals,
				// GetHashCode and both output strings all read this stored order.
				_fieldNames = FailEarlyHelper.SortStringArray( fieldNames );
			}

			public override bool Equals( object obj )
			{
				var o = obj as HasMutableFieldsViolation;
				// Array.ToString returns System.String[] so we compare the concatenated string
				return o != null && string.Concat( o._fieldNames ) == string.Concat( _fieldNames );
			}

			public override int GetHashCode()
			{
				// Array.ToString returns System.String[] so we use the concatenated string
				return string.Concat( _fieldNames ).GetHashCode();
			}

			internal override string GetViolationReason()
			{
				// Example: fields a and b give "declaring mutable fields (a, b). All fields must
				// be declared readonly.".
				return "declaring mutable fields (" + string.Join( ", ", _fieldNames ) + "). All fields must be declared readonly.";
			}

			public override string GetConstructionExpression()
			{
				// Quoted the fields names to be array initializers
				var strings = Array.ConvertAll( _fieldNames, n => "\"" + n + "\"" );
				// For type Foo with fields a and b this yields HasMutableFields(typeof(Foo),
				// "a","b"), which fits the params string[] parameter of the factory.
				return Localization.Format( "DocumentNodePatternViolation.HasMutableFields(typeof({0}), {1})", ViolatingType, string.Join( ",", strings ) );
			}
		}

		/// <summary>
		/// Equality and hashing depend only on the field name, not on the violating type or the
		/// error message.
		/// </summary>
		private class HasFieldOfOffendingTypeViolation : DocumentNodePatternViolation
		{
			private readonly string fieldName;
			private readonly string errorMessage;

			internal HasFieldOfOffendingTypeViolation( Type violatingType, string fieldName, string errorMessage )
				: base( violatingType )
			{
				this.fieldName = fieldName;
				this.errorMessage = errorMessage;
			}

			public override bool Equals( object obj )
			{
				var o = obj as HasFieldOfOffendingTypeViolation;
				return o != null && o.fieldName == this.fieldName;
			}

			public override int GetHashCode()
			{
				return this.fieldName.GetHashCode();
			}

			internal override string GetViolationReason()
			{
				// The two-argument factory passes a null errorMessage, and StringBuilder.Append
				// then adds nothing, so the text ends with "of an offending ".
				StringBuilder returnValue = new StringBuilder( "declaring a field (" );
				returnValue.Append( fieldName );
				returnValue.Append( ") of an offending " );
				returnValue.Append( errorMessage );
				return returnValue.ToString();
			}

			public override string GetConstructionExpression()
			{
				// The error message is left out, so the generated text calls the two-argument
				// HasFieldOfOffendingType overload.
				return Localization.Format( "DocumentNodePatternViolation.HasFieldOfOffendingType(typeof({0}), \"{1}\")", ViolatingType, fieldName );
			}
		}

		/// <summary>
		/// Works like HasMutableFieldsViolation, but for event names. The names go through the same
		/// sorting helper, and equality and hashing use the concatenated stored names.
		/// </summary>
		private class DeclaresEventsViolation : DocumentNodePatternViolation
		{
			private string[] _eventNames;

			internal DeclaresEventsViolation( Type violatingType, string[] fieldNames )
				: base( violatingType )
			{
				_eventNames = FailEarlyHelper.SortStringArray( fieldNames );
			}

			public override bool Equals( object obj )
			{
				var o = obj as DeclaresEventsViolation;
				// Array.ToString returns System.String[] so we compare the concatenated string
				return o != null && string.Concat( o._eventNames ) == string.Concat( _eventNames );
			}

			public override int GetHashCode()
			{
				// Array.ToString returns System.String[] so we use the concatenated string
				return string.Concat( _eventNames ).GetHashCode();
			}

			internal override string GetViolationReason()
			{
				return "declaring events (" + string.Join( ", ", _eventNames ) + "). This is not allowed since it will cause undo/redo bugs.";
			}

			public override string GetConstructionExpression()
			{
				// Quoted the fields names to be array initializers
				var strings = Array.ConvertAll( _eventNames, n => "\"" + n + "\"" );
				return Localization.Format( "DocumentNodePatternViolation.DeclaresEvents(typeof({0}), {1})", ViolatingType, string.Join( ",", strings ) );
			}
		}

		/// <summary>
		/// Unlike the other kinds, Equals here also requires the same ViolatingType. The hash uses
		/// only the field name, which any two equal instances share.
		/// </summary>
		private class NonDisposableTypeWithDisposableFieldViolation : DocumentNodePatternViolation
		{
			private readonly string fieldName;

			public NonDisposableTypeWithDisposableFieldViolation( Type violatingType, string fieldName )
				: base( violatingType )
			{
				this.fieldName = fieldName;
			}

			public override bool Equals( object obj )
			{
				var o = obj as NonDisposableTypeWithDisposableFieldViolation;
				return o != null && ( ViolatingType == o.ViolatingType ) && ( this.fieldName == o.fieldName );
			}

			public override int GetHashCode()
			{
				return this.fieldName.GetHashCode();
			}

			internal override string GetViolationReason()
			{
				return Localization.FormatInvariant( "isn't disposable but has a field ({0}) that is disposable", fieldName );
			}

			public override string GetConstructionExpression()
			{
				return Localization.FormatInvariant( "DocumentNodePatternViolation.NonDisposableTypeWithDisposableField(typeof({0}), \"{1}\")", ViolatingType, fieldName );
			}
		}

		/// <summary>
		/// Set once by the constructor and exposed through ViolatingType. Every kind puts it inside
		/// typeof(...) in its construction expression.
		/// </summary>
		private readonly Type violatingType;

		/// <summary>
		/// Returns a clause explaining the violation, such as "declaring events (a, b). ...", built
		/// from the fields of the concrete kind.
		/// </summary>
		internal abstract string GetViolationReason();

		/// <summary>
		/// The result of this method is used to print a test failure case in a form that can be copied into test code in order to exclude
		/// the type from this test in the future.
		/// </summary>
		/// <returns>C# source code for a static method that creates an instance with the given member values.</returns>
		public abstract string GetConstructionExpression();

		/// <summary>
		/// The constructor is public, but the class is abstract and every subclass is private, so
		/// instances come only from the factory methods below.
		/// </summary>
		public DocumentNodePatternViolation( Type violatingType )
		{
			this.violatingType = violatingType;
		}

		internal static DocumentNodePatternViolation ImplementsInterface( Type violatingType, string interfaceName, string reason )
		{
			return new ImplementsForbiddenInterfaceViolation( violatingType, interfaceName, reason );
		}

		internal static DocumentNodePatternViolation ImplementsInterface( Type violatingType, string interfaceName )
		{
			// Passes string.Empty, so the reason text ends right after the interface name and its
			// period.
			return new ImplementsForbiddenInterfaceViolation( violatingType, interfaceName, string.Empty );
		}

		/// <summary>
		/// The params array is handed to the subclass, which sorts it before storing it.
		/// </summary>
		internal static DocumentNodePatternViolation HasMutableFields( Type violatingType, params string[] fieldNames )
		{
			return new HasMutableFieldsViolation( violatingType, fieldNames );
		}

		internal static DocumentNodePatternViolation HasFieldOfOffendingType( Type violatingType, string fieldName, string errorMessage )
		{
			return new HasFieldOfOffendingTypeViolation( violatingType, fieldName, errorMessage );
		}

		internal static DocumentNodePatternViolation HasFieldOfOffendingType( Type violatingType, string fieldName )
		{
			// Passes null as the error message; GetViolationReason of this kind then ends the text
			// after "of an offending ".
			return new HasFieldOfOffendingTypeViolation( violatingType, fieldName, null );
		}

		internal static DocumentNodePatternViolation DeclaresEvents( Type violatingType, params string[] eventNames )
		{
			return new DeclaresEventsViolation( violatingType, eventNames );
		}

		internal static DocumentNodePatternViolation NonDisposableTypeWithDisposableField( Type violatingType, string fieldName )
		{
			return new NonDisposableTypeWithDisposableFieldViolation( violatingType, fieldName );
		}

		public Type ViolatingType
		{
			get { return this.violatingType; }
		}
	}
}
