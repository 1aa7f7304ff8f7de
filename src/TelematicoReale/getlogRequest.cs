namespace AcciseAuto.TelematicoReale {
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class getlogRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="getlog", Namespace="http://webservices.ftp.telematico.dogana.dogane.ag_dogane.finanze.it", Order=0)]
        public AcciseAuto.TelematicoReale.getlogRequestBody Body;
        
        public getlogRequest() {
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://webservices.ftp.telematico.dogana.dogane.ag_dogane.finanze.it")]
    public partial class getlogRequestBody {
        
        public getlogRequestBody() {
        }
    }
}
