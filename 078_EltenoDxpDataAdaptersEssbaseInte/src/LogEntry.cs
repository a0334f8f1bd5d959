/*
 * Carries one log message: header byte 124, client id, logger name, the level as a 32-bit unsigned
 * value, then the text. The reader constructor starts after the header and reads those four fields
 * in the same order.
 */
using System.IO;

namespace Elteno.Dxp.Data.Adapters.Essbase.Internal.Transfer
{
    /// <summary>
    /// Data transfer object for a log message, to be serialized when stand-alone process has log messages.
    /// </summary>
    internal class LogEntry
    {
        public const byte HeaderByte = 124;

        public LogEntry(string clientId, string loggerName, LogLevelEnum logLevel, string message)
        {
            // Null strings become empty so that Write never hands null to BinaryWriter.
            ClientId = clientId ?? string.Empty;
            LoggerName = loggerName ?? string.Empty;
            LogLevel = logLevel;
            Message = message ?? string.Empty;
        }

        public LogEntry(BinaryReader reader)
        {
            ClientId = reader.ReadString();
            LoggerName = reader.ReadString();
            // The level is cast directly from the uint, so a value with no matching LogLevelEnum
            // member still loads.
            LogLevel = (LogLevelEnum) reader.ReadUInt32();
            Message = reader.ReadString();
        }

        public string ClientId { get; private set; }

        public string LoggerName { get; private set; }

        public LogLevelEnum LogLevel { get; private set; }

        public string Message { get; private set; }

        public void Write(BinaryWriter writer)
        {
            writer.Write(HeaderByte);

            writer.Write(ClientId);
            writer.Write(LoggerName);
            writer.Write((uint) LogLevel);
            writer.Write(Message);
        }
    }
}
