using System;

using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.Preferences
{
	/// <summary>
	/// Identifies a preference object. The PreferenceObjectId is made up of a class name and an object name.
	/// </summary>
	/// <version version="1.0">Initial version</version>
	[Serializable]
	[PersistenceVersion(1, 0)]
	[ApiVersion("2.0")]
    public sealed class PreferenceObjectIdentifier
	{       
        /// <summary>
        /// No validation is done, so class name and name may be null or empty.
        /// </summary>
        private readonly string name;
        private readonly string className;

        /// <summary>
		/// Gets the uniqueness name of a preference object class. This name will be used to identify 
		/// clients that subscribes for the same kind of preferences.
		/// </summary>
		[ApiVersion("2.0")]
		public string ClassName { 
			get { 
				return this.className ; } 
		}

		/// <summary>
		/// Gets the name of the preference object  This name together with <see cref="ClassName"/> will construct a new preference object id. This
		/// id must uniquely identify a preference object among all preference objects.
		/// </summary>
		[ApiVersion("2.0")]
		public string Name {
			[ApiVersion("2.0")]
			get { 
				return this.name; 
			} 
		} 

		/// <summary>
		/// Initializes a new instance of <see cref="PreferenceObjectIdentifier" />.
		/// </summary>
		/// <param name="className">Name of the preference object class.</param>
		/// <param name="name">Name of the preferene object.</param>
		[ApiVersion("2.0")]
		public PreferenceObjectIdentifier(string className, string name)
		{
			this.className = className;
			this.name = name;
		}       
	}
}
