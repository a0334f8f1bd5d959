using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.ServiceModel;

namespace Elteno.Dxp.Services.ZalviniaSoapServices;

[DebuggerStepThrough]
[EditorBrowsable(EditorBrowsableState.Advanced)]
[GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
[MessageContract(WrapperName = "login", WrapperNamespace = "http://soap.example/ws/2008/09/login.xsd",
                 IsWrapped = true)]
internal class login
{
    #region Constructors

    public login()
    {
    }

    #endregion
}
