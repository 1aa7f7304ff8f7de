namespace AcciseAuto.TelematicoProva {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="getlog", WrapperNamespace="http://webservices.ftp.telematico.dogana.dogane.ag_dogane.finanze.it", IsWrapped=true)]
    public class getlogRequest {
        
        public getlogRequest() {
        }
    }
}
