using System;

// ReSharper disable once CheckNamespace
// ReSharper disable InconsistentNaming

namespace Elteno.Dxp.Data.Adapters.Internals.JetBrainsAnnotations {

	#region Null/NotNull annotations
	#pragma warning disable

	/// <summary>
	/// Indicates that the value of marked element could be <c>null</c> sometimes,
	/// so the check for <c>null</c> is necessary before its usage
	/// </summary>
	/// <example><code>
	/// [CanBeNull]
	/// public object Test()
	/// {
	///   return null;
	/// }
	/// 
	/// public void UseTest()
	/// {
	///   var p = Test();
	///   var s = p.ToString(); // Warning: Possible 'System.NullReferenceException'
	/// }
	/// </code></example>
	[AttributeUsage(
	  AttributeTargets.Method | AttributeTargets.Property |
	  AttributeTargets.Field | AttributeTargets.Parameter |
	  AttributeTargets.Delegate,
	  AllowMultiple = false, Inherited = true)]
    [System.Diagnostics.Conditional("DEBUG")]
	sealed internal class CanBeNullAttribute : Attribute { }

	/// <summary>
	/// Indicates that the value of marked element could never be <c>null</c>
	/// </summary>
	/// <example><code>
	/// [NotNull]
	/// public object Foo()
	/// {
	///   return null; // Warning: Possible 'null' assignment
	/// }
	/// </code></example>
	[AttributeUsage(
	  AttributeTargets.Method | AttributeTargets.Property |
	  AttributeTargets.Field | AttributeTargets.Parameter |
	  AttributeTargets.Delegate,
	  AllowMultiple = false, Inherited = true)]
    [System.Diagnostics.Conditional("DEBUG")]
    sealed internal class NotNullAttribute : Attribute { }
	#pragma warning restore
	#endregion

	#region ReSharper ContractAnnotation
	#pragma warning disable
	/// <summary>
	/// Describes dependency between method input and output
	/// </summary>
	/// <syntax>
	/// <p>Function definition table syntax:</p>
	/// <list>
	/// <item>FDT      ::= FDTRow [;FDTRow]*</item>
	/// <item>FDTRow   ::= Input =&gt; Output | Output &lt;= Input</item>
	/// <item>Input    ::= ParameterName: Value [, Input]*</item>
	/// <item>Output   ::= [ParameterName: Value]* {halt|stop|void|nothing|Value}</item>
	/// <item>Value    ::= true | false | null | notnull | canbenull</item>
	/// </list> 
	/// If method has single input parameter, it's name could be omitted.<br/>
	/// Using <c>halt</c> (or <c>void</c>/<c>nothing</c>, which is the same) 
	/// for method output means that the methos doesn't return normally.<br/>
	/// <c>canbenull</c> annotation is only applicable for output parameters.<br/>
	/// You can use multiple [ContractAnnotation] for each FDT row, or use single 
	/// attribute with rows separated by semicolon.<br/>
	/// </syntax>
	/// <examples><list>
	/// <item><code>[ContractAnnotation("=> halt")]</code></item>
	/// <item><code>[ContractAnnotation("halt <= condition: false")]</code></item>
	/// <item><code>[ContractAnnotation("s:null => true")]</code></item>
	/// <item><code>[ContractAnnotation("it:notnull, element:null => true")]</code></item>
	/// <item><code>[ContractAnnotation("condition:true => true")]</code></item>
	/// <item><code>[ContractAnnotation("condition:null => halt")]</code></item>
	/// <item><code>[ContractAnnotation("e:null => true, e:notnull => false")]</code></item>
	/// <item><code>[ContractAnnotation("array:null => null; value:null => notnull")]</code></item>
	/// <item><code>[ContractAnnotation("s:null => false; =>true,result:notnull; =>false, result:null")]</code></item>
	/// </list></examples>
	[AttributeUsage(AttributeTargets.Method, 
		AllowMultiple = true, Inherited = true)]
    [System.Diagnostics.Conditional("DEBUG")]
	sealed internal class ContractAnnotationAttribute : Attribute {
		/// <summary>
		/// The function definition table text exactly as given; it is stored unparsed and only read
		/// by analysis tools.
		/// </summary>
		public string FDT { get; private set; }
		public bool ForceFullStates { get; private set; }
		/// <summary>
		/// Defaults ForceFullStates to false, so both constructors produce the same shape of
		/// attribute.
		/// </summary>
		public ContractAnnotationAttribute(string fdt) : this(fdt, false) { }
		/// <summary>
		/// The attribute is Conditional on DEBUG, so usages vanish from release builds and nothing
		/// at run time may rely on reading it by reflection.
		/// </summary>
		public ContractAnnotationAttribute(string fdt, bool forceFullStates) {
			FDT = fdt;
			ForceFullStates = forceFullStates;
		} 
	}
	#pragma warning restore

	#endregion

	#region AssertionConditions

