using System;
using System.IO;
using System.Linq;
using Elteno.Dxp.Application.Actions;
using Elteno.Dxp.Application.Actions.Dto;
using Elteno.Dxp.Application.Mods;
using Xunit;

namespace Elteno.Dxp.Application.Tests
{
	/// <summary>
	/// Mod packages (signed ASiC-E containers) and the external action pieces that the prompt UI
	/// and the action editor rest on.
	/// </summary>
	public class ModsAndActionsTests
	{
		[Fact]
		public void AModPackageThatIsNoContainerIsReportedWithAnIssue()
		{
			// Not a zip at all: the reader gives a result with an issue instead of throwing.
			using (var stream = new MemoryStream(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 }))
			{
				ModDefinition.ReadResult result = ModDefinition.TryReadFromAsice(stream);

				Assert.False(result.IsValid);
				Assert.Null(result.ModDefinition);
				Assert.NotEmpty(result.Issues);
			}
		}

		[Fact]
		public void EveryActionIconHasItsOwnSvg()
		{
			var paths = Enum.GetValues(typeof(IconType)).Cast<IconType>()
				.Select(ExternalAction.ActionIcon.IconTypeToSvg)
				.ToList();

			Assert.All(paths, path => Assert.EndsWith("_16x16.svg", path));
			Assert.Equal(paths.Count, paths.Distinct().Count());
		}

		[Fact]
		public void EveryPromptableParameterTypeHasAnInputTypeOfTheSameName()
		{
			// ValueInput parses the parameter type's name into the prompt's input type, so the
			// names must stay in step; Undefined and Invalid are never prompted for.
			foreach (var type in new[] { PrimitiveParameterType.Boolean, PrimitiveParameterType.Integer, PrimitiveParameterType.Number, PrimitiveParameterType.String })
			{
				Assert.True(Enum.TryParse(type.ToString(), out ParameterInputType inputType));
				Assert.Equal(type.ToString(), inputType.ToString());
			}
		}
	}
}
