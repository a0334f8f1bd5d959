using System;
using System.ComponentModel;

namespace Elteno.Dxp.Web.Typed
{
	/// <summary>
	/// Indicates that the method (typically a service or subscription method) should be serialized over a lock across
	/// the entire scope of a certain method argument. This argument must have a [JsonObject(IsReference = false)] attribute
	/// on its class for this to work.
	/// For example, if 'Argument' is "file", all invocations for that particular file are serialized. By default, all
	/// invocations across all instances of this type will be serialized. If the attribute is not present at all, no synchronization
	/// will take place and you must handle concurrency yourself. Failure to do so will result in undefined behavior.
	/// For instance, if 'Argument' is "file" and <see cref="Scope"/> is "FileLoader", all that matters is that two methods
	/// accessing the same file use the same scope, and the argument they receive is the same.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method)]
	[ImmutableObject(true)]
	internal sealed class SynchronizedAttribute : Attribute
	{
		/// <summary>
		/// All three are optional; with none given, calls are serialized across every instance.
		/// </summary>
		public SynchronizedAttribute(string argument = null, string field = null, string scope = null)
		{
			Argument = argument;
			Field = field;
			Scope = scope;
		}

		public string Argument { get; }
		public string Field { get; }
		public string Scope { get; }
	}
}
