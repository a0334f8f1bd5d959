using Elteno.Dxp.Data.Access.Properties;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Access.Adapters
{
    /// <summary>
    /// Base type of errors that occur during the DataAdapter Connection methods.
    /// </summary>
    [DataAccessApi]
    public abstract class DataAdapterConnectionError : DataAdapterExternalError
    {
        /// <summary>
        /// All connection errors are external errors; subclasses differ only in their localized
        /// short message.
        /// </summary>
        protected DataAdapterConnectionError(string externalError) : base(externalError)
        {
        }
    }

    /// <summary>
    /// Contains details about host unreachable error
    /// </summary>
    /// <remarks>This error can be caused because the host unreachable because its name could not be resolved
    /// or the target host is unreachable. It is possible that the target host is incorrect or too busy.
    /// </remarks>
    [DataAccessApi]
    public sealed class DataAdapterConnectionHostError : DataAdapterConnectionError
    {
        /// <summary>
        /// Initializes a new instance of <see cref="DataAdapterConnectionHostError"/>.
        /// </summary>
        public DataAdapterConnectionHostError(string externalError) : base(externalError)
        {
        }

        protected override string GetShortDisplayMessageCore()
        {
            // Short message comes from localized resources; the external text is kept by the base
            // for details.
            return Resources.DataAdapterConnectionHostError;
        }
    }

    /// <summary>
    /// Contains the details about a login error
    /// </summary>
    [DataAccessApi]
    public sealed class DataAdapterConnectionLoginError : DataAdapterConnectionError
    {
        /// <summary>
        /// Initializes a new instance of <see cref="DataAdapterConnectionLoginError"/>.
        /// </summary>
        public DataAdapterConnectionLoginError(string externalError) : base(externalError)
        {
        }

        protected override string GetShortDisplayMessageCore()
        {
            return Resources.DataAdapterConnectionLoginError;
        }
    }

    /// <summary>
    /// Contains details about a password error.
    /// </summary>
    [DataAccessApi]
    public sealed class DataAdapterConnectionPasswordError : DataAdapterConnectionError
    {
        /// <summary>
        /// Initializes a new instance of <see cref="DataAdapterConnectionPasswordError"/>.
        /// </summary>
        public DataAdapterConnectionPasswordError(string externalError) : base(externalError)
        {
        }

        protected override string GetShortDisplayMessageCore()
        {
            return Resources.DataAdapterConnectionPasswordError;
        }
    }

    /// <summary>
    /// Contains details about a connection refused error.
    /// </summary>
    [DataAccessApi]
    public sealed class DataAdapterConnectionRefusedError : DataAdapterConnectionError
    {
        /// <summary>
        /// Initializes a new instance of <see cref="DataAdapterConnectionRefusedError"/>.
        /// </summary>
        public DataAdapterConnectionRefusedError(string externalError) : base(externalError)
        {
        }

        protected override string GetShortDisplayMessageCore()
        {
            return Resources.DataAdapterConnectionRefusedError;
        }
    }

    /// <summary>
    /// Contains details on an unknown errors.
    /// </summary>
    [DataAccessApi]
    public sealed class DataAdapterConnectionUnknownError : DataAdapterConnectionError
    {
        /// <summary>
        /// Initializes a new instance of <see cref="DataAdapterConnectionUnknownError"/>.
        /// </summary>
        public DataAdapterConnectionUnknownError(string externalError) :base(externalError)
        {
        }

        protected override string GetShortDisplayMessageCore()
        {
            return Resources.DataAdapterConnectionUnknownError;
        }
    }

    /// <summary>
    /// Contains details on a version error.
    /// </summary>
    [DataAccessApi]
    public sealed class DataAdapterConnectionVersionError : DataAdapterConnectionError
    {
        /// <summary>
        /// Initializes a new instance of <see cref="DataAdapterConnectionVersionError"/>.
        /// </summary>
        public DataAdapterConnectionVersionError(string externalError) : base(externalError)
        {
        }

        protected override string GetShortDisplayMessageCore()
        {
            return Resources.DataAdapterConnectionVersionError;
        }
    }
}