	/// <summary>
	/// Indicates that the marked method is assertion method i.e. 
	/// it can cause an exception it its parameter value does not correspond to <see cref="AssertionConditionType"/>
	/// </summary>
	[AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
	sealed internal class AssertionMethodAttribute : Attribute { }

    /// <summary>
	/// Indicates the condition parameter of the assertion method. The method can throw exception 
	/// if the condition is false, and does not throw it if the condition is true
	/// </summary>
	/// <code>
	/// [AssertionMethod]
	/// public void Use([AssertionCondition(AssertionConditionType.IS_TRUE)] bool condition) 
	/// {
	///   if (!condition)
	///     throw new Exception(message: "Condition is false");
	///
	///   if (!condition)
	///     throw new Exception(); // "Condition is false" message will be assumed
	///
	///   DoSomething();
	/// }
	/// </code>
	[AttributeUsage(AttributeTargets.Parameter, AllowMultiple = false, Inherited = true)]
	sealed internal class AssertionConditionAttribute : Attribute {
		/// <summary>
		/// The condition type tells analysis which parameter value lets the assertion method return
		/// normally.
		/// </summary>
		public AssertionConditionAttribute(AssertionConditionType conditionType) {
			ConditionType = conditionType;
		}

		/// <summary>
		/// Private setter keeps the attribute immutable after construction, like the other
		/// annotation attributes here.
		/// </summary>
		public AssertionConditionType ConditionType { get; private set; }
	}
	#endregion

	#region Component lifecycle attributes

	/// <summary>
	/// Indicates that the marked symbol is used implicitly (e.g. via reflection, in external library),
	/// so this symbol will not be marked as unused (as well as by other usage inspections)
	/// <para>
	/// Should be used on attributes and on members, 
	/// so it'll be automatically applied to overriden members
	/// </para>
	/// </summary>
	[AttributeUsage(AttributeTargets.All)]
	sealed internal class UsedImplicitlyAttribute : Attribute {
		/// <summary>
		/// Marked with itself so the parameterless constructor is not reported as unused when the
		/// attribute is only applied, never called directly.
		/// </summary>
		[UsedImplicitly]
		public UsedImplicitlyAttribute()
		  : this(ImplicitUseKindFlags.Default, ImplicitUseTargetFlags.Default) { }
		/// <summary>
		/// Both flag sets are stored as given; the shorter constructors forward here with Default
		/// for whichever set they omit.
		/// </summary>
		[UsedImplicitly]
		public UsedImplicitlyAttribute(ImplicitUseKindFlags useKindFlags, ImplicitUseTargetFlags targetFlags) {
			UseKindFlags = useKindFlags;
			TargetFlags = targetFlags;
		}
		/// <summary>
		/// Only the use kind is supplied; target flags fall back to Default.
		/// </summary>
		[UsedImplicitly]
		public UsedImplicitlyAttribute(ImplicitUseKindFlags useKindFlags) : this(useKindFlags, ImplicitUseTargetFlags.Default) { }
		/// <summary>
		/// Only the target flags are supplied; use kind falls back to Default.
		/// </summary>
		[UsedImplicitly]
		public UsedImplicitlyAttribute(ImplicitUseTargetFlags targetFlags) : this(ImplicitUseKindFlags.Default, targetFlags) { }
		/// <summary>
		/// Getters are also marked because tools read them by reflection rather than through code.
		/// </summary>
		[UsedImplicitly]
		public ImplicitUseTargetFlags TargetFlags { get; private set; }
		[UsedImplicitly]
		public ImplicitUseKindFlags UseKindFlags { get; private set; }
	}
	#endregion

	#region Miscellaneous attributes
	/// <summary>
	/// Marks a parameter, such as a delegate or enumerable, that the callee consumes before
	/// returning rather than keeping it.
	/// </summary>
	[AttributeUsage(AttributeTargets.Parameter, Inherited = true)]
	sealed internal class InstantHandleAttribute : Attribute {
		public InstantHandleAttribute() {
		}
	}

	/// <summary>
	/// Marks a string parameter that should hold the name of one of the caller's parameters.
	/// </summary>
	[AttributeUsage(AttributeTargets.Parameter, AllowMultiple = false, Inherited = true)]
	sealed internal class InvokerParameterNameAttribute : Attribute {
		public InvokerParameterNameAttribute() {
		}
	}
    #endregion

	#region Formatting attributes

    /// <summary>
	/// Indicates that the marked method is a logging method that uses format arguments
	/// </summary>
	[AttributeUsage(AttributeTargets.Constructor | AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
	sealed internal class StringFormatMethodAttribute : Attribute {
		/// <summary>
		/// Names the parameter that holds the format string; the name must match that parameter
		/// exactly for format checks to apply.
		/// </summary>
		public StringFormatMethodAttribute(string formatParameterName) {
			FormatParameterName = formatParameterName;
		}

		/// <summary>
		/// Kept read-only after construction.
		/// </summary>
		public string FormatParameterName { get; private set; }
	}
	#endregion
}
