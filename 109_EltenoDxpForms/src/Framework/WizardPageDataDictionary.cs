using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Elteno.Dxp.Forms.Framework
{
    /// <summary>
    /// Dictionary that is sent between pagers in the DXP's wizards.
    /// </summary>
    [Serializable]
    internal class WizardPageDataDictionary : Dictionary<String, Object>
    {
        /// <summary>
        /// Dictionary index where we store a Boolean stating whether to continue to the next page of not.
        /// </summary>
        public const String Continue = "Continue";

        /// <summary>
        /// Dictionary index where we store a Boolean stating whether the page is modified or not.
        /// </summary>
        public const String IsModified = "IsModified";

        /// <summary>
        /// Will initialize the WizardPageDataDictionary with true for Continue as 1:st parameter.
        /// </summary>
        public WizardPageDataDictionary()
        {
            // Every constructor adds Continue, so WizardBase casts the key without checking.
            // Adding it again with Add throws on the duplicate key, so use the indexer or
            // ShallContinue.
            Add(Continue, true);
        }

        /// <summary>
        /// Will initialize the WizardPageDataDictionary with continue as 1:st parameter.
        /// </summary>
        /// <param name="continueToNext">Whether to continue to the next page or not.</param>
        public WizardPageDataDictionary(Boolean continueToNext)
        {
            Add(Continue, continueToNext);
        }

        /// <summary>
        /// Not intended for public use.
        /// </summary>
        protected WizardPageDataDictionary(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        /// <summary>
        /// Helper method for simplifying the handling of the Continue boolean.
        /// </summary>
        public Boolean ShallContinue
        {
            get
            {
                // Throws when the key is missing, as in WizardBase.Result after Finish. It also
                // throws when the stored value is not a Boolean.
                return (Boolean) this[Continue];
            }
            set
            {
                this[Continue] = value;
            }
        }
    }
}
