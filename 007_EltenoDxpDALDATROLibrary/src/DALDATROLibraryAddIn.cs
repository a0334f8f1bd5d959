using System;
using System.Collections.Generic;
using System.IO;
using Elteno.Dxp.Application.Extension;
using TIBCO.DALDATRO;

namespace Elteno.Dxp.DALDATRO.Library
{
   /// <summary>
   /// Add-in that appends the bundled R library folders to the DALDATRO library path.
   /// </summary>
   public sealed class DALDATROLibraryAddIn : AddIn
    {
        /// <summary>
        /// Runs once the global services exist, so the modules service and the DALDATRO manager can be
        /// resolved here.
        /// </summary>
        protected override void OnGlobalServicesRegistered(ServiceProvider serviceProvider)
        {
            base.OnGlobalServicesRegistered(serviceProvider);
            List<string> directories = new List<string>();
            Elteno.Dxp.Framework.ApplicationModel.ModulesService modulesService = serviceProvider.GetService<Elteno.Dxp.Framework.ApplicationModel.ModulesService>();
            foreach (Elteno.Dxp.Framework.ModuleHandling.ResourceIdentifier ri in modulesService.GetAvailablePublicResourceNames())
            {
                // Only public resources whose name begins with "DALDATROLibrary" count; others are
                // ignored.
                if(ri.Name.StartsWith("DALDATROLibrary"))
                {
                    String path = modulesService.GetResourcePath(ri.Name);
                    // Resources without a folder on disk are skipped, so the path only receives
                    // existing directories.
                    if(Directory.Exists(path))
                    {
                        directories.Add(path);
                    }
                }
            }
            DALDATROManager daldatroManager = (DALDATROManager)serviceProvider.GetService(typeof(DALDATROManager));
            if (daldatroManager == null)
            {
                throw new Exception("DALDATRO installation not found");
            }
            String currentLibraryPath = daldatroManager.LibraryPath;
            String librariesToApped = String.Join(";", directories);
            // With no existing path the joined list is used alone, avoiding a leading ";".
            if(currentLibraryPath.Equals(""))
            {
                daldatroManager.LibraryPath = librariesToApped;
                return;
            }
            // Existing entries come first and are kept; bundled folders follow, separated by ";".
            daldatroManager.LibraryPath = currentLibraryPath + ";" + librariesToApped;
        }
    }
}
