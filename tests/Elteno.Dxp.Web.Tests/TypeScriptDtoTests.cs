using System.Collections.Generic;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Web.TypeScript;
using Elteno.Dxp.Web.TypeScript.Generator;
using Xunit;

namespace Elteno.Dxp.Web.Tests
{
	/// <summary>
	/// The TypeScript DTOs written for the web views' data classes: which C# type becomes which
	/// TypeScript declaration.
	/// </summary>
	public class TypeScriptDtoTests
	{
		internal enum Shape { Round, Square }

		[TypeScriptDto("Data/Shared", "SharedThing")]
		internal sealed class Imported
		{
			public int Value { get; set; }
		}

		internal sealed class Circle
		{
			public double Radius { get; set; }
		}

		internal sealed class Box
		{
			public double Side { get; set; }
		}

		[TypeScriptUnion(typeof(Circle), typeof(Box))]
		internal sealed class Figure
		{
		}

		[TypescriptConstantString("Kind", "tagged")]
		internal sealed class Tagged
		{
			public string Kind { get; set; }
		}

		internal sealed class Holder
		{
			public Imported Shared { get; set; }
			public Shape Shape { get; set; }
			public Figure Figure { get; set; }
			public Tagged Tagged { get; set; }
			public Dictionary<string, int> Counts { get; set; }
			public List<bool> Flags { get; set; }
		}

		[Fact]
		public void EachKindOfTypeGetsItsDeclaration()
		{
			var document = new TypeScriptGenerator().EmitTypeDefinitions(typeof(Holder)).GetDocument();
			var text = TypeScriptFormatter.Format(document);

			// A type that the client already has is imported under its own name, not declared.
			Assert.Contains("import type { SharedThing } from \"Data/Shared\";", text);
			Assert.DoesNotContain("interface Imported", text);
			Assert.Contains("shared: SharedThing", text);
			// Enums, unions, string constants, maps and arrays.
			Assert.Contains("export enum Shape", text);
			Assert.Contains("export type Figure = Circle | Box", text);
			Assert.Contains("export interface Circle", text);
			Assert.Contains("kind: \"tagged\"", text);
			Assert.Contains("counts: { [key: string]: number }", text);
			Assert.Contains("flags: boolean[]", text);
		}
	}
}
