using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Elteno.Dxp.Application.Extension;

#region Visual Studio specific types

// Setting ComVisible to false makes the types in this assembly not visible to 
// COM components.  If you need to access a type in this assembly from 
// COM, set the ComVisible attribute to true on that type.
[assembly: ComVisible(false)]

// The following GUID is for the ID of the typelib if this project is exposed to COM
[assembly: Guid("c8d99239-8ed8-46fb-8c55-f7ba4cd15770")]

#endregion
