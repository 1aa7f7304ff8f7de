namespace AcciseAuto.TelematicoReale {
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class putResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="putResponse", Namespace="http://webservices.ftp.telematico.dogana.dogane.ag_dogane.finanze.it", Order=0)]
        public AcciseAuto.TelematicoReale.putResponseBody Body;
        
        public putResponse() {
        }
    }
}
