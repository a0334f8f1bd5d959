/*
 * Serializes a logging setup, made of a default level and per-logger levels, as a command frame
 * and reads it back. Write emits command byte 1, the timeout, the default level as a uint, an
 * entry count, and then the key/level pairs. The reader constructor does not read the command
 * byte, so the stream must already be past it.
 */
using System.Collections.Generic;
using System.IO;

namespace Elteno.Dxp.Data.Adapters.Essbase.Internal.Transfer
{
    /// <summary>
    /// Data transfer object for logging configuration, to be serialized when calling <see cref="ILoggingService.Configure"/>.
    /// </summary>
    internal class ConfigureLoggingRequest
    {
        public const byte CommandByte = 1;

        public ConfigureLoggingRequest(LogLevelEnum defaultLogLevel, Dictionary<string, LogLevelEnum> logLevelConfiguration, int operationTimeout)
        {
            DefaultLogLevel = defaultLogLevel;
            // The dictionary is kept by reference, not copied, so later changes to it appear in
            // Write, which needs it to be non-null.
            LogLevelConfiguration = logLevelConfiguration;
            OperationTimeout = operationTimeout;
        }

        public ConfigureLoggingRequest(BinaryReader reader)
        {
            OperationTimeout = reader.ReadInt32();

            DefaultLogLevel = (LogLevelEnum) reader.ReadUInt32();
            LogLevelConfiguration = new Dictionary<string, LogLevelEnum>();
            // The count comes first, so a count of 2 reads two key/level pairs; a repeated key
            // keeps the last level read.
            for (int i = reader.ReadInt32(), j = 0; j < i; ++j)
            {
                string key = reader.ReadString();
                LogLevelEnum value = (LogLevelEnum) reader.ReadUInt32();
                LogLevelConfiguration[key] = value;
            }
        }

        public LogLevelEnum DefaultLogLevel { get; private set; }

        public Dictionary<string, LogLevelEnum> LogLevelConfiguration { get; private set; }

        public int OperationTimeout { get; private set; }

        public void Write(BinaryWriter writer)
        {
            writer.Write(CommandByte);

            writer.Write(OperationTimeout);

            writer.Write((uint) DefaultLogLevel);
            writer.Write(LogLevelConfiguration.Count);
            foreach (KeyValuePair<string, LogLevelEnum> pair in LogLevelConfiguration)
            {
                writer.Write(pair.Key);
                writer.Write((uint) pair.Value);
            }
        }
    }
}
