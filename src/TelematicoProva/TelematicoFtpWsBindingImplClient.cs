namespace AcciseAuto.TelematicoProva {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class TelematicoFtpWsBindingImplClient : System.ServiceModel.ClientBase<TelematicoFtpWsBindingImpl> {
        
        public TelematicoFtpWsBindingImplClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public string ls(string pattern) {
            return base.Channel.ls(new AcciseAuto.TelematicoProva.lsRequest(pattern)).lsReturn;
        }
        
        public string dir(string pattern) {
            return base.Channel.dir(new AcciseAuto.TelematicoProva.dirRequest(pattern)).dirReturn;
        }
        
        public byte[] getlog() {
            return base.Channel.getlog(new AcciseAuto.TelematicoProva.getlogRequest()).getlogReturn;
        }
        
        public byte[] get(string fileName) {
            return base.Channel.get(new AcciseAuto.TelematicoProva.getRequest(fileName)).getReturn;
        }
        
        public string put(byte[] fileMsg_Content, string fileMsg_Nome) {
            return base.Channel.put(new AcciseAuto.TelematicoProva.putRequest(fileMsg_Content, fileMsg_Nome)).putReturn;
        }
    }
}
