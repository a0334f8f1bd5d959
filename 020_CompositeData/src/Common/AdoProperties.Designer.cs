namespace Composite.Data.Common {
    using System;
    
    #nullable disable

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class AdoProperties {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal AdoProperties() {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Composite.Data.CompositeClient.Common.AdoProperties", typeof(AdoProperties).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Wrong number of arguments..
        /// </summary>
        internal static string _1900101 {
            get {
                return ResourceManager.GetString("1900101", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Specified CommandTimeout parameter is negative..
        /// </summary>
        internal static string _1900102 {
            get {
                return ResourceManager.GetString("1900102", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Attempt to use closed connection..
        /// </summary>
        internal static string _1900103 {
            get {
                return ResourceManager.GetString("1900103", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar {0}.
        /// </summary>
        internal static string _1900104 {
            get {
                return ResourceManager.GetString("1900104", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Remote error occurred..
        /// </summary>
        internal static string _1900105 {
            get {
                return ResourceManager.GetString("1900105", resourceCulture);
            }
        }
        
        internal static string _1900106 {
            get {
                return ResourceManager.GetString("1900106", resourceCulture);
            }
        }
        
        internal static string _1900107 {
            get {
                return ResourceManager.GetString("1900107", resourceCulture);
            }
        }
        
        internal static string _1900108 {
            get {
                return ResourceManager.GetString("1900108", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Failed to read response from the server..
        /// </summary>
        internal static string _1900109 {
            get {
                return ResourceManager.GetString("1900109", resourceCulture);
            }
        }
        
        internal static string _1900110 {
            get {
                return ResourceManager.GetString("1900110", resourceCulture);
            }
        }
        
        internal static string _1900111 {
            get {
                return ResourceManager.GetString("1900111", resourceCulture);
            }
        }
        
        internal static string _1900112 {
            get {
                return ResourceManager.GetString("1900112", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Transaction already bound to another connection..
        /// </summary>
        internal static string _1900113 {
            get {
                return ResourceManager.GetString("1900113", resourceCulture);
            }
        }
        
        internal static string _1900114 {
            get {
                return ResourceManager.GetString("1900114", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Fatal error occurred on server side. Driver connection is closed..
        /// </summary>
        internal static string _1900115 {
            get {
                return ResourceManager.GetString("1900115", resourceCulture);
            }
        }
        
        internal static string _1900116 {
            get {
                return ResourceManager.GetString("1900116", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Authentication failed..
        /// </summary>
        internal static string _1900118 {
            get {
                return ResourceManager.GetString("1900118", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No parser associated with SubString..
        /// </summary>
        internal static string _1902501 {
            get {
                return ResourceManager.GetString("1902501", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to String offset is out of bounds: &apos;{0}&apos;, offset = {1}, length = {2}..
        /// </summary>
        internal static string _1902502 {
            get {
                return ResourceManager.GetString("1902502", resourceCulture);
            }
        }

        internal static string _1902503 {
            get {
                return ResourceManager.GetString("1902503", resourceCulture);
            }
        }

        internal static string _1902504 {
            get {
                return ResourceManager.GetString("1902504", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to String length is out of bounds: &apos;{0}&apos;, offset = {1}, length = {2}..
        /// </summary>
        internal static string _1902505 {
            get {
                return ResourceManager.GetString("1902505", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Specified StringBuilder&apos;s length is no longer valid..
        /// </summary>
        internal static string _1902506 {
            get {
                return ResourceManager.GetString("1902506", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to SubString is not associated with any StringBuilder..
        /// </summary>
        internal static string _1902507 {
            get {
                return ResourceManager.GetString("1902507", resourceCulture);
            }
        }
        
        internal static string _1902508 {
            get {
                return ResourceManager.GetString("1902508", resourceCulture);
            }
        }
        
        internal static string _1902509 {
            get {
                return ResourceManager.GetString("1902509", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Specified DataTable is not associated with any connection..
        /// </summary>
        internal static string _1902510 {
            get {
                return ResourceManager.GetString("1902510", resourceCulture);
            }
        }
        
        internal static string _1902511 {
            get {
                return ResourceManager.GetString("1902511", resourceCulture);
            }
        }
        
        internal static string _1902512 {
            get {
                return ResourceManager.GetString("1902512", resourceCulture);
            }
        }
        
        internal static string _1902513 {
            get {
                return ResourceManager.GetString("1902513", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No row associated with SubString..
        /// </summary>
        internal static string _1902514 {
            get {
                return ResourceManager.GetString("1902514", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Specified table does not contain any information about column &apos;{0}&apos;..
        /// </summary>
        internal static string _1902515 {
            get {
                return ResourceManager.GetString("1902515", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No column associated with SubString..
        /// </summary>
        internal static string _1902516 {
            get {
                return ResourceManager.GetString("1902516", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Specified SubString is not associated with any data row..
        /// </summary>
        internal static string _1902517 {
            get {
                return ResourceManager.GetString("1902517", resourceCulture);
            }
        }

        internal static string _1902518 {
            get {
                return ResourceManager.GetString("1902518", resourceCulture);
            }
        }

        internal static string _1902519 {
            get {
                return ResourceManager.GetString("1902519", resourceCulture);
            }
        }

        internal static string _1902520 {
            get {
                return ResourceManager.GetString("1902520", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Invalid SubString writer..
        /// </summary>
        internal static string _1902521 {
            get {
                return ResourceManager.GetString("1902521", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to String offset is out of bounds: &apos;{0}&apos;, offset = {1}, length = {2}..
        /// </summary>
        internal static string _1902522 {
            get {
                return ResourceManager.GetString("1902522", resourceCulture);
            }
        }
        
        internal static string _1903501 {
            get {
                return ResourceManager.GetString("1903501", resourceCulture);
            }
        }
        
        internal static string _1903502 {
            get {
                return ResourceManager.GetString("1903502", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Only numerical columns are bound..
        /// </summary>
        internal static string _1903503 {
            get {
                return ResourceManager.GetString("1903503", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to ActiveRow in MSBufferBitsAgrregator is uninitialized..
        /// </summary>
        internal static string _1903504 {
            get {
                return ResourceManager.GetString("1903504", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Specified column has an invalid match type..
        /// </summary>
        internal static string _1903505 {
            get {
                return ResourceManager.GetString("1903505", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Specified index is out of bounds..
        /// </summary>
        internal static string _1903506 {
            get {
                return ResourceManager.GetString("1903506", resourceCulture);
            }
        }
        
        internal static string _1903507 {
            get {
                return ResourceManager.GetString("1903507", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Operation not allowed in internal state: {0}..
        /// </summary>
        internal static string _1903508 {
            get {
                return ResourceManager.GetString("1903508", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Nothing interpreted as match..
        /// </summary>
        internal static string _1903509 {
            get {
                return ResourceManager.GetString("1903509", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Invalid option..
        /// </summary>
        internal static string _1903510 {
            get {
                return ResourceManager.GetString("1903510", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Specified SubString has invalid offset..
        /// </summary>
        internal static string _1905501 {
            get {
                return ResourceManager.GetString("1905501", resourceCulture);
            }
        }

        internal static string _1906507 {
            get {
                return ResourceManager.GetString("1906507", resourceCulture);
            }
        }
        
        internal static string _1906510 {
            get {
                return ResourceManager.GetString("1906510", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Invalid script: &apos;EXIT&apos; directive should be preceded by at least one command..
        /// </summary>
        internal static string _1908501 {
            get {
                return ResourceManager.GetString("1908501", resourceCulture);
            }
        }
        
        internal static string _1908502 {
            get {
                return ResourceManager.GetString("1908502", resourceCulture);
            }
        }
        
        internal static string _1908503 {
            get {
                return ResourceManager.GetString("1908503", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Batch execution aborted..
        /// </summary>
        internal static string _1908504 {
            get {
                return ResourceManager.GetString("1908504", resourceCulture);
            }
        }
        
        internal static string _1908505 {
            get {
                return ResourceManager.GetString("1908505", resourceCulture);
            }
        }
        
        internal static string _1908506 {
            get {
                return ResourceManager.GetString("1908506", resourceCulture);
            }
        }
        
        internal static string _1908507 {
            get {
                return ResourceManager.GetString("1908507", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Invalid script: double quote is missed..
        /// </summary>
        internal static string _1908512 {
            get {
                return ResourceManager.GetString("1908512", resourceCulture);
            }
        }

        internal static string _1908518 {
            get {
                return ResourceManager.GetString("1908518", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Invalid script: closing comment is missed..
        /// </summary>
        internal static string _1908519 {
            get {
                return ResourceManager.GetString("1908519", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Invalid script: escape charater is missed..
        /// </summary>
        internal static string _1908520 {
            get {
                return ResourceManager.GetString("1908520", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Please reset specified parameters of MSBatchProcessorContext..
        /// </summary>
        internal static string _1908521 {
            get {
                return ResourceManager.GetString("1908521", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Command execution was interrupted..
        /// </summary>
        internal static string _1908522 {
            get {
                return ResourceManager.GetString("1908522", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Batch execution has failed due to I/O error..
        /// </summary>
        internal static string _1908523 {
            get {
                return ResourceManager.GetString("1908523", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Invalid script: name of variable to replace is missed..
        /// </summary>
        internal static string _1908524 {
            get {
                return ResourceManager.GetString("1908524", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Error received in SQL response stream..
        /// </summary>
        internal static string _1908525 {
            get {
                return ResourceManager.GetString("1908525", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to An unexpected server response was received during batch execution process..
        /// </summary>
        internal static string _1908526 {
            get {
                return ResourceManager.GetString("1908526", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Error received in SQL response stream.  Processing of some data streams may be skipped..
        /// </summary>
        internal static string _1908527 {
            get {
                return ResourceManager.GetString("1908527", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Badly formatted ERROR message received..
        /// </summary>
        internal static string _1908528 {
            get {
                return ResourceManager.GetString("1908528", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Badly formatted INFO_MSG received..
        /// </summary>
        internal static string _1908529 {
            get {
                return ResourceManager.GetString("1908529", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Space encountered while command is expected..
        /// </summary>
        internal static string _1908530 {
            get {
                return ResourceManager.GetString("1908530", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Effective block is invalid: {0}..
        /// </summary>
        internal static string _1908531 {
            get {
                return ResourceManager.GetString("1908531", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Wsizes of batch effective block and after-block strings are not equal..
        /// </summary>
        internal static string _1908532 {
            get {
                return ResourceManager.GetString("1908532", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to MSBatchProcessorContext is in invalid state..
        /// </summary>
        internal static string _1908533 {
            get {
                return ResourceManager.GetString("1908533", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No open driver connection..
        /// </summary>
        internal static string _1911001 {
            get {
                return ResourceManager.GetString("1911001", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Driver connection is busy. Only single batch is allowed for simultaneous execution..
        /// </summary>
        internal static string _1911002 {
            get {
                return ResourceManager.GetString("1911002", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No current batch..
        /// </summary>
        internal static string _1911003 {
            get {
                return ResourceManager.GetString("1911003", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Specified session does not exist..
        /// </summary>
        internal static string _1911004 {
            get {
                return ResourceManager.GetString("1911004", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Positive session is not yet available. Secondary session is being used for this query..
        /// </summary>
        internal static string _1911005 {
            get {
                return ResourceManager.GetString("1911005", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Execution terminated..
        /// </summary>
        internal static string _1911006 {
            get {
                return ResourceManager.GetString("1911006", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Not enough message parameters..
        /// </summary>
        internal static string _1911007 {
            get {
                return ResourceManager.GetString("1911007", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Parameters are not initialized..
        /// </summary>
        internal static string _1938001 {
            get {
                return ResourceManager.GetString("1938001", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Specified parameter type is not supported..
        /// </summary>
        internal static string _1938002 {
            get {
                return ResourceManager.GetString("1938002", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Wrong parameter type..
        /// </summary>
        internal static string _1938003 {
            get {
                return ResourceManager.GetString("1938003", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Missed optional parameter..
        /// </summary>
        internal static string _1938004 {
            get {
                return ResourceManager.GetString("1938004", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Specified parameter is out of bounds..
        /// </summary>
        internal static string _1938005 {
            get {
                return ResourceManager.GetString("1938005", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Specified parameter type is unknown..
        /// </summary>
        internal static string _1938006 {
            get {
                return ResourceManager.GetString("1938006", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Negative number of parameters..
        /// </summary>
        internal static string _1938007 {
            get {
                return ResourceManager.GetString("1938007", resourceCulture);
            }
        }
        
        internal static string _1938008 {
            get {
                return ResourceManager.GetString("1938008", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Cursor with specified id does not exist..
        /// </summary>
        internal static string _1942001 {
            get {
                return ResourceManager.GetString("1942001", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Next result not available..
        /// </summary>
        internal static string _1945001 {
            get {
                return ResourceManager.GetString("1945001", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unsupported value type..
        /// </summary>
        internal static string _1945002 {
            get {
                return ResourceManager.GetString("1945002", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Wrong value type..
        /// </summary>
        internal static string _1945003 {
            get {
                return ResourceManager.GetString("1945003", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to At least one column of the table is read-only..
        /// </summary>
        internal static string _1947001 {
            get {
                return ResourceManager.GetString("1947001", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Argument is of a wrong type. Expected &apos;{0}&apos;, actual &apos;{1}&apos;..
        /// </summary>
        internal static string _1947002 {
            get {
                return ResourceManager.GetString("1947002", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Invalid cursor state..
        /// </summary>
        internal static string _1947003 {
            get {
                return ResourceManager.GetString("1947003", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Specified count of parameters does not correspond to SQL statement..
        /// </summary>
        internal static string _1947004 {
            get {
                return ResourceManager.GetString("1947004", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Wrong result set. Unsigned counts are not supported..
        /// </summary>
        internal static string _1947005 {
            get {
                return ResourceManager.GetString("1947005", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Wrong result set..
        /// </summary>
        internal static string _1947006 {
            get {
                return ResourceManager.GetString("1947006", resourceCulture);
            }
        }
    }
}
