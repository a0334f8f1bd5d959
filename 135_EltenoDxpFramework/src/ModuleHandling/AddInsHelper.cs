/*
 * Builds an add-in registry from the client modules. A module contributes when the server's load
 * limit is null or contains its Id, and it then adds one AddIn per extension, named by the
 * extension's full type name. Other modules add nothing and are only logged at Info level with
 * their folder path.
 */
using log4net;
using System.Collections.Generic;
using Elteno.Dxp.Framework.AddIn.Registry;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Xml;

namespace Elteno.Dxp.Framework.ModuleHandling
{
    internal static class AddInsHelper
    {
        private static ILog logger = LogManager.GetLogger(typeof(AddInsHelper));

        public static AddInRegistry CreateAddInsDocument(ClientModuleCollection modules, ModuleInfoCollection moduleLoadLimit)
        {
            List<AddIn.Registry.AddIn> addIns = new List<AddIn.Registry.AddIn>();
            foreach (ClientModule module in modules)
            {
                if (moduleLoadLimit == null || moduleLoadLimit.Contains(module.Id))
                {
                    foreach (ExtensionReference extension in module.Extensions)
                    {
                        addIns.Add(new AddIn.Registry.AddIn(extension.FullTypeName));
                    }
                    // This skips the logging below, so only modules outside the limit are logged.
                    continue;
                }
                if (logger.IsInfoEnabled)
                {
                    logger.Info("Skipping add-ins in folder '" + module.FolderPath + "' since the module is not in current configuration specified by the server.");
                }
            }
            return new AddInRegistry { AddIn = addIns.ToArray() };
        }
    }
}
