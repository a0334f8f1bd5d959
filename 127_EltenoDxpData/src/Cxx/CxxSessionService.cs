/*
 * Creates a CxxSession that is also a disposable service, built with a metadata storage factory,
 * the temp and dump directories and a process memory limit.
 */
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Framework.Services;

namespace Elteno.Dxp.Data.Cxx
{
    internal sealed class CxxSessionService : CxxSession, IDisposableService
    {
        private CxxSessionService() : base(session => MetadataStorage.Create(session), ProductConstants.TempDirectory, ProductConstants.GetDumpDirectory(),
            (long)DataBlockStorage.ReadEnvironmentVariablesAndGetMaxProcessMemorySize()
        )
        {
        }

        internal static CxxSession StartSession(RegisteredDataPropertyRegister propertyRegistry)
        {
            var session = new CxxSessionService();
            // Registers default data type metadata on the session before it is returned, so
            // callers receive it ready to use.
            DataType.InitializeDefaultMetadata(session, propertyRegistry);
            return session;
        }
    }
}
