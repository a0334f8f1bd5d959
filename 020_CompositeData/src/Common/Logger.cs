/*
 * Declares the logging contract: debug, info, warn, error and fatal methods, each with an optional
 * exception, plus IsInfoEnabled and IsDebugEnabled checks so callers can skip building messages.
 */
namespace Composite.Data.Common;

using System;

internal interface Logger
{
    // SessionID management added to meet the JBuilder2005 team's needs
    void setSessionID(string sid);

    bool IsInfoEnabled { get; }
    bool IsDebugEnabled { get; }

    void debug(Object message);
    void debug(Object message, Exception t);

    void info(Object message);
    void info(Object message, Exception t);

    void warn(Object message);
    void warn(Object message, Exception t);

    void error(Object message);
    void error(Object message, Exception t);

    void fatal(Object message);
    void fatal(Object message, Exception t);
}
