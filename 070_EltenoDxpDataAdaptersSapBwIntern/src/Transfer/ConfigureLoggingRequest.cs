/*
 * Transfers a default log level, per-name log level overrides and an operation timeout. On the
 * wire the command byte is followed by the timeout, the default level as a UInt32, an Int32 entry
 * count, and then one string key and one UInt32 level per entry. The reading constructor expects
 * the command byte to be consumed already.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Elteno.Dxp.Data.Adapters.SapBw.Internal.Transfer
{
    internal class ConfigureLoggingRequest
    {
        #region Constants

        public const byte CommandByte = 1;

        #endregion

        public ConfigureLoggingRequest(LogLevelEnum defaultLogLevel, Dictionary<string, LogLevelEnum> logLevelConfiguration, int operationTimeout)
        {
            DefaultLogLevel = defaultLogLevel;
            LogLevelConfiguration = logLevelConfiguration;
            OperationTimeout = operationTimeout;
        }

        public ConfigureLoggingRequest(BinaryReader reader)
        {
            // The timeout is read first, although the constructor takes it last, because Write
            // emits it first.
            OperationTimeout = reader.ReadInt32();
            DefaultLogLevel = (LogLevelEnum)reader.ReadUInt32();

            LogLevelConfiguration = new Dictionary<String, LogLevelEnum>();
            int NumConfigElements = reader.ReadInt32();
            for (int i = 0 ; i < NumConfigElements ; i++)
            {
                string key = reader.ReadString();
                LogLevelEnum val = (LogLevelEnum)reader.ReadUInt32();
                // The indexer is used rather than Add, so a repeated key keeps the last level read
                // instead of throwing.
                LogLevelConfiguration[key] = val;
            }
        }

        #region Public properties

        public LogLevelEnum DefaultLogLevel { get; private set; }

        public Dictionary<string, LogLevelEnum> LogLevelConfiguration { get; private set; }

        public int OperationTimeout { get; private set; }

        #endregion

        public void Write(BinaryWriter writer)
        {
            writer.Write(ConfigureLoggingRequest.CommandByte);
            writer.Write(OperationTimeout);
            writer.Write((UInt32)DefaultLogLevel);
            // LogLevelConfiguration must be non-null here. For example, two entries write the
            // count 2 followed by key, level, key, level.
            writer.Write(LogLevelConfiguration.Count);
            foreach ( var item in LogLevelConfiguration )
            {
                writer.Write(item.Key);
                writer.Write((UInt32)item.Value);
            }
        }
    }
}
