namespace AcciseAuto.TelematicoProva {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="dirIvistoAnnullati", WrapperNamespace="http://webservices.ftp.telematico.dogana.dogane.ag_dogane.finanze.it", IsWrapped=true)]
    public class dirIvistoAnnullatiRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://webservices.ftp.telematico.dogana.dogane.ag_dogane.finanze.it", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable=true)]
        public string pattern;
        
        public dirIvistoAnnullatiRequest() {
        }
        
        public dirIvistoAnnullatiRequest(string pattern) {
            this.pattern = pattern;
        }
    }
}
