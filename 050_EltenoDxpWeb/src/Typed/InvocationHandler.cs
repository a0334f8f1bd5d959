/*
 * Describes each public instance method marked Read or Modify, and invokes it with arguments read
 * from a JSON object. Enumerate passes every method of a type through TryCreate, which picks the
 * invocation type from the attribute. The constructor records each parameter as an
 * InvocationParameter and checks that a Synchronized argument names a real parameter. Invoke binds
 * each parameter by its name in the JSON, or to the cancellation token, and rethrows the target's
 * own exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;
using Elteno.Dxp.Web.TypeScript;

namespace Elteno.Dxp.Web.Typed
{
	internal sealed class InvocationHandler
	{
		readonly MethodInfo methodInfo;

		InvocationHandler(MethodInfo methodInfo, InvocationType invocationType)
		{
			this.methodInfo = methodInfo;
			Name = methodInfo.Name;
			ReturnType = methodInfo.ReturnType;
			Nullable = methodInfo.GetCustomAttribute<NullableAttribute>() != null;
			Type = invocationType;

			Parameters = methodInfo.GetParameters().Select(pi => new InvocationParameter(pi)).ToList();
			// True when any parameter is a CancellationToken; Invoke fills such parameters with
			// the caller's token.
			SupportsCancellation = Parameters.Any(a => a.IsCancellation);

			var sync = SyncAttribute = methodInfo.GetCustomAttribute<SynchronizedAttribute>();
			if (sync?.Argument is { } arg)
			{
				// An unknown argument name throws here, while Enumerate is being iterated, not
				// when the method is called.
				if (Parameters.All(a => a.Name != arg))
				{
					throw new InvalidOperationException($"No such parameter: '{arg}'. Method: '{methodInfo.DeclaringType?.Name}.{methodInfo.Name}'.");
				}
			}
		}

		static public IEnumerable<InvocationHandler> Enumerate(Type type)
		{
			foreach (var method in type.GetMethods())
			{
				if (TryCreate(method, out var handler))
				{
					yield return handler;
				}
			}
		}

		public static bool TryCreate(MethodInfo method, out InvocationHandler handler)
		{
			if (!method.IsPublic || method.IsStatic)
			{
				handler = null;
				return false;
			}

			var modify = method.GetCustomAttribute<ModifyAttribute>();
			var read = method.GetCustomAttribute<ReadAttribute>();

			if (modify == null && read == null)
			{
				handler = null;
				return false;
			}

			// A method with both attributes is an error, while a method with neither is just
			// skipped.
			if (modify != null && read != null)
			{
				throw new InvalidOperationException($"Service method '{method.DeclaringType?.Name}.{method.Name}' must be either Read or Modify.");
			}

			handler = new InvocationHandler(method, modify != null ? InvocationType.Modify : InvocationType.Read);
			return true;
		}

		/// <summary>
		/// Calls the method on the target with the arguments read by name from the JSON object; a
		/// CancellationToken parameter gets the given token. An exception thrown by the method
		/// comes out as itself, not wrapped.
		/// </summary>
		public object Invoke(object target, string jsonArguments, System.Threading.CancellationToken cancellationToken)
		{
			// Null or empty argument text becomes an empty object, so every parameter reads as
			// missing.
			var jsonArgs = string.IsNullOrEmpty(jsonArguments) ? new Newtonsoft.Json.Linq.JObject() : Newtonsoft.Json.Linq.JToken.Parse(jsonArguments);
			var values = Parameters.Select(p => p.IsCancellation ? cancellationToken : p.GetArgumentValue(jsonArgs)).ToArray();
			try
			{
				return methodInfo.Invoke(target, values);
			}
			catch (TargetInvocationException e) when (e.InnerException != null)
			{
				System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
				// Never reached, since Throw always throws; it only ends the catch block.
				throw;
			}
		}

		public string Name { get; }
		public IReadOnlyList<InvocationParameter> Parameters { get; }
		public Type ReturnType { get; }
		public bool Nullable { get; }
		public bool SupportsCancellation { get; }
		public InvocationType Type { get; }
		public SynchronizedAttribute SyncAttribute { get; }
	}

	internal sealed class InvocationParameter
	{
		public InvocationParameter(ParameterInfo pi)
		{
			Name = pi.Name;
			ExpectedType = pi.ParameterType;
			IsCancellation = ExpectedType == typeof(System.Threading.CancellationToken);
			Nullable = pi.GetCustomAttributes<NullableAttribute>().Any();
		}

		public string Name { get; }
		public bool IsCancellation { get; }
		public bool Nullable { get; }
		public Type ExpectedType { get; }

		public object GetArgumentValue(Newtonsoft.Json.Linq.JToken jsonArgs)
		{
			// The JObject key lookup is case-sensitive. A missing key, or a value that converts to
			// null, falls through to the nullable check.
			if (jsonArgs[Name]?.ToObject(ExpectedType) is { } value)
			{
				return value;
			}

			// A missing non-nullable parameter fails validation with this message; a nullable one
			// gets null.
			Robustness.Validate(Nullable, $"Missing required argument: '{Name}'.");
			return null;
		}
	}
}
