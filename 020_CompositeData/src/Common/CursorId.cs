using System;


namespace Composite.Data.Common
{
    /// <remarks>
    /// Protocol utility class. Represents a well-formed cursor identifier.
    /// </remarks>
    sealed class CursorId
    {
        private readonly String id;

        /// <summary>
        /// Keeps the string as given; nothing here checks its format or rejects null.
        /// </summary>
        public CursorId(String id)
        {
            this.id = id;
        }


        public String getId()
        {
            return id;
        }
    }
}
