/*
 * Lets a result report whether it failed and hand back the matching exception.
 */
using System;

namespace Tibco.SplusServer.Api.Domain
{
    public interface ISplusResult
    {
        bool HasException();
        Exception GetException();
    }
}
