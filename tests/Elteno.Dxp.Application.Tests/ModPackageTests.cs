using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using Elteno.Dxp.Application.Mods;
using Elteno.Dxp.Json;
using Xunit;

namespace Elteno.Dxp.Application.Tests
{
	/// <summary>
	/// A mod package as the mod dialogs show it (its card) and as a document carries it (the
	/// definition serialized with the analysis).
	/// </summary>
	public class ModPackageTests
	{
		[Fact]
		public void AnUnreadablePackageStillGivesACard()
		{
			// Not a container at all: the read result holds issues only, no metadata.
			using (var stream = new MemoryStream(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 }))
			{
				ModDefinition.ReadResult result = ModDefinition.TryReadFromAsice(stream);

				JsonBundle card = result.GetCardBundle();

				Assert.Null(card.GetBundle("metadata"));
				Assert.NotNull(card.GetBundle("signature"));
			}
		}

		[Fact]
		public void LegendAndTooltipsSurviveSerialization()
		{
			const string manifest = "{\"apiVersion\":\"1.3\",\"name\":\"Demo\",\"id\":\"demo\",\"version\":\"1.0.0\"," +
				"\"icon\":\"icon.svg\",\"files\":[\"index.html\"],\"legend\":{\"defaultPlacement\":\"left\"}," +
				"\"dataViewDefinition\":{\"tooltip\":{\"enabled\":true}}}";
			var files = new Dictionary<string, byte[]>
			{
				{ "index.html", Encoding.UTF8.GetBytes("<html></html>") },
				{ "icon.svg", Encoding.UTF8.GetBytes("<svg xmlns=\"http://www.w3.org/2000/svg\"/>") },
			};
			ExecutableModDefinition definition = ExecutableModDefinition.CreateFromUploadedFiles(files, manifest);
			Assert.NotNull(definition.Legend);
			Assert.True(definition.HasTooltips);

			ExecutableModDefinition copy;
			using (var stream = new MemoryStream())
			{
				var formatter = new BinaryFormatter();
				formatter.Serialize(stream, definition);
				stream.Position = 0;
				copy = (ExecutableModDefinition)formatter.Deserialize(stream);
			}

			Assert.NotNull(copy.Legend);
			Assert.Equal(definition.Legend.Dock, copy.Legend.Dock);
			Assert.True(copy.HasTooltips);
		}
	}
}
