/*
 * Performance event log with an IsEnabled flag and Log overloads that take a node, a raw node id
 * with a generation, or a message id, plus a streaming update entry.
 */
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using System;

namespace Elteno.Dxp.Framework.Monitoring
{
    interface IPerformanceLogger
    {
        bool IsEnabled { get; }

        void Log(string eventType, DocumentNode node);
        
        void LogStreamingPropertyUpdate(DocumentNode node);

        void Log(string eventType, DateTime timestamp, string nodeId, 
            long documentGeneration, string extraData = null);

        void Log(string eventType, DateTime timestamp, long messageId);
    }
}
