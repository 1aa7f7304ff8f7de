namespace AcciseAuto.TelematicoProva {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="mget", WrapperNamespace="http://webservices.ftp.telematico.dogana.dogane.ag_dogane.finanze.it", IsWrapped=true)]
    public class mgetRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://webservices.ftp.telematico.dogana.dogane.ag_dogane.finanze.it", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable=true)]
        public string mGetInput_Nome;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://webservices.ftp.telematico.dogana.dogane.ag_dogane.finanze.it", Order=1)]
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable=true)]
        public string mGetInput_Prog;
        
        public mgetRequest() {
        }
        
        public mgetRequest(string mGetInput_Nome, string mGetInput_Prog) {
            this.mGetInput_Nome = mGetInput_Nome;
            this.mGetInput_Prog = mGetInput_Prog;
        }
    }
}
