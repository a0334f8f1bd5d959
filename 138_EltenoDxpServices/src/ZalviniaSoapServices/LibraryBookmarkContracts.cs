using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.ServiceModel;
using System.Xml.Schema;
using System.Xml.Serialization;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Services.ZalviniaSoapServices
{
    [DebuggerStepThrough]
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [MessageContract(WrapperName = "update", WrapperNamespace = "http://elteno.tibco.com/ws/2008/12/library.xsd", IsWrapped = true)]
    internal class UpdateRequest
    {
        [MessageBodyMember(Namespace = "http://elteno.tibco.com/ws/2008/12/library.xsd", Order = 0)]
        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string analysisId;

        [MessageBodyMember(Namespace = "http://elteno.tibco.com/ws/2008/12/library.xsd", Order = 1)]
        [XmlElement("newItems", Form = XmlSchemaForm.Unqualified)]
        public LibraryItem[] newItems;

        [MessageBodyMember(Namespace = "http://elteno.tibco.com/ws/2008/12/library.xsd", Order = 2)]
        [XmlElement("updatedItems", Form = XmlSchemaForm.Unqualified)]
        public LibraryItem[] updatedItems;

        [MessageBodyMember(Namespace = "http://elteno.tibco.com/ws/2008/12/library.xsd", Order = 3)]
        [XmlElement("removedItems", Form = XmlSchemaForm.Unqualified)]
        public string[] removedItems;

        [MessageBodyMember(Namespace = "http://elteno.tibco.com/ws/2008/12/library.xsd", Order = 4)]
        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string attachmentId;

        public UpdateRequest()
        {
        }

        public UpdateRequest(string analysisId, LibraryItem[] newItems, LibraryItem[] updatedItems, string[] removedItems, string attachmentId)
        {
            this.analysisId = analysisId;
            this.newItems = newItems;
            this.updatedItems = updatedItems;
            this.removedItems = removedItems;
            this.attachmentId = attachmentId;
        }
    }

    [DebuggerStepThrough]
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [MessageContract(WrapperName = "updateResponse", WrapperNamespace = "http://elteno.tibco.com/ws/2008/12/library.xsd", IsWrapped = true)]
    internal class updateResponse
    {
        public updateResponse()
        {
        }
    }

    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    [DebuggerStepThrough]
    [XmlType(Namespace = "http://elteno.tibco.com/ws/2008/12/library.xsd")]
    [EltenoInternal]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public class BookmarkLoadItemsResult
    {
        private LibraryItem[] itemsField;

        private string attachmentIdField;

        [XmlElement("items", Form = XmlSchemaForm.Unqualified, Order = 0)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public LibraryItem[] items
        {
            get { return itemsField; }
            set { itemsField = value; }
        }

        [XmlElement(Form = XmlSchemaForm.Unqualified, Order = 1)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public string attachmentId
        {
            get { return attachmentIdField; }
            set { attachmentIdField = value; }
        }

        public BookmarkLoadItemsResult()
        {
        }
    }

    [DebuggerStepThrough]
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [MessageContract(WrapperName = "loadItems", WrapperNamespace = "http://elteno.tibco.com/ws/2008/12/library.xsd", IsWrapped = true)]
    internal class loadItemsBookmark
    {
        [MessageBodyMember(Namespace = "http://elteno.tibco.com/ws/2008/12/library.xsd", Order = 0)]
        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string analysisId;

        [MessageBodyMember(Namespace = "http://elteno.tibco.com/ws/2008/12/library.xsd", Order = 1)]
        [XmlElement("ids", Form = XmlSchemaForm.Unqualified)]
        public string[] ids;

        [MessageBodyMember(Namespace = "http://elteno.tibco.com/ws/2008/12/library.xsd", Order = 2)]
        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public bool includeRequiredItems;

        public loadItemsBookmark()
        {
        }

        public loadItemsBookmark(string analysisId, string[] ids, bool includeRequiredItems)
        {
            this.analysisId = analysisId;
            this.ids = ids;
            this.includeRequiredItems = includeRequiredItems;
        }
    }

    [DebuggerStepThrough]
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [MessageContract(WrapperName = "loadItemsResponse", WrapperNamespace = "http://elteno.tibco.com/ws/2008/12/library.xsd", IsWrapped = true)]
    internal class loadItemsResponseBookmark
    {
        [MessageBodyMember(Namespace = "http://elteno.tibco.com/ws/2008/12/library.xsd", Order = 0)]
        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public BookmarkLoadItemsResult @return;

        public loadItemsResponseBookmark()
        {
        }

        public loadItemsResponseBookmark(BookmarkLoadItemsResult @return)
        {
            this.@return = @return;
        }
    }

    [DebuggerStepThrough]
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [MessageContract(WrapperName = "clearBookmarks", WrapperNamespace = "http://elteno.tibco.com/ws/2008/12/library.xsd", IsWrapped = true)]
    internal class clearBookmarks
    {
        [MessageBodyMember(Namespace = "http://elteno.tibco.com/ws/2008/12/library.xsd", Order = 0)]
        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string analysisId;

        public clearBookmarks()
        {
        }

        public clearBookmarks(string analysisId)
        {
            this.analysisId = analysisId;
        }
    }

    [DebuggerStepThrough]
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [MessageContract(WrapperName = "clearBookmarksResponse", WrapperNamespace = "http://elteno.tibco.com/ws/2008/12/library.xsd", IsWrapped = true)]
    internal class clearBookmarksResponse
    {
        public clearBookmarksResponse()
        {
        }
    }

    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    [DebuggerStepThrough]
    [XmlType(Namespace = "http://elteno.tibco.com/ws/2008/12/library.xsd")]
    [EltenoInternal]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public class BookmarkUpdateCheckResult
    {
        private bool isUpdatedField;

        private DateTimeOffset lastModificationDateField;

        private bool lastModificationDateFieldSpecified;

        private LibraryItem[] itemsField;

        private string attachmentIdField;

        [XmlElement(Form = XmlSchemaForm.Unqualified, Order = 0)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool isUpdated
        {
            get { return isUpdatedField; }
            set { isUpdatedField = value; }
        }

        [XmlElement(Form = XmlSchemaForm.Unqualified, Order = 1)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public DateTime lastModificationDate
        {
            get { return WcfSoapHelpers.ToDateTime((DateTimeOffset)lastModificationDateField.LocalDateTime); }
            set { lastModificationDateField = WcfSoapHelpers.ToDateTimeOffset(value); }
        }

        [XmlIgnore]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool lastModificationDateSpecified
        {
            get { return lastModificationDateFieldSpecified; }
            set { lastModificationDateFieldSpecified = value; }
        }

        [XmlElement("items", Form = XmlSchemaForm.Unqualified, Order = 2)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public LibraryItem[] items
        {
            get { return itemsField; }
            set { itemsField = value; }
        }

        [XmlElement(Form = XmlSchemaForm.Unqualified, Order = 3)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public string attachmentId
        {
            get { return attachmentIdField; }
            set { attachmentIdField = value; }
        }

        public BookmarkUpdateCheckResult()
        {
        }
    }
}
