namespace AcciseAuto.TelematicoReale {
    using System;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://webservices.ftp.telematico.dogana.dogane.ag_dogane.finanze.it", ConfigurationName="TelematicoReale.TelematicoFtpWsBindingImpl")]
    public interface TelematicoFtpWsBindingImpl {
        
        [System.ServiceModel.OperationContractAttribute(Action="ls", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [return: System.ServiceModel.MessageParameterAttribute(Name="lsReturn")]
        lsResponse ls(lsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="ls", ReplyAction="*")]
        System.Threading.Tasks.Task<lsResponse> lsAsync(lsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="dir", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [return: System.ServiceModel.MessageParameterAttribute(Name="dirReturn")]
        dirResponse dir(dirRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="dir", ReplyAction="*")]
        System.Threading.Tasks.Task<dirResponse> dirAsync(dirRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="getlog", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        getlogResponse getlog(getlogRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="getlog", ReplyAction="*")]
        System.Threading.Tasks.Task<getlogResponse> getlogAsync(getlogRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="get", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        getResponse get(getRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="get", ReplyAction="*")]
        System.Threading.Tasks.Task<getResponse> getAsync(getRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="put", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        putResponse put(putRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="put", ReplyAction="*")]
        System.Threading.Tasks.Task<putResponse> putAsync(putRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="mget", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        mgetResponse mget(mgetRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="mget", ReplyAction="*")]
        System.Threading.Tasks.Task<mgetResponse> mgetAsync(mgetRequest request);
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.9037.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="lsResponse", WrapperNamespace="http://webservices.ftp.telematico.dogana.dogane.ag_dogane.finanze.it", IsWrapped=true)]
    public partial class lsResponse {
        
        private string lsReturnField;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://webservices.ftp.telematico.dogana.dogane.ag_dogane.finanze.it", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute("lsReturn", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string lsReturn {
            get {
                return this.lsReturnField;
            }
            set {
                this.lsReturnField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.9037.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://webservices.ftp.telematico.dogana.dogane.ag_dogane.finanze.it")]
    public partial class lsResponseItem {
        
        private System.DateTime dataField;
        
        private long dimensioneField;
        
        private string nomeField;
        
        /// <remarks/>
        public System.DateTime data {
            get {
                return this.dataField;
            }
            set {
                this.dataField = value;
            }
        }
        
        /// <remarks/>
        public long dimensione {
            get {
                return this.dimensioneField;
            }
            set {
                this.dimensioneField = value;
            }
        }
        
        /// <remarks/>
        public string nome {
            get {
                return this.nomeField;
            }
            set {
                this.nomeField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.9037.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="dirResponse", WrapperNamespace="http://webservices.ftp.telematico.dogana.dogane.ag_dogane.finanze.it", IsWrapped=true)]
    public partial class dirResponse {
        
        private string dirReturnField;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://webservices.ftp.telematico.dogana.dogane.ag_dogane.finanze.it", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute("dirReturn", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string dirReturn {
            get {
                return this.dirReturnField;
            }
            set {
                this.dirReturnField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.9037.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://webservices.ftp.telematico.dogana.dogane.ag_dogane.finanze.it")]
    public partial class dirResponseItem {
        
        private System.DateTime dataField;
        
        private long dimensioneField;
        
        private string nomeField;
        
        /// <remarks/>
        public System.DateTime data {
            get {
                return this.dataField;
            }
            set {
                this.dataField = value;
            }
        }
        
        /// <remarks/>
        public long dimensione {
            get {
                return this.dimensioneField;
            }
            set {
                this.dimensioneField = value;
            }
        }
        
        /// <remarks/>
        public string nome {
            get {
                return this.nomeField;
            }
            set {
                this.nomeField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.9037.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://webservices.ftp.telematico.dogana.dogane.ag_dogane.finanze.it")]
    public partial class getlogResponseBody {
        
        private byte[] getlogReturnField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public byte[] getlogReturn {
            get {
                return this.getlogReturnField;
            }
            set {
                this.getlogReturnField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.9037.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://webservices.ftp.telematico.dogana.dogane.ag_dogane.finanze.it")]
    public partial class getResponseBody {
        
        private byte[] getReturnField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public byte[] getReturn {
            get {
                return this.getReturnField;
            }
            set {
                this.getReturnField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.9037.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://webservices.ftp.telematico.dogana.dogane.ag_dogane.finanze.it")]
    public partial class putResponseBody {
        
        private string putReturnField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("putReturn", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string putReturn {
            get {
                return this.putReturnField;
            }
            set {
                this.putReturnField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.9037.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://webservices.ftp.telematico.dogana.dogane.ag_dogane.finanze.it")]
    public partial class mgetResponseBody {
        
        private byte[] mgetReturnField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("mgetReturn", DataType="base64Binary", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public byte[] mgetReturn {
            get {
                return this.mgetReturnField;
            }
            set {
                this.mgetReturnField = value;
            }
        }
    }
}
