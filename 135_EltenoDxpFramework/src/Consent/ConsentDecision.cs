/*
 * Holds a consent decision as a type plus an identifier, with value equality and a round trip
 * through a JsonBundle keyed "consentType" and "identifier". TryFromJson deserializes text into a
 * bundle and passes it to TryFromBundle, which needs both keys and a recognized type name. ToJson
 * goes the other way through ToBundle. Type names are mapped by a private switch and a string
 * match, so only "ExternalAction" round-trips.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Framework.Consent
{
    internal class ConsentDecision : IEquatable<ConsentDecision>
    {
        private readonly ConsentType consentType;
        private readonly string identifier;

        public ConsentDecision(ConsentType consentType, string identifier)
        {
            this.consentType = consentType;
            this.identifier = identifier;
        }

        internal string Identifier => identifier;

        public enum ConsentType
        {
            ExternalAction
        }

        /// <summary>
        /// Static object.Equals handles nulls before calling the override, so two nulls compare
        /// equal and one null compares unequal.
        /// </summary>
        public static bool operator ==(ConsentDecision left, ConsentDecision right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(ConsentDecision left, ConsentDecision right)
        {
            return !Equals(left, right);
        }

        /// <summary>
        /// Returns false with a null output when the type key is missing or unrecognized, or when
        /// the identifier key is missing. An unknown type name is reported this way and never
        /// throws.
        /// </summary>
        public static bool TryFromBundle(JsonBundle bundle, out ConsentDecision consentDecision)
        {
            consentDecision = null;

            if (bundle.TryGet("consentType", out string typeStr) && TryParseConsentType(typeStr, out ConsentType type))
            {
                if (bundle.TryGet("identifier", out string ident))
                {
                    consentDecision = new ConsentDecision(type, ident);
                    return true;
                }
            }

            return false;
        }

        public static bool TryFromJson(string json,
            [NotNullWhen(true)]
            out ConsentDecision? consentDecision)
        {
            consentDecision = null;

            if (JsonBundle.TryDeserialize(json, out JsonBundle bundle))
            {
                return TryFromBundle(bundle, out consentDecision);
            }

            return false;
        }

        public bool Equals(ConsentDecision? other)
        {
            if (other is null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Both fields take part here and in GetHashCode, so equal decisions always share a
            // hash.
            return consentType == other.consentType &&
                   identifier == other.identifier;
        }

        public override bool Equals(object? obj)
        {
            if (obj is null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // The exact runtime type check keeps a subclass instance from equaling a base
            // instance.
            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((ConsentDecision)obj);
        }

        public override int GetHashCode()
        {
            return (consentType, identifier).GetHashCode();
        }

        public JsonBundle ToBundle()
        {
            return new JsonBundle
            {
                ["consentType"] = ConsentTypeToString(consentType),
                ["identifier"] = identifier
            };
        }

        public string ToJson()
        {
            return ToBundle().ToJson();
        }

        private static string ConsentTypeToString(ConsentType consentType)
        {
            switch (consentType)
            {
                case ConsentType.ExternalAction:
                    return "ExternalAction";
                default:
                    // Reached only by an integer cast to ConsentType outside its defined member,
                    // so ToBundle and ToJson can throw ArgumentException.
                    throw new ArgumentException(string.Format("Unknown {0}: {1}", nameof(ConsentType), consentType));
            }
        }

        private static bool TryParseConsentType(string? str, out ConsentType consentType)
        {
            // The out parameter must be assigned on the false path too; callers should ignore this
            // value when false is returned.
            consentType = ConsentType.ExternalAction;

            // This literal must match what ConsentTypeToString writes, or serialized decisions
            // will not parse back.
            if (str.EqualsOrdinal("ExternalAction"))
            {
                consentType = ConsentType.ExternalAction;
                return true;
            }

            return false;
        }
    }
}
