namespace Elteno.Dxp.Services.ZalviniaSoapServices
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1"), System.Diagnostics.DebuggerStepThroughAttribute(), System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced), System.ServiceModel.MessageContractAttribute(WrapperName="loadModified", WrapperNamespace="http://analytics.example/ws/2008/12/library.xsd", IsWrapped=true)]
    internal partial class loadModified
    {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://analytics.example/ws/2008/12/library.xsd", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute("items", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string[] items;
        
        public loadModified()
        {
        }
        
        public loadModified(string[] items)
        {
            this.items = items;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1"), System.Diagnostics.DebuggerStepThroughAttribute(), System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced), System.ServiceModel.MessageContractAttribute(WrapperName="loadModifiedResponse", WrapperNamespace="http://analytics.example/ws/2008/12/library.xsd", IsWrapped=true)]
    internal partial class loadModifiedResponse
    {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://analytics.example/ws/2008/12/library.xsd", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute("return", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public GuidDateKeyValuePair[] @return;
        
        public loadModifiedResponse()
        {
        }
        
        public loadModifiedResponse(GuidDateKeyValuePair[] @return)
        {
            this.@return = @return;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1"), System.Diagnostics.DebuggerStepThroughAttribute(), System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="endLoadContent", WrapperNamespace="http://analytics.example/ws/2008/12/library.xsd", IsWrapped=true)]
    internal partial class endLoadContent
    {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://analytics.example/ws/2008/12/library.xsd", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string jobId;
        
        public endLoadContent()
        {
        }
        
        public endLoadContent(string jobId)
        {
            this.jobId = jobId;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1"), System.Diagnostics.DebuggerStepThroughAttribute(), System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="endLoadContentResponse", WrapperNamespace="http://analytics.example/ws/2008/12/library.xsd", IsWrapped=true)]
    internal partial class endLoadContentResponse
    {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://analytics.example/ws/2008/12/library.xsd", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string @return;
        
        public endLoadContentResponse()
        {
        }
        
        public endLoadContentResponse(string @return)
        {
            this.@return = @return;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1"), System.Diagnostics.DebuggerStepThroughAttribute(), System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never), System.Xml.Serialization.XmlTypeAttribute(Namespace="http://analytics.example/ws/2008/12/library.xsd"), Elteno.Dxp.Internal.EltenoInternal()]
    public partial class VisibleTypesKeyValuePair
    {
        
        private string keyField;
        
        private ItemType[] valueField;

        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=0), System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public string key
        {
            get
            {
                return this.keyField;
            }
            set
            {
                this.keyField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("value", Form=System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable=true, Order=1), System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public ItemType[] value
        {
            get
            {
                return this.valueField;
            }
            set
            {
                this.valueField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1"), System.Diagnostics.DebuggerStepThroughAttribute(), System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced), System.ServiceModel.MessageContractAttribute(WrapperName="loadVisibleTypes", WrapperNamespace="http://analytics.example/ws/2008/12/library.xsd", IsWrapped=true)]
    internal partial class loadVisibleTypes
    {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://analytics.example/ws/2008/12/library.xsd", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute("purposes", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string[] purposes;
        
        public loadVisibleTypes()
        {
        }
        
        public loadVisibleTypes(string[] purposes)
        {
            this.purposes = purposes;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1"), System.Diagnostics.DebuggerStepThroughAttribute(), System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="loadVisibleTypesResponse", WrapperNamespace="http://analytics.example/ws/2008/12/library.xsd", IsWrapped=true)]
    internal partial class loadVisibleTypesResponse
    {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://analytics.example/ws/2008/12/library.xsd", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute("return", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public VisibleTypesKeyValuePair[] @return;
        
        public loadVisibleTypesResponse()
        {
        }
        
        public loadVisibleTypesResponse(VisibleTypesKeyValuePair[] @return)
        {
            this.@return = @return;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1"), System.Diagnostics.DebuggerStepThroughAttribute(), System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="beginMoveItems", WrapperNamespace="http://analytics.example/ws/2008/12/library.xsd", IsWrapped=true)]
    internal partial class beginMoveItems
    {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://analytics.example/ws/2008/12/library.xsd", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute("items", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string[] items;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://analytics.example/ws/2008/12/library.xsd", Order=1)]
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string destination;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://analytics.example/ws/2008/12/library.xsd", Order=2)]
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public ConflictResolution conflictResolution;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://analytics.example/ws/2008/12/library.xsd", Order=3)]
        [System.Xml.Serialization.XmlElementAttribute("fields", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Fields[] fields;
        
        public beginMoveItems()
        {
        }
        
        public beginMoveItems(string[] items, string destination, ConflictResolution conflictResolution, Fields[] fields)
        {
            this.items = items;
            this.destination = destination;
            this.conflictResolution = conflictResolution;
            this.fields = fields;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1"), System.Diagnostics.DebuggerStepThroughAttribute(), System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="beginMoveItemsResponse", WrapperNamespace="http://analytics.example/ws/2008/12/library.xsd", IsWrapped=true)]
    internal partial class beginMoveItemsResponse
    {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://analytics.example/ws/2008/12/library.xsd", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string @return;
        
        public beginMoveItemsResponse()
        {
        }
        
        public beginMoveItemsResponse(string @return)
        {
            this.@return = @return;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1"), System.Diagnostics.DebuggerStepThroughAttribute(), System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="guidToPath", WrapperNamespace="http://analytics.example/ws/2008/12/library.xsd", IsWrapped=true)]
    internal partial class guidToPath
    {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://analytics.example/ws/2008/12/library.xsd", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string item;
        
        public guidToPath()
        {
        }
        
        public guidToPath(string item)
        {
            this.item = item;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1"), System.Diagnostics.DebuggerStepThroughAttribute(), System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="guidToPathResponse", WrapperNamespace="http://analytics.example/ws/2008/12/library.xsd", IsWrapped=true)]
    internal partial class guidToPathResponse
    {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://analytics.example/ws/2008/12/library.xsd", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string @return;
        
        public guidToPathResponse()
        {
        }
        
        public guidToPathResponse(string @return)
        {
            this.@return = @return;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1"), System.Diagnostics.DebuggerStepThroughAttribute(), System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="pathToGuid", WrapperNamespace="http://analytics.example/ws/2008/12/library.xsd", IsWrapped=true)]
    internal partial class pathToGuid
    {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://analytics.example/ws/2008/12/library.xsd", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string path;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://analytics.example/ws/2008/12/library.xsd", Order=1)]
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public ItemType type;
        
        public pathToGuid()
        {
        }
        
        public pathToGuid(string path, ItemType type)
        {
            this.path = path;
            this.type = type;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1"), System.Diagnostics.DebuggerStepThroughAttribute(), System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="pathToGuidResponse", WrapperNamespace="http://analytics.example/ws/2008/12/library.xsd", IsWrapped=true)]
    internal partial class pathToGuidResponse
    {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://analytics.example/ws/2008/12/library.xsd", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string @return;
        
        public pathToGuidResponse()
        {
        }
        
        public pathToGuidResponse(string @return)
        {
            this.@return = @return;
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1"), System.Diagnostics.DebuggerStepThroughAttribute(), System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="endMoveItems", WrapperNamespace="http://analytics.example/ws/2008/12/library.xsd", IsWrapped=true)]
    internal partial class endMoveItems
    {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://analytics.example/ws/2008/12/library.xsd", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string jobId;
        
        public endMoveItems()
        {
        }
        
        public endMoveItems(string jobId)
        {
            this.jobId = jobId;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1"), System.Diagnostics.DebuggerStepThroughAttribute(), System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="endMoveItemsResponse", WrapperNamespace="http://analytics.example/ws/2008/12/library.xsd", IsWrapped=true)]
    internal partial class endMoveItemsResponse
    {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://analytics.example/ws/2008/12/library.xsd", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute("return", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public LibraryItem[] @return;
        
        public endMoveItemsResponse()
        {
        }
        
        public endMoveItemsResponse(LibraryItem[] @return)
        {
            this.@return = @return;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1"), System.Diagnostics.DebuggerStepThroughAttribute(), System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="beginDeleteItems", WrapperNamespace="http://analytics.example/ws/2008/12/library.xsd", IsWrapped=true)]
    internal partial class beginDeleteItems
    {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://analytics.example/ws/2008/12/library.xsd", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute("items", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string[] items;
        
        public beginDeleteItems()
        {
        }
        
        public beginDeleteItems(string[] items)
        {
            this.items = items;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1"), System.Diagnostics.DebuggerStepThroughAttribute(), System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="beginDeleteItemsResponse", WrapperNamespace="http://analytics.example/ws/2008/12/library.xsd", IsWrapped=true)]
    internal partial class beginDeleteItemsResponse
    {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://analytics.example/ws/2008/12/library.xsd", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string @return;
        
        public beginDeleteItemsResponse()
        {
        }
        
        public beginDeleteItemsResponse(string @return)
        {
            this.@return = @return;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1"), System.Diagnostics.DebuggerStepThroughAttribute(), System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="loadItems", WrapperNamespace="http://analytics.example/ws/2008/12/library.xsd", IsWrapped=true)]
    internal partial class loadItems
    {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://analytics.example/ws/2008/12/library.xsd", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute("items", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string[] items;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://analytics.example/ws/2008/12/library.xsd", Order=1)]
        [System.Xml.Serialization.XmlElementAttribute("fields", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Fields[] fields;
        
        public loadItems()
        {
        }
        
        public loadItems(string[] items, Fields[] fields)
        {
            this.items = items;
            this.fields = fields;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1"), System.Diagnostics.DebuggerStepThroughAttribute(), System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="loadItemsResponse", WrapperNamespace="http://analytics.example/ws/2008/12/library.xsd", IsWrapped=true)]
    internal partial class loadItemsResponse
    {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://analytics.example/ws/2008/12/library.xsd", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute("return", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public LibraryItem[] @return;
        
        public loadItemsResponse()
        {
        }
        
        public loadItemsResponse(LibraryItem[] @return)
        {
            this.@return = @return;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1"), System.Diagnostics.DebuggerStepThroughAttribute(), System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="listFavorites", WrapperNamespace="http://analytics.example/ws/2008/12/library.xsd", IsWrapped=true)]
    internal partial class listFavorites
    {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://analytics.example/ws/2008/12/library.xsd", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute("fields", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Fields[] fields;
        
        public listFavorites()
        {
        }
        
        public listFavorites(Fields[] fields)
        {
            this.fields = fields;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1"), System.Diagnostics.DebuggerStepThroughAttribute(), System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="listFavoritesResponse", WrapperNamespace="http://analytics.example/ws/2008/12/library.xsd", IsWrapped=true)]
    internal partial class listFavoritesResponse
    {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://analytics.example/ws/2008/12/library.xsd", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute("return", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public LibraryItem[] @return;
        
        public listFavoritesResponse()
        {
        }
        
        public listFavoritesResponse(LibraryItem[] @return)
        {
            this.@return = @return;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1"), System.Diagnostics.DebuggerStepThroughAttribute(), System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="endSearch", WrapperNamespace="http://analytics.example/ws/2008/12/library.xsd", IsWrapped=true)]
    internal partial class endSearch
    {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://analytics.example/ws/2008/12/library.xsd", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string jobId;
        
        public endSearch()
        {
        }
        
        public endSearch(string jobId)
        {
            this.jobId = jobId;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1"), System.Diagnostics.DebuggerStepThroughAttribute(), System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="endSearchResponse", WrapperNamespace="http://analytics.example/ws/2008/12/library.xsd", IsWrapped=true)]
    internal partial class endSearchResponse
    {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://analytics.example/ws/2008/12/library.xsd", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute("return", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public LibraryItem[] @return;
        
        public endSearchResponse()
        {
        }
        
        public endSearchResponse(LibraryItem[] @return)
        {
            this.@return = @return;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1"), System.Diagnostics.DebuggerStepThroughAttribute(), System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="beginSaveItem", WrapperNamespace="http://analytics.example/ws/2008/12/library.xsd", IsWrapped=true)]
    internal partial class beginSaveItem
    {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://analytics.example/ws/2008/12/library.xsd", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public LibraryItem item;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://analytics.example/ws/2008/12/library.xsd", Order=1)]
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string attachmentID;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://analytics.example/ws/2008/12/library.xsd", Order=2)]
        [System.Xml.Serialization.XmlElementAttribute("fields", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Fields[] fields;
        
        public beginSaveItem()
        {
        }
        
        public beginSaveItem(LibraryItem item, string attachmentID, Fields[] fields)
        {
            this.item = item;
            this.attachmentID = attachmentID;
            this.fields = fields;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1"), System.Diagnostics.DebuggerStepThroughAttribute(), System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="beginSaveItemResponse", WrapperNamespace="http://analytics.example/ws/2008/12/library.xsd", IsWrapped=true)]
    internal partial class beginSaveItemResponse
    {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://analytics.example/ws/2008/12/library.xsd", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string @return;
        
        public beginSaveItemResponse()
        {
        }
        
        public beginSaveItemResponse(string @return)
        {
            this.@return = @return;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1"), System.Diagnostics.DebuggerStepThroughAttribute(), System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="beginLoadItems", WrapperNamespace="http://analytics.example/ws/2008/12/library.xsd", IsWrapped=true)]
    internal partial class beginLoadItems
    {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://analytics.example/ws/2008/12/library.xsd", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute("items", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string[] items;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://analytics.example/ws/2008/12/library.xsd", Order=1)]
        [System.Xml.Serialization.XmlElementAttribute("fields", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Fields[] fields;
        
        public beginLoadItems()
        {
        }
        
        public beginLoadItems(string[] items, Fields[] fields)
        {
            this.items = items;
            this.fields = fields;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1"), System.Diagnostics.DebuggerStepThroughAttribute(), System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="beginLoadItemsResponse", WrapperNamespace="http://analytics.example/ws/2008/12/library.xsd", IsWrapped=true)]
    internal partial class beginLoadItemsResponse
    {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://analytics.example/ws/2008/12/library.xsd", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string @return;
        
        public beginLoadItemsResponse()
        {
        }
        
        public beginLoadItemsResponse(string @return)
        {
            this.@return = @return;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1"), System.Diagnostics.DebuggerStepThroughAttribute(), System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="endCopyItems", WrapperNamespace="http://analytics.example/ws/2008/12/library.xsd", IsWrapped=true)]
    internal partial class endCopyItems
    {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://analytics.example/ws/2008/12/library.xsd", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string jobId;
        
        public endCopyItems()
        {
        }
        
        public endCopyItems(string jobId)
        {
            this.jobId = jobId;
        }
    }
}
