using System.Diagnostics.Contracts;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Runtime.Remoting.Activation;
using System.Runtime.Versioning;
using System.Security;
using System.Security.Policy;
using System.Security.Principal;
using System.Security.Permissions;

[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=4)]
[System.Runtime.CompilerServices.NativeCppClass]
unsafe struct HDC__
{
}

[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=4)]
[System.Runtime.CompilerServices.NativeCppClass]
unsafe struct HINSTANCE__
{
}
