using System.Runtime.ConstrainedExecution;
using System.Runtime.Versioning;
using System.Security;
using System.Security.Policy;
using System.Security.Permissions;
using System.Runtime.InteropServices;

using Microsoft.Win32.SafeHandles;
using System.Runtime.CompilerServices;

[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=8)]
[System.Runtime.CompilerServices.NativeCppClass]
unsafe struct IUnknown
{
}

[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=16)]
[System.Runtime.CompilerServices.UnsafeValueType]
[System.Runtime.CompilerServices.NativeCppClass]
unsafe struct _GUID
{
}

[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=8)]
[System.Runtime.CompilerServices.NativeCppClass]
unsafe struct ICorRuntimeHost
{
}

[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=8)]
[System.Runtime.CompilerServices.NativeCppClass]
unsafe struct ICLRRuntimeHost
{
}
