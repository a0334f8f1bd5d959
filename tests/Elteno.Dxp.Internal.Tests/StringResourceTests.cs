using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Xunit;

namespace Elteno.Dxp.Internal.Tests
{
	/// <summary>
	/// The string tables the project wrote for its parts (every .resources embedded in an assembly
	/// that a project of the repository builds into bin/), read back from the built assemblies.
	/// Designer entries of forms ("button1.Text", "$this.Text", ">>...") are not string table
	/// entries and are left out.
	/// </summary>
	public class StringResourceTests
	{
		private static readonly string Root = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(typeof(StringResourceTests).Assembly.Location), "..", ".."));

		/// <summary>
		/// A string holds the text a user reads, not its name, nor its name's words read word for word
		/// ("Main form exit" for MainFormExit; case and punctuation aside). A one-word name such as
		/// "Yes" may be its own text.
		/// </summary>
		[Fact]
		public void NoStringResourceIsItsOwnName()
		{
			var offending = ReadStringTables()
				.Where(e => (e.Value == e.Key && !Regex.IsMatch(e.Key, "^([A-Z][a-z]+|[A-Z]+)$")) || ReadsAsItsName(e))
				.Select(e => e.Assembly + " " + e.Resource + " " + e.Key)
				.ToList();
			Assert.True(offending.Count == 0, offending.Count + " string resources hold their own name or its words:\n" + string.Join("\n", offending.Take(50)));
		}

		private static bool ReadsAsItsName(Entry entry)
		{
			var name = Regex.Replace(entry.Key.Replace('_', ' '), "([a-z0-9])([A-Z])", "$1 $2");
			name = Regex.Replace(Regex.Replace(name, "([A-Z]+)([A-Z][a-z])", "$1 $2"), "([A-Za-z])([0-9])", "$1 $2");
			var nameWords = name.ToLowerInvariant().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			var valueWords = Regex.Matches(entry.Value, "[A-Za-z0-9]+").Cast<Match>().Select(m => m.Value.ToLowerInvariant()).ToList();
			return nameWords.Length >= 2 && valueWords.Count >= 2
				&& (nameWords.SequenceEqual(valueWords) || string.Concat(nameWords) == string.Concat(valueWords));
		}

		/// <summary>
		/// StringResourceFormats.txt lists, a line each, "Assembly Key N" for the resources that
		/// the code hands to a format call with N arguments; each must hold exactly {0}..{N-1}.
		/// "Assembly Key filter" marks a resource that the code sets as a file dialog's filter.
		/// </summary>
		[Fact]
		public void FormatStringsHoldThePlaceholdersTheirCallersPass()
		{
			var tables = ReadStringTables().ToLookup(e => e.Assembly + " " + e.Key);
			var wrong = new List<string>();
			var checkedCount = 0;
			using (var reader = new StreamReader(typeof(StringResourceTests).Assembly.GetManifestResourceStream("Elteno.Dxp.Internal.Tests.StringResourceFormats.txt")))
			{
				string line;
				while ((line = reader.ReadLine()) != null)
				{
					var parts = line.Split(' ');
					if (parts.Length != 3)
					{
						continue;
					}
					var found = tables[parts[0] + " " + parts[1]].ToList();
					if (found.Count == 0)
					{
						wrong.Add(line + ": no such resource");
					}
					if (parts[2] == "filter")
					{
						// A file dialog filter: "Description (*.ext)|*.ext", pairs joined by '|'.
						wrong.AddRange(found.Where(e => !Regex.IsMatch(e.Value, @"^[^|]+\([^|()]+\)\|[^|]+(\|[^|]+\([^|()]+\)\|[^|]+)*$")).Select(e => line + ": " + e.Value));
						continue;
					}
					var expected = Enumerable.Range(0, int.Parse(parts[2])).ToList();
					foreach (var entry in found)
					{
						checkedCount++;
						var placeholders = Regex.Matches(entry.Value.Replace("{{", string.Empty), @"\{(\d+)(?:[,:][^}]*)?\}")
							.Cast<Match>().Select(m => int.Parse(m.Groups[1].Value)).Distinct().OrderBy(i => i).ToList();
						if (!placeholders.SequenceEqual(expected))
						{
							wrong.Add(line + ": " + entry.Value);
						}
						else
						{
							// A format string that String.Format cannot read would throw at the call.
							string.Format(entry.Value, expected.Cast<object>().ToArray());
						}
					}
				}
			}
			Assert.True(checkedCount > 500, "too few format strings checked: " + checkedCount);
			Assert.True(wrong.Count == 0, string.Join("\n", wrong.Take(50)));
		}

		private sealed class Entry
		{
			public string Assembly, Resource, Key, Value;
		}

		private static IEnumerable<Entry> ReadStringTables()
		{
			var assemblies = new HashSet<string>(
				Directory.GetFiles(Root, "*.csproj", SearchOption.AllDirectories)
					.Where(p => !p.Substring(Root.Length).TrimStart('/', '\\').StartsWith("tests") && !p.Substring(Root.Length).TrimStart('/', '\\').StartsWith("stubs"))
					.Select(p => (string)XDocument.Load(p).Descendants("AssemblyName").FirstOrDefault() ?? Path.GetFileNameWithoutExtension(p)));
			var files = Directory.GetFiles(Path.Combine(Root, "bin"))
				.Where(f => (f.EndsWith(".dll") || f.EndsWith(".exe")) && assemblies.Contains(Path.GetFileNameWithoutExtension(f)))
				.ToList();
			Assert.True(files.Count > 80, "built assemblies not found in " + Path.Combine(Root, "bin"));
			var entries = new List<Entry>();
			foreach (var file in files)
			{
				var assembly = Assembly.ReflectionOnlyLoadFrom(file);
				foreach (var name in assembly.GetManifestResourceNames().Where(n => n.EndsWith(".resources")))
				{
					foreach (var pair in ReadStrings(assembly.GetManifestResourceStream(name)))
					{
						if (Regex.IsMatch(pair.Key, @"^[A-Za-z_][A-Za-z0-9_]*$"))
						{
							entries.Add(new Entry { Assembly = Path.GetFileNameWithoutExtension(file), Resource = name, Key = pair.Key, Value = pair.Value });
						}
					}
				}
			}
			return entries;
		}

		/// <summary>
		/// The string entries of a .resources stream, read from its layout (the build writes them for
		/// a reader that Mono lacks): header, names with their data offsets, then each value's type
		/// code, 1 for a string, and the string.
		/// </summary>
		private static IEnumerable<KeyValuePair<string, string>> ReadStrings(Stream stream)
		{
			var reader = new BinaryReader(stream, Encoding.UTF8);
			Assert.Equal(unchecked((int)0xBEEFCACE), reader.ReadInt32());
			reader.ReadInt32();
			reader.BaseStream.Seek(reader.ReadInt32(), SeekOrigin.Current);
			Assert.Equal(2, reader.ReadInt32());
			var count = reader.ReadInt32();
			var typeCount = reader.ReadInt32();
			for (var i = 0; i < typeCount; i++)
			{
				reader.ReadString();
			}
			reader.BaseStream.Seek((8 - (reader.BaseStream.Position & 7)) & 7, SeekOrigin.Current);
			reader.BaseStream.Seek(8L * count, SeekOrigin.Current);
			var dataStart = reader.ReadInt32();
			var offsets = new List<KeyValuePair<string, int>>();
			for (var i = 0; i < count; i++)
			{
				var name = Encoding.Unicode.GetString(reader.ReadBytes(Read7BitInt(reader)));
				offsets.Add(new KeyValuePair<string, int>(name, reader.ReadInt32()));
			}
			foreach (var entry in offsets)
			{
				reader.BaseStream.Position = dataStart + entry.Value;
				if (Read7BitInt(reader) == 1)
				{
					yield return new KeyValuePair<string, string>(entry.Key, reader.ReadString());
				}
			}
		}

		private static int Read7BitInt(BinaryReader reader)
		{
			int value = 0, shift = 0;
			byte b;
			do
			{
				b = reader.ReadByte();
				value |= (b & 0x7F) << shift;
				shift += 7;
			}
			while ((b & 0x80) != 0);
			return value;
		}
	}
}
