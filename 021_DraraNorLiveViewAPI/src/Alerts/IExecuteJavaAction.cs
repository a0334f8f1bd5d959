using System.Collections.Concurrent;

namespace DraraNor.LiveView.API.Alerts
{
    /// <summary>
    /// Represents an action that will be executed when the alert rule is triggered. This action calls a Java class with a default
    /// constructor for the class with the name specified by <see cref="IExecuteJavaAction.Clazz"/>. The java class is expected to 
    /// implement the <code>com.draranor.sb.server.ISBExternalMethod resolve(String expr) throws Exception</code> method.
    /// </summary>
    public interface IExecuteJavaAction : IAlertRuleAction
    {
        /// <summary>Key value pairs of configuration data. </summary>
        ConcurrentDictionary<string, string> Parameters { get; }

        /// <summary>The fully qualified name of a class with a default constructor and 
        /// <code>com.draranor.sb.server.ISBExternalMethod resolve(String expr) throws Exception</code> method </summary>
        string Clazz { get; set; }
    }
}
