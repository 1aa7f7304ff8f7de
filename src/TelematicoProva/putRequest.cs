namespace AcciseAuto.TelematicoProva {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="put", WrapperNamespace="http://webservices.ftp.telematico.dogana.dogane.ag_dogane.finanze.it", IsWrapped=true)]
    public class putRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://webservices.ftp.telematico.dogana.dogane.ag_dogane.finanze.it", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, DataType="base64Binary")]
        public byte[] fileMsg_Content;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://webservices.ftp.telematico.dogana.dogane.ag_dogane.finanze.it", Order=1)]
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable=true)]
        public string fileMsg_Nome;
        
        public putRequest() {
        }
        
        public putRequest(byte[] fileMsg_Content, string fileMsg_Nome) {
            this.fileMsg_Content = fileMsg_Content;
            this.fileMsg_Nome = fileMsg_Nome;
        }
    }
}
