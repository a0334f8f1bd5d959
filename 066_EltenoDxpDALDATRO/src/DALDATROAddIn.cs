/*
 * Registers a global DALDATROManager service whose implementation gets the "engine" folder beside
 * this assembly, and stops startup with an exception when that folder is missing.
 */
using System;
using System.IO;
using System.Reflection;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Extension;
using TIBCO.DALDATRO;

namespace Elteno.Dxp.DALDATRO
{
    public sealed class DALDATROAddIn : AddIn
    {
        protected override void RegisterGlobalServices(AddIn.ServiceRegistrar registrar)
        {
            var assemblyPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            string enginePath = Path.Combine(assemblyPath, "engine");
            // A missing folder throws here, so no manager is registered with a nonexistent path.
            if (!Directory.Exists(enginePath))
            {
                throw new Exception("DALDATRO installation not found");
            }
            registrar.Register<DALDATROManager>(new DALDATROManagerImpl(enginePath));
        }
    }
}
