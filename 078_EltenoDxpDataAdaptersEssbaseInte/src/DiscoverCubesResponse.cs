/*
 * Carries a map from application name to its sorted set of cube names, written after header byte
 * 1. The body is an application count, then each application's name, a cube count and the cube
 * names. The reader constructor, starting after the header, rebuilds the map in that order.
 */
using System.Collections.Generic;
using System.IO;

namespace Elteno.Dxp.Data.Adapters.Essbase.Internal.Transfer
{
    /// <summary>
    /// Data transfer object for cube discovery, to be deserialized when calling <see cref="ICubeService.DiscoverCubes"/>.
    /// </summary>
    internal class DiscoverCubesResponse : Response
    {
        public const byte HeaderByte = 1;

        public DiscoverCubesResponse(Dictionary<string, SortedSet<string>> result)
        {
            Result = result;
        }

        public DiscoverCubesResponse(BinaryReader reader)
        {
            Result = new Dictionary<string, SortedSet<string>>();
            for (int i = reader.ReadInt32(), j = 0; j < i; ++j)
            {
                string app = reader.ReadString();

                var cubeSet = new SortedSet<string>();

                // Cubes go into a SortedSet, so duplicates in the stream collapse and the names
                // come back ordered whatever order they were sent in.
                for (int k = reader.ReadInt32(), l = 0; l < k; ++l)
                    cubeSet.Add(reader.ReadString());

                // A repeated application name overwrites the earlier cube set.
                Result[app] = cubeSet;
            }
        }

        public IDictionary<string, SortedSet<string>> Result { get; private set; }

        public override void Write(BinaryWriter writer)
        {
            writer.Write(HeaderByte);

            writer.Write(Result.Count);
            foreach (string app in Result.Keys)
            {
                writer.Write(app);

                ICollection<string> cubes = Result[app];
                writer.Write(cubes.Count);
                foreach (string cube in cubes)
                    writer.Write(cube);
            }
        }
    }
}
