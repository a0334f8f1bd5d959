using System;
using System.IO;

namespace Elteno.Dxp.Data.Adapters.Essbase.Internal.Transfer
{
    /// <summary>
    /// Carries the server address, authentication settings, application, cube and timeout needed to
    /// open a connection, and converts them to and from a binary stream. Write emits the command
    /// byte and then the fields. The reader constructor expects that byte to be consumed already
    /// and reads the fields in the same order.
    /// </summary>
    internal class OpenConnectionRequest
    {
        /// <summary>
        /// Equal to RequestHeaders.OpenConnection, which is also 3.
        /// </summary>
        public const byte CommandByte = 3;

        public OpenConnectionRequest(String serverAddress, AuthenticationSettings authenticationSettings, String applicationName, String cubeName, int operationTimeout)
        {
            ServerAddress = serverAddress;
            AuthenticationSettings = authenticationSettings;
            ActiveApplication = applicationName;
            ActiveCube = cubeName;
            OperationTimeout = operationTimeout;
        }

        public OpenConnectionRequest(BinaryReader reader)
        {
            ServerAddress = reader.ReadString();
            AuthenticationSettings = new AuthenticationSettings(reader);
            ActiveApplication = reader.ReadString();
            ActiveCube = reader.ReadString();
            OperationTimeout = reader.ReadInt32();
        }

        public String ServerAddress { get; private set; }
        public AuthenticationSettings AuthenticationSettings { get; private set; }
        public String ActiveApplication { get; private set; }
        public String ActiveCube { get; private set; }
        public Int32 OperationTimeout { get; private set; }

        public void Write(BinaryWriter writer)
        {
            writer.Write(CommandByte);
            writer.Write(ServerAddress);
            // The settings object writes its own part, and its reader constructor reads that part
            // back at the same position.
            AuthenticationSettings.Write(writer);
            writer.Write(ActiveApplication);
            writer.Write(ActiveCube);
            writer.Write(OperationTimeout);
        }
    }
}
