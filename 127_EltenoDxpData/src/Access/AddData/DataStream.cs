/*
 * Holds immutable descriptions of a data stream and of its error. Every value is set once by a
 * constructor and exposed read-only. A DataStream carries its identity, author, status, health,
 * progress text, two timestamps stored as long values, two URLs and an optional error. A
 * DataStreamError holds a string code and a message along with a DataStreamErrorDetails, whose
 * code is an integer and which adds its own message and detail text.
 */
namespace Elteno.Dxp.Data.Access.AddData
{
    internal sealed class DataStream
    {
        public DataStream(
            string id,
            string name,
            string author,
            DataStreamStatus status,
            string progress,
            DataStreamHealth health,
            long createTime,
            long lastModifiedTime,
            string lastModifiedBy,
            string connectionUrl,
            string lvUrl,
            DataStreamError error)
        {
            Id               = id;
            Name             = name;
            Author           = author;
            Status           = status;
            Progress         = progress;
            Health           = health;
            CreateTime       = createTime;
            LastModifiedTime = lastModifiedTime;
            LastModifiedBy   = lastModifiedBy;
            ConnectionUrl    = connectionUrl;
            LvUrl            = lvUrl;
            Error            = error;
        }

        public string Id { get; }
        
        /// <summary>
        /// No check is made here, so the caller decides whether a null error is passed.
        /// </summary>
        public DataStreamError Error { get; }
        
        public string LvUrl { get; }

        public string ConnectionUrl { get; }

        public long LastModifiedTime { get; }

        public string LastModifiedBy { get; }

        public long CreateTime { get; }

        public DataStreamHealth Health { get; }

        public string Progress { get; }

        public DataStreamStatus Status { get; }

        public string Author { get; }

        public string Name { get; }

        /// <summary>
        /// True only for Running. Every other status, whatever the health, reports false.
        /// </summary>
        public bool IsRunning => Status == DataStreamStatus.Running;
    }

    internal sealed class DataStreamError
    {
        public DataStreamError(
            string code,
            string message,
            DataStreamErrorDetails details)
        {
            Code    = code;
            Message = message;
            Details = details;
        }

        public string Code { get; }
        
        public string Message { get; }

        public DataStreamErrorDetails Details { get; }
    }
    
    internal sealed class DataStreamErrorDetails
    {
        public DataStreamErrorDetails(
            int code,
            string message,
            string details)
        {
            Code    = code;
            Message = message;
            Details = details;
        }

        /// <summary>
        /// This code is an integer, unlike the string code on DataStreamError.
        /// </summary>
        public int Code { get; }

        public string Message { get; }
        
        public string Details { get; }
    }
}
