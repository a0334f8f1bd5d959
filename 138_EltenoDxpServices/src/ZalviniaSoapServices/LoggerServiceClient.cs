namespace Elteno.Dxp.Services.ZalviniaSoapServices
{
    /// <summary>The WCF client of the LoggerService: each operation as a method taking and returning its parts.</summary>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    internal partial class LoggerServiceClient : System.ServiceModel.ClientBase<LoggerService>, LoggerService
    {
        public LoggerServiceClient()
        {
        }

        public LoggerServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) :
                base(binding, remoteAddress)
        {
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        logResponse LoggerService.log(LogRequest request) {
            return base.Channel.log(request);
        }


        public void log(System.DateTime originalTime, string originatingIP, string category, string action, bool success, string id1, string id2, string[] args) {
            LogRequest inValue = new LogRequest();
            inValue.@originalTime = originalTime;
            inValue.@originatingIP = originatingIP;
            inValue.@category = category;
            inValue.@action = action;
            inValue.@success = success;
            inValue.@id1 = id1;
            inValue.@id2 = id2;
            inValue.@args = args;
            logResponse retVal = ((LoggerService)(this)).log(inValue);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<logResponse> LoggerService.logAsync(LogRequest request) {
            return base.Channel.logAsync(request);
        }
    }
}
