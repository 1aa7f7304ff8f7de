namespace AcciseAuto.TelematicoProva {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="getIvistoAnnullati", WrapperNamespace="http://webservices.ftp.telematico.dogana.dogane.ag_dogane.finanze.it", IsWrapped=true)]
    public class getIvistoAnnullatiRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://webservices.ftp.telematico.dogana.dogane.ag_dogane.finanze.it", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable=true)]
        public string fileName;
        
        public getIvistoAnnullatiRequest() {
        }
        
        public getIvistoAnnullatiRequest(string fileName) {
            this.fileName = fileName;
        }
    }
}
