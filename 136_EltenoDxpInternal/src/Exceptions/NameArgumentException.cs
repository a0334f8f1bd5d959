using System;
using Elteno.Dxp.Internal.Utilities;
using R = Elteno.Dxp.Internal.Properties.Resources;

namespace Elteno.Dxp.Internal.Exceptions
{
    /// <summary>
    /// An exception thrown when a name argument is invalid.
    /// </summary>
    internal sealed class NameArgumentException : ArgumentException
    {
        /// <summary>
        /// Set only by the three-argument constructor; the message-only constructor leaves it null,
        /// and nothing else assigns it.
        /// </summary>
        private readonly string nameArgument;
        /// <summary>
        /// The flags below are independent and all default to false, so a caller marks only the
        /// faults that apply and a catch site must not assume exactly one is set.
        /// </summary>
        private bool tooLongName;
        private bool emptyName;
        /// <summary>
        /// Meaningful only when TooLongName is true; it stays zero otherwise.
        /// </summary>
        private int maxLength;
        private bool missingPrefix;
        private bool invalidCharacters;
        private bool reservedName;

        /// <summary>
        /// Construct a <see cref="NameArgumentException" />.
        /// </summary>
        /// <param name="parameterName">Name of the parameter that caused the exception.</param>
        /// <param name="nameArgument">Name string that was erroneous.</param>
        /// <param name="nonLocalizedMessage">English message that the root of the exception states.</param>
        internal NameArgumentException(string parameterName, string nameArgument, string nonLocalizedMessage) : base(nonLocalizedMessage, parameterName)
        {
            this.nameArgument = nameArgument;
        }

        /// <summary>
        /// Construct a <see cref="NameArgumentException" /> with only a message.
        /// </summary>
        internal NameArgumentException(string nonLocalizedMessage) : base(nonLocalizedMessage)
        {
        }

        /// <summary>
        /// Create an exception stating that the name was empty.
        /// Sets up both error message and localized user message.
        /// </summary>
        /// <param name="parameterName">Name of the argument.</param>
        /// <param name="argument">The empty name argument.</param>
        public static NameArgumentException CreateEmpty(string parameterName, string argument)
        {
            // The English text is what Message carries for logs, while the localized resource set
            // below is what the user sees.
            var exception = new NameArgumentException(parameterName, argument, "Null or empty name string.")
            {
                EmptyName = true
            };

            // The user message has to be attached before the exception is returned, so every
            // caller gets it without setting it again.
            ExceptionHelper.SetUserMessage(exception, R.NameString_EmptyName, true);
            return exception;
        }

        /// <summary>
        /// Gets the parameter that caused this exception.
        /// <see cref="ArgumentException.ParamName"/>
        /// </summary>
        public string ParameterName { get { return ParamName; } }

        /// <summary>
        /// Gets the name argument that caused this exception.
        /// </summary>
        public string NameArgument { get { return nameArgument; } }

        /// <summary>
        /// Gets or sets whether the name was too long.
        /// </summary>
        public bool TooLongName
        {
            get { return tooLongName; }
            set { tooLongName = value; }
        }

        /// <summary>
        /// Gets or sets whether no name was provided.
        /// </summary>
        public bool EmptyName
        {
            get { return emptyName; }
            set { emptyName = value; }
        }

        /// <summary>
        /// Gets or sets the length that was exceeded.
        /// <seealso cref="TooLongName"/>
        /// </summary>
        public int ExceededMaxLength
        {
            get { return maxLength; }
            set { maxLength = value; }
        }

        /// <summary>
        /// Gets or sets whether the name was missing a certain prefix.
        /// </summary>
        public bool MissingNamePrefix
        {
            get { return missingPrefix; }
            set { missingPrefix = value; }
        }

        /// <summary>
        /// Gets or sets whether the name contained invalid characters.
        /// </summary>
        public bool HasInvalidCharacters
        {
            get { return invalidCharacters; }
            set { invalidCharacters = value; }
        }

        /// <summary>
        /// gets or sets whether the name contained a reserved prefix.
        /// </summary>
        public bool HasReservedPrefix
        {
            get { return reservedName; }
            set { reservedName = value; }
        }
    }
}
