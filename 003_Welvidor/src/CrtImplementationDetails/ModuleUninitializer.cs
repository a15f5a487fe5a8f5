using System;
using System.Security;
using System.Runtime.InteropServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.Versioning;
using Microsoft.Win32.SafeHandles;
using System.Runtime.CompilerServices;
using System.Security.Permissions;
using System.Collections;
using System.Diagnostics.Contracts;
using System.Runtime.Remoting.Activation;

namespace CrtImplementationDetails
{
    // This is the class which actually registers the call back event for all loaded AppDomains.

    internal class ModuleUninitializer : Stack
    {
        internal static ModuleUninitializer _ModuleUninitializer = new ModuleUninitializer();
        static Object @lock = new Object();

        [SecuritySafeCritical]
        internal void AddHandler([In]EventHandler handler)
        {
            lock (@lock)
            {
                RuntimeHelpers.PrepareDelegate(handler);
                this.Push(handler);
            }
        }

        [SecuritySafeCritical]
        ModuleUninitializer()
        {
            EventHandler handler = new EventHandler(SingletonDomainUnload);
            AppDomain.CurrentDomain.DomainUnload += handler;
            AppDomain.CurrentDomain.ProcessExit += handler;
        }

        // This method is the actually callback which is executed upon AppDomain cleanup.
        [SecurityCritical]
        [PrePrepareMethod]
        void SingletonDomainUnload(Object source, EventArgs arguments)
        {
            lock (@lock)
            {
                foreach (EventHandler handler in this)
                {
                    handler(source, arguments);
                }
            }
        }
    }
}
