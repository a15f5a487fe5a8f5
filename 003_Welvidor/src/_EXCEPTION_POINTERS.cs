using System.Security;
using System.Runtime.InteropServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.Versioning;

using Microsoft.Win32;
using Microsoft.Win32.SafeHandles;

using System.Diagnostics.Contracts;
using System.Runtime.Remoting.Activation;

[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=16)]
[System.Runtime.CompilerServices.NativeCppClass]
unsafe struct _EXCEPTION_POINTERS
{
}
