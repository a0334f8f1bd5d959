/*
 * Holds the library, information model and preference managers given to the constructor and
 * exposes them through read-only properties. It also holds one library entry that callers can read
 * and replace freely. The arguments are stored as given, without null checks.
 */
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Framework.Preferences;
using InformationModelManager = Elteno.Dxp.Data.InformationModel.InternalInformationModelManager;


namespace Elteno.Dxp.Data.Import
{
	internal class InformationLinkPromptModel
	{
        private readonly InternalLibraryManager libraryManager;
        /// <summary>
        /// The type comes from the alias declared above, so this is the internal information model
        /// manager.
        /// </summary>
        private readonly InformationModelManager informationModelManager;
        private readonly PreferenceManager preferenceManager;


        /// <summary>
        /// Stays null until a caller assigns InformationLink, because the constructor never sets
        /// it.
        /// </summary>
        private LibraryEntry informationLink;


        public InformationLinkPromptModel(InternalLibraryManager libraryManager, InformationModelManager internalInformationModelManager, PreferenceManager preferenceManager)
        {
            this.libraryManager = libraryManager;
            informationModelManager = internalInformationModelManager;
            this.preferenceManager = preferenceManager;
        }


        public LibraryEntry InformationLink
        {
            get { return informationLink; }
            set { informationLink = value; }
        }


		public InternalLibraryManager LibraryManager
		{
			get { return libraryManager; }
		}


        public InformationModelManager InformationModelManager
        {
            get { return informationModelManager; }
        }


		public PreferenceManager PreferenceManager
		{
			get { return preferenceManager; }
		}
	}
}
