/*
 * Maps .NET property names to JSON/TypeScript member names and serializes objects, with either
 * camel-case or unchanged naming. Each Marshaller picks one Newtonsoft naming strategy in its
 * constructor and reuses it for name lookup, serialization and property declarations; two shared
 * instances are exposed.
 */
using System;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Elteno.Dxp.Internal.JetBrainsAnnotations;

namespace Elteno.Dxp.Web.TypeScript {
	internal static class TypeScriptMarshaller {
		internal enum NamingStyle {
			CamelCase,
			Default
		}

		internal class Marshaller {
			public Marshaller(NamingStyle style) {
				NamingStrategy namingStrategy;
				switch (style) {
					case NamingStyle.CamelCase:
						namingStrategy = new CamelCaseNamingStrategy();
						break;
					case NamingStyle.Default:
						namingStrategy = new DefaultNamingStrategy();
						break;
					// Any value outside the two enum members, such as a cast integer, is rejected
					// here.
					default: throw new ArgumentOutOfRangeException(nameof(style), style, null);
				}
				this.namingStrategy = namingStrategy;
			}

			public string GetMemberName(string name) {
				// Passing false lets the strategy transform the name, so camel case turns "FooBar"
				// into "fooBar".
				return namingStrategy.GetPropertyName(name, false);
			}

			/// <summary>
			/// An explicit JsonProperty name wins and bypasses the naming strategy, so
			/// [JsonProperty("ID")] stays "ID" even in camel case.
			/// </summary>
			public string GetMemberName(PropertyInfo property) {
				return property
					.GetCustomAttribute<JsonPropertyAttribute>()
					?.PropertyName
					?? GetMemberName(property.Name);
			}

			public string SerializeObject(object obj) {
				// Using the stored strategy keeps serialized keys consistent with GetMemberName
				// for properties without attributes.
				var serializerSettings = new JsonSerializerSettings {
					ContractResolver = new DefaultContractResolver {
						NamingStrategy = namingStrategy
					}
				};
				return JsonConvert.SerializeObject(obj, serializerSettings);
			}

			public bool TryGetPropertyDeclaration(PropertyInfo property, out string? propertyName, out bool canBeNull) {
				// JsonIgnore properties get no declaration: the method returns false with a null
				// name.
				if(property.GetCustomAttribute<JsonIgnoreAttribute>() != null) {
					propertyName = null;
					canBeNull = false;
					return false;
				}

				propertyName = GetMemberName(property);
				canBeNull = property.GetCustomAttribute<CanBeNullAttribute>() != null;
				return true;
			}

			private readonly NamingStrategy namingStrategy;
		}

		public static Marshaller CamelCase { get; } = new Marshaller(NamingStyle.CamelCase);
		public static Marshaller Default { get; } = new Marshaller(NamingStyle.Default);
	}
}
