using System;

namespace Tibco.SplusServer.Api.Domain
{
    /// <summary>
    /// Provides default implementation for <code>SplusResult</code>
    /// </summary>    
    public class AbstractSplusResult : ISplusResult
    {
        /// <summary>
        /// <see cref="SplusResult#hasException()"/>
        /// </summary>
        /// <returns></returns>
        public virtual bool HasException()
        {
            // Defaults to no error. A subclass that carries an error should override both methods
            // together so that they agree.
            return false;
        }

        /// <summary>
        /// <see cref="SplusResult#getException()"/>
        /// </summary>
        /// <returns></returns>
        public virtual Exception GetException()
        {
            return null;
        }

    }

}
