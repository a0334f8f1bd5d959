namespace System.Runtime.CompilerServices
{
	/// <summary>
	/// A surrogate for a missing attribute in Visual Studio 2019 and .NET Framework 4.7.0.
	/// </summary>
	[AttributeUsage(AttributeTargets.Module, AllowMultiple = false, Inherited = false)]
	internal sealed partial class RefSafetyRulesAttribute : Attribute
	{
		/// <summary>
		/// The ref safety rule version.
		/// </summary>
		public readonly int Version;

		/// <summary>
		/// Initializes a new instance of the <see cref="RefSafetyRulesAttribute"/> class.
		/// </summary>
		/// <param name="a">The ref safety rule version.</param>
		#pragma warning disable IDE1006 // Naming Styles
		public RefSafetyRulesAttribute(int a)
		#pragma warning restore IDE1006 // Naming Styles
		{
			// The compiler passes the ref safety rule version as the only constructor argument,
			// and it is kept on Version.
			this.Version = a;
		}
	}
}
