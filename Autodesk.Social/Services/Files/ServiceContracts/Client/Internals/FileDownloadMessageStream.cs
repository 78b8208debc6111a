namespace Autodesk.Social.Services.Files.ServiceContracts.Client.Internals {
    using System.Diagnostics;
    using System.ServiceModel;
    using System.CodeDom.Compiler;
    using System.IO;
    using System;
    
    
    [DebuggerStepThrough()]
    [GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [MessageContractAttribute(WrapperName="FileDownloadMessageStream", WrapperNamespace="http://services.example/files/2009/01", IsWrapped=true)]
    public class FileDownloadMessageStream : System.IDisposable {
        
        [MessageHeaderAttribute(Namespace="http://services.example/files/2009/01")]
        public System.Collections.Generic.Dictionary<string, object> Attributes;
        
        [MessageHeaderAttribute(Namespace="http://services.example/files/2009/01")]
        public string FileId;
        
        [MessageHeaderAttribute(Namespace="http://services.example/files/2009/01")]
        public long StreamLength;
        
        [MessageBodyMemberAttribute(Namespace="http://services.example/files/2009/01", Order=0)]
        public System.IO.Stream Stream;
        
        public FileDownloadMessageStream() {
        }
        
        public FileDownloadMessageStream(System.Collections.Generic.Dictionary<string, object> Attributes, string FileId, long StreamLength, System.IO.Stream Stream) {
            this.Attributes = Attributes;
            this.FileId = FileId;
            this.StreamLength = StreamLength;
            this.Stream = Stream;
        }
        
        public void Dispose() {
            if ((this.Stream != null)) {
                this.Stream.Close();
                this.Stream = null;
            }
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="FileElement", Namespace="http://services.example/files/2009/01")]
    [DebuggerStepThrough()]
    [GeneratedCodeAttribute("System.Runtime.Serialization", "3.0.0.0")]
    public class FileElement : object, System.Runtime.Serialization.IExtensibleDataObject {
        
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;

        private System.Collections.Generic.Dictionary<string, object> AttributesField;
        
        private System.DateTime CreationTimeField;
        
        private string IdField;
        
        private bool IsUploadingField;
        
        private long SizeField;
        
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Collections.Generic.Dictionary<string, object> Attributes {
            get {
                return this.AttributesField;
            }
            set {
                this.AttributesField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.DateTime CreationTime {
            get {
                return this.CreationTimeField;
            }
            set {
                this.CreationTimeField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Id {
            get {
                return this.IdField;
            }
            set {
                this.IdField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool IsUploading {
            get {
                return this.IsUploadingField;
            }
            set {
                this.IsUploadingField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public long Size {
            get {
                return this.SizeField;
            }
            set {
                this.SizeField = value;
            }
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="FileFault", Namespace="http://services.example/files/2009/01")]
    [DebuggerStepThrough()]
    [GeneratedCodeAttribute("System.Runtime.Serialization", "3.0.0.0")]
    public class FileFault : object, System.Runtime.Serialization.IExtensibleDataObject {
        
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="NotFoundFault", Namespace="http://services.example/files/2009/01")]
    [DebuggerStepThrough()]
    [GeneratedCodeAttribute("System.Runtime.Serialization", "3.0.0.0")]
    public class NotFoundFault : object, System.Runtime.Serialization.IExtensibleDataObject {
        
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="CorruptFileFault", Namespace="http://services.example/files/2009/01")]
    [DebuggerStepThrough()]
    [GeneratedCodeAttribute("System.Runtime.Serialization", "3.0.0.0")]
    public class CorruptFileFault : object, System.Runtime.Serialization.IExtensibleDataObject {
        
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="FileTooLargeFault", Namespace="http://services.example/files/2009/01")]
    [DebuggerStepThrough()]
    [GeneratedCodeAttribute("System.Runtime.Serialization", "3.0.0.0")]
    public class FileTooLargeFault : object, System.Runtime.Serialization.IExtensibleDataObject {
        
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="FileNotYetAvailableFault", Namespace="http://services.example/files/2009/01")]
    [DebuggerStepThrough()]
    [GeneratedCodeAttribute("System.Runtime.Serialization", "3.0.0.0")]
    public class FileNotYetAvailableFault : object, System.Runtime.Serialization.IExtensibleDataObject {
        
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
    }
    
    [DebuggerStepThrough()]
    [GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    public class FilesServiceClient : System.ServiceModel.ClientBase<IFilesService>, IFilesService {
        public FilesServiceClient() {
        }
        
        public FilesServiceClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public FilesServiceClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public FilesServiceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public FilesServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }

        public FileElement GetFileById(string id) {
            return base.Channel.GetFileById(id);
        }
        
        public void DeleteFile(string fileId) {
            base.Channel.DeleteFile(fileId);
        }
        
        public void UpdateFileAttributes(string fileId, System.Collections.Generic.Dictionary<string, object> newAttributeValues) {
            base.Channel.UpdateFileAttributes(fileId, newAttributeValues);
        }
        
        public FileElement[] GetFilesThatMatchAttributes(string applicationId, string scopingId, System.Collections.Generic.Dictionary<string, object> attributeValuesToMatch) {
            return base.Channel.GetFilesThatMatchAttributes(applicationId, scopingId, attributeValuesToMatch);
        }
    }
    
    [DebuggerStepThrough()]
    [GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [MessageContractAttribute(WrapperName="FileUploadMessage", WrapperNamespace="http://services.example/files/2009/01", IsWrapped=true)]
    public class FileUploadMessage {
        
        [MessageHeaderAttribute(Namespace="http://services.example/files/2009/01")]
        public string UploadId;
        
        [MessageBodyMemberAttribute(Namespace="http://services.example/files/2009/01", Order=0)]
        public System.IO.Stream Stream;
        
        public FileUploadMessage() {
        }
        
        public FileUploadMessage(string UploadId, System.IO.Stream Stream) {
            this.UploadId = UploadId;
            this.Stream = Stream;
        }
    }
    
    [DebuggerStepThrough()]
    [GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [MessageContractAttribute(IsWrapped=false)]
    public class UploadChunkResponse {
        
        public UploadChunkResponse() {
        }
    }
    
    [DebuggerStepThrough()]
    [GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [MessageContractAttribute(WrapperName="SynchronousFileUploadMessage", WrapperNamespace="http://services.example/files/2009/01", IsWrapped=true)]
    public class SynchronousFileUploadMessage {
        
        [MessageHeaderAttribute(Namespace="http://services.example/files/2009/01")]
        public string ApplicationId;
        
        [MessageHeaderAttribute(Namespace="http://services.example/files/2009/01")]
        public System.Collections.Generic.Dictionary<string, object> Attributes;
        
        [MessageHeaderAttribute(Namespace="http://services.example/files/2009/01")]
        public long ContentLength;
        
        [MessageHeaderAttribute(Namespace="http://services.example/files/2009/01")]
        public string ScopingId;
        
        [MessageBodyMemberAttribute(Namespace="http://services.example/files/2009/01", Order=0)]
        public System.IO.Stream Stream;
        
        public SynchronousFileUploadMessage() {
        }
        
        public SynchronousFileUploadMessage(string ApplicationId, System.Collections.Generic.Dictionary<string, object> Attributes, long ContentLength, string ScopingId, System.IO.Stream Stream) {
            this.ApplicationId = ApplicationId;
            this.Attributes = Attributes;
            this.ContentLength = ContentLength;
            this.ScopingId = ScopingId;
            this.Stream = Stream;
        }
    }
    
    [DebuggerStepThrough()]
    [GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [MessageContractAttribute(WrapperName="SynchronousFileUploadResponseMessage", WrapperNamespace="http://services.example/files/2009/01", IsWrapped=true)]
    public class SynchronousFileUploadResponseMessage {
        
        [MessageHeaderAttribute(Namespace="http://services.example/files/2009/01")]
        public string FileId;
        
        public SynchronousFileUploadResponseMessage() {
        }
        
        public SynchronousFileUploadResponseMessage(string FileId) {
            this.FileId = FileId;
        }
    }
}
