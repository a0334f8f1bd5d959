using System;
using System.Text;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Web.Utilities
{
    /// <summary>
    /// Represents a fragment of a DXP web identifier.
    /// </summary>
    internal static class Identifier
    {
        /// <summary><c>NotYetSet</c> identifier, this is an "invalid" identifier since it is not in the range of an Id or generated one.</summary>
        public const string IdentifierNotSet = "NotYetSet";

        private const string Id = "id";

        /// <summary>
        /// Gets if the specified text looks like an identifier.
        /// </summary>
        /// <param name="identifier">The identifier.</param>
        public static bool IsIdentifier(string identifier)
        {
            // Null or empty input throws instead of returning false.
            Robustness.ValidateArgumentNotNullOrEmptyString("identifier", identifier);

            int length = identifier.Length;
            bool match = false;

            char c;

            // A length of 21 or 36 is treated as a generated identifier; anything else falls
            // through to the "id" plus digits form.
            if (length == 21 || length == 36)
            {
                // This is a generated identifier, it can only contain normal characters and '-' and '_'.
                match = true;

                for (int i = 0; i < length; ++i)
                {
                    c = identifier[i];

                    // The char at index 21 must be a '-'
                    if (i == 21)
                    {
                        if (c == '-')
                        {
                            continue;
                        }
                        else
                        {
                            match = false;
                            break;
                        }
                    }

                    if (c >= '0' && c <= '9')
                    {
                    }
                    else if (c >= 'a' && c <= 'z')
                    {
                    }
                    else if (c >= 'A' && c <= 'Z')
                    {
                    }
                    else
                    {
                        switch (c)
                        {
                            case '-':
                                break;
                            case '_':
                                break;
                            default:
                                match = false;
                                // Setting i to length ends the loop, because a break here would
                                // only leave the switch.
                                i = length; // exit the for loop;
                                break;
                        }
                    }
                }
            }
            else if (length > 2 && identifier[0] == Id[0] && identifier[1] == Id[1])
            {
                // This is an id.
                match = true;

                for (int i = 2; i < length; ++i)
                {
                    c = identifier[i];
                    if (c >= '0' && c <= '9')
                    {
                    }
                    else
                    {
                        match = false;
                        break;
                    }
                }
            }

            // The not yet set identifier is not as per specification but is a valid, special case in the system.
            if (!match)
            {
                // Matching is by reference, so only the IdentifierNotSet constant itself passes
                // and an equal string built at runtime does not.
                match = object.ReferenceEquals(identifier, IdentifierNotSet);
            }

            return match;
        }

        /// <summary>Creates a new identifier for use with web controls.</summary>
        public static string NewIdentifier()
        {
            StringBuilder stringBuilder = new StringBuilder(21);
            NewIdentifier(stringBuilder);
            return stringBuilder.ToString();
        }

        /// <summary>Creates a new identifier for use with web controls without guid.</summary>
        public static string NewIdentifier(IServiceProvider serviceProvider)
        {
            if (serviceProvider == null)
            {
                return NewIdentifier();
            }

            WebControlRegistry? controlRegistry = serviceProvider.GetService<WebControlRegistry>();
            if (controlRegistry == null)
            {
                return NewIdentifier();
            }

            // Gives "id" followed by the registry's next node number, such as "id42", which
            // IsIdentifier accepts.
            return Id + controlRegistry.NextNodeId.ToString();
        }

        /// <summary>
        /// Creates an DXP identifier guid.
        /// </summary>
        /// <param name="sb">The <see cref="StringBuilder"/>.</param>
        public static void NewIdentifier(StringBuilder sb)
        {
            /* DO NOT REMOVE this implementation, it must not use the same implementation as the .ToString() of Guid, 
             * since they changed to generate a DashedHex guid in .NET 4 and database id below that were not taking into account
             * such a change. */
            Guid guid = Guid.NewGuid();
            guid.UrlFriendlyBase64Encode(sb);
        }

        /// <summary>
        /// Validates that the identifier is an identifier.
        /// </summary>
        /// <param name="identifier">The identifier.</param>
        /// <exception cref="ArgumentException">throws an argument exception if the identifier is not valid.</exception>
        public static void ValidateIdentifier(string identifier)
        {
            if (!Identifier.IsIdentifier(identifier))
            {
                throw new ArgumentException(Localization.FormatInvariant("'{0}' is not a valid identifier.", identifier));
            }
        }
    }
}
