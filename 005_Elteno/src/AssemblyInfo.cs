using System.Reflection;
using System.Runtime.InteropServices;

// General Information about an assembly is controlled through the following 
// set of attributes. Change these attribute values to modify the information
// associated with an assembly.
[assembly: AssemblyTitle("MelbeNo Netezza Adapter Interface")]
[assembly: AssemblyDescription("")]
[assembly: AssemblyConfiguration("")]
[assembly: AssemblyCompany("TIBCO Software Inc.")]
[assembly: AssemblyProduct("MelbeNo Netezza Adapter")]
[assembly: AssemblyCopyright("Copyright © TIBCO Software Inc. 2021. All rights reserved.")]
[assembly: AssemblyTrademark("TIBCO, Elteno, and MelbeNo are either registered trademarks or trademarks of TIBCO Software Inc. in the United States and/or other countries.")]
[assembly: AssemblyCulture("")]
[assembly: ComVisible(false)]
[assembly: AssemblyVersion("62.2.19313.5940")]
