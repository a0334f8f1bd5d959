/*
 * Exposes methods marked with ServiceNodeMethodAttribute to client script. During content
 * initialization it emits a JavaScript proxy object named proxyName, with one function per method;
 * each function sends this node's Id and the method name through Ajax.enqueueRequest.
 * ApplyActionCore then receives that callback and invokes the method with the same name by
 * reflection. The eligible method names are computed once for each concrete type and cached in a
 * static dictionary that all instances share under a lock.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Web.Forms
{
    /// <summary>
    ///     Service node is a special node that exposes JavaScript accessible service methods.
    /// </summary>
    internal abstract class ServiceNode : WebControlBase
    {
        /// <summary>
        /// Marks a method as callable through the proxy. A marked method is accepted only if it has
        /// no parameters or a single string parameter.
        /// </summary>
        [AttributeUsage(AttributeTargets.Method)]
        [DoNotUseOutsideAssembly]
        internal sealed class ServiceNodeMethodAttribute : Attribute
        {
        }

        /// <summary>
        /// The cache is keyed by runtime type and shared by all instances, so reads and writes
        /// happen inside a lock on the dictionary.
        /// </summary>
        private static readonly Dictionary<Type, HashSet<string>> serviceNodeMethods =
            new Dictionary<Type, HashSet<string>>();

        private const BindingFlags ServiceMethodFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        private readonly string proxyName;

        protected ServiceNode(string proxyName)
        {
            this.proxyName = proxyName;
        }

        protected override bool IsScriptNode
        {
            get { return true; }
        }

        protected override bool ApplyActionCore(string callbackIdentifier, string arguments)
        {
            Type type = GetType();
            // Only an identifier that exactly matches a registered method name is invoked here;
            // any other identifier goes to the base class.
            if (GetTypeServiceMethods(type).Contains(callbackIdentifier))
            {
                MethodInfo mi = type.GetMethod(callbackIdentifier, ServiceMethodFlags);
                // A method with no parameters is called with no arguments, and a single-string
                // method receives the raw arguments string unchanged.
                var args = mi.GetParameters().Length == 0
                    ? Array.Empty<object>()
                    : new object[] {arguments};
                mi.Invoke(this, args);
                return true;
            }
            return base.ApplyActionCore(callbackIdentifier, arguments);
        }

        protected override void GetContentInitializationScripts(ScriptChanges scripts)
        {
            base.GetContentInitializationScripts(scripts);
            scripts.Add(new ScriptChange(BuildProxy()));
        }

        private static HashSet<string> GetTypeServiceMethods(Type serviceNodeType)
        {
            lock (serviceNodeMethods)
            {
                HashSet<string> methods;
                if (serviceNodeMethods.TryGetValue(serviceNodeType, out methods))
                {
                    return methods;
                }

                methods = new HashSet<string>();
                foreach (MethodInfo mi in serviceNodeType.GetMethods(ServiceMethodFlags))
                {
                    string methodName = mi.Name;
                    
                    //service node methods take no arguments or a single string argument
                    if (mi.GetCustomAttributes(typeof(ServiceNodeMethodAttribute), true).Length > 0)
                    {
                        var parameterInfos = mi.GetParameters();
                        // A marked method with more than one parameter, or with a single parameter
                        // that is not a string, is skipped silently and gets no proxy function.
                        if (parameterInfos.Length > 1 ||
                            (parameterInfos.Length == 1 && parameterInfos[0].ParameterType != typeof(string)))
                        {
                            continue;
                        }
                        methods.Add(methodName);
                    }
                }
                serviceNodeMethods[serviceNodeType] = methods;
                return methods;
            }
        }

        /// <summary>
        /// With proxyName "svc", method "Save" and Id "n1", the output contains svc.Save =
        /// function(args){...Ajax.enqueueRequest('n1', 'Save', ...)}. A falsy args becomes '', and
        /// an args that is not a string is passed through JSON.stringify. The object is also
        /// assigned to window.svc.
        /// </summary>
        private string BuildProxy()
        {
            HashSet<string> methodNames = GetTypeServiceMethods(GetType());
            var sb = new StringBuilder();
            sb.AppendFormat("var {0} = {{}};", proxyName);
            foreach (string methodName in methodNames)
            {
                sb.AppendFormat(CultureInfo.InvariantCulture,
                    "{0}.{1} = function(args) {{ if(!args) args = ''; Ajax.enqueueRequest('{2}', '{3}', (typeof args == 'string') ? args : JSON.stringify(args)); }};",
                    proxyName,
                    methodName, Id, methodName);
            }
            sb.AppendFormat("window.{0} = {0};", proxyName);
            return sb.ToString();
        }
    }
}
