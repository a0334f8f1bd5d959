/*
 * Defines the messages a failed view reports: log text, short display text, hint, details,
 * detailed error and help topic.
 */
namespace Elteno.Dxp.Data.Hub
{
    internal abstract class ViewHandleError
    {
        public abstract string GetLogMessage();

        public abstract string GetShortDisplayMessage();

        public abstract string GetHint();

        public abstract string GetErrorDetails();

        public abstract string GetDetailedError();

        public abstract string GetHelpTopicId();
    }
}
