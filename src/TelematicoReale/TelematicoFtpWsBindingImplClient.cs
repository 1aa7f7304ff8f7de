namespace AcciseAuto.TelematicoReale {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class TelematicoFtpWsBindingImplClient : System.ServiceModel.ClientBase<TelematicoFtpWsBindingImpl>, TelematicoFtpWsBindingImpl {
        
        public TelematicoFtpWsBindingImplClient() {
        }
        
        public TelematicoFtpWsBindingImplClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public TelematicoFtpWsBindingImplClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public TelematicoFtpWsBindingImplClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public TelematicoFtpWsBindingImplClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        AcciseAuto.TelematicoReale.lsResponse AcciseAuto.TelematicoReale.TelematicoFtpWsBindingImpl.ls(AcciseAuto.TelematicoReale.lsRequest request) {
            return base.Channel.ls(request);
        }
        
        public string ls(string pattern) {
            AcciseAuto.TelematicoReale.lsRequest inValue = new AcciseAuto.TelematicoReale.lsRequest();
            inValue.pattern = pattern;
            AcciseAuto.TelematicoReale.lsResponse retVal = ((AcciseAuto.TelematicoReale.TelematicoFtpWsBindingImpl)(this)).ls(inValue);
            return retVal.lsReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<AcciseAuto.TelematicoReale.lsResponse> AcciseAuto.TelematicoReale.TelematicoFtpWsBindingImpl.lsAsync(AcciseAuto.TelematicoReale.lsRequest request) {
            return base.Channel.lsAsync(request);
        }
        
        public System.Threading.Tasks.Task<AcciseAuto.TelematicoReale.lsResponse> lsAsync(string pattern) {
            AcciseAuto.TelematicoReale.lsRequest inValue = new AcciseAuto.TelematicoReale.lsRequest();
            inValue.pattern = pattern;
            return ((AcciseAuto.TelematicoReale.TelematicoFtpWsBindingImpl)(this)).lsAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        AcciseAuto.TelematicoReale.dirResponse AcciseAuto.TelematicoReale.TelematicoFtpWsBindingImpl.dir(AcciseAuto.TelematicoReale.dirRequest request) {
            return base.Channel.dir(request);
        }
        
        public string dir(string pattern) {
            AcciseAuto.TelematicoReale.dirRequest inValue = new AcciseAuto.TelematicoReale.dirRequest();
            inValue.pattern = pattern;
            AcciseAuto.TelematicoReale.dirResponse retVal = ((AcciseAuto.TelematicoReale.TelematicoFtpWsBindingImpl)(this)).dir(inValue);
            return retVal.dirReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<AcciseAuto.TelematicoReale.dirResponse> AcciseAuto.TelematicoReale.TelematicoFtpWsBindingImpl.dirAsync(AcciseAuto.TelematicoReale.dirRequest request) {
            return base.Channel.dirAsync(request);
        }
        
        public System.Threading.Tasks.Task<AcciseAuto.TelematicoReale.dirResponse> dirAsync(string pattern) {
            AcciseAuto.TelematicoReale.dirRequest inValue = new AcciseAuto.TelematicoReale.dirRequest();
            inValue.pattern = pattern;
            return ((AcciseAuto.TelematicoReale.TelematicoFtpWsBindingImpl)(this)).dirAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        AcciseAuto.TelematicoReale.getlogResponse AcciseAuto.TelematicoReale.TelematicoFtpWsBindingImpl.getlog(AcciseAuto.TelematicoReale.getlogRequest request) {
            return base.Channel.getlog(request);
        }
        
        public byte[] getlog() {
            AcciseAuto.TelematicoReale.getlogRequest inValue = new AcciseAuto.TelematicoReale.getlogRequest();
            inValue.Body = new AcciseAuto.TelematicoReale.getlogRequestBody();
            AcciseAuto.TelematicoReale.getlogResponse retVal = ((AcciseAuto.TelematicoReale.TelematicoFtpWsBindingImpl)(this)).getlog(inValue);
            return retVal.Body.getlogReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<AcciseAuto.TelematicoReale.getlogResponse> AcciseAuto.TelematicoReale.TelematicoFtpWsBindingImpl.getlogAsync(AcciseAuto.TelematicoReale.getlogRequest request) {
            return base.Channel.getlogAsync(request);
        }
        
        public System.Threading.Tasks.Task<AcciseAuto.TelematicoReale.getlogResponse> getlogAsync() {
            AcciseAuto.TelematicoReale.getlogRequest inValue = new AcciseAuto.TelematicoReale.getlogRequest();
            inValue.Body = new AcciseAuto.TelematicoReale.getlogRequestBody();
            return ((AcciseAuto.TelematicoReale.TelematicoFtpWsBindingImpl)(this)).getlogAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        AcciseAuto.TelematicoReale.getResponse AcciseAuto.TelematicoReale.TelematicoFtpWsBindingImpl.get(AcciseAuto.TelematicoReale.getRequest request) {
            return base.Channel.get(request);
        }
        
        public byte[] get(string fileName) {
            AcciseAuto.TelematicoReale.getRequest inValue = new AcciseAuto.TelematicoReale.getRequest();
            inValue.Body = new AcciseAuto.TelematicoReale.getRequestBody();
            inValue.Body.fileName = fileName;
            AcciseAuto.TelematicoReale.getResponse retVal = ((AcciseAuto.TelematicoReale.TelematicoFtpWsBindingImpl)(this)).get(inValue);
            return retVal.Body.getReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<AcciseAuto.TelematicoReale.getResponse> AcciseAuto.TelematicoReale.TelematicoFtpWsBindingImpl.getAsync(AcciseAuto.TelematicoReale.getRequest request) {
            return base.Channel.getAsync(request);
        }
        
        public System.Threading.Tasks.Task<AcciseAuto.TelematicoReale.getResponse> getAsync(string fileName) {
            AcciseAuto.TelematicoReale.getRequest inValue = new AcciseAuto.TelematicoReale.getRequest();
            inValue.Body = new AcciseAuto.TelematicoReale.getRequestBody();
            inValue.Body.fileName = fileName;
            return ((AcciseAuto.TelematicoReale.TelematicoFtpWsBindingImpl)(this)).getAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        AcciseAuto.TelematicoReale.putResponse AcciseAuto.TelematicoReale.TelematicoFtpWsBindingImpl.put(AcciseAuto.TelematicoReale.putRequest request) {
            return base.Channel.put(request);
        }
        
        public string put(byte[] fileMsg_Content, string fileMsg_Nome) {
            AcciseAuto.TelematicoReale.putRequest inValue = new AcciseAuto.TelematicoReale.putRequest();
            inValue.Body = new AcciseAuto.TelematicoReale.putRequestBody();
            inValue.Body.fileMsg_Content = fileMsg_Content;
            inValue.Body.fileMsg_Nome = fileMsg_Nome;
            AcciseAuto.TelematicoReale.putResponse retVal = ((AcciseAuto.TelematicoReale.TelematicoFtpWsBindingImpl)(this)).put(inValue);
            return retVal.Body.putReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<AcciseAuto.TelematicoReale.putResponse> AcciseAuto.TelematicoReale.TelematicoFtpWsBindingImpl.putAsync(AcciseAuto.TelematicoReale.putRequest request) {
            return base.Channel.putAsync(request);
        }
        
        public System.Threading.Tasks.Task<AcciseAuto.TelematicoReale.putResponse> putAsync(byte[] fileMsg_Content, string fileMsg_Nome) {
            AcciseAuto.TelematicoReale.putRequest inValue = new AcciseAuto.TelematicoReale.putRequest();
            inValue.Body = new AcciseAuto.TelematicoReale.putRequestBody();
            inValue.Body.fileMsg_Content = fileMsg_Content;
            inValue.Body.fileMsg_Nome = fileMsg_Nome;
            return ((AcciseAuto.TelematicoReale.TelematicoFtpWsBindingImpl)(this)).putAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        AcciseAuto.TelematicoReale.mgetResponse AcciseAuto.TelematicoReale.TelematicoFtpWsBindingImpl.mget(AcciseAuto.TelematicoReale.mgetRequest request) {
            return base.Channel.mget(request);
        }
        
        public byte[] mget(string mGetInput_Nome, string mGetInput_Prog) {
            AcciseAuto.TelematicoReale.mgetRequest inValue = new AcciseAuto.TelematicoReale.mgetRequest();
            inValue.Body = new AcciseAuto.TelematicoReale.mgetRequestBody();
            inValue.Body.mGetInput_Nome = mGetInput_Nome;
            inValue.Body.mGetInput_Prog = mGetInput_Prog;
            AcciseAuto.TelematicoReale.mgetResponse retVal = ((AcciseAuto.TelematicoReale.TelematicoFtpWsBindingImpl)(this)).mget(inValue);
            return retVal.Body.mgetReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<AcciseAuto.TelematicoReale.mgetResponse> AcciseAuto.TelematicoReale.TelematicoFtpWsBindingImpl.mgetAsync(AcciseAuto.TelematicoReale.mgetRequest request) {
            return base.Channel.mgetAsync(request);
        }
        
        public System.Threading.Tasks.Task<AcciseAuto.TelematicoReale.mgetResponse> mgetAsync(string mGetInput_Nome, string mGetInput_Prog) {
            AcciseAuto.TelematicoReale.mgetRequest inValue = new AcciseAuto.TelematicoReale.mgetRequest();
            inValue.Body = new AcciseAuto.TelematicoReale.mgetRequestBody();
            inValue.Body.mGetInput_Nome = mGetInput_Nome;
            inValue.Body.mGetInput_Prog = mGetInput_Prog;
            return ((AcciseAuto.TelematicoReale.TelematicoFtpWsBindingImpl)(this)).mgetAsync(inValue);
        }
    }
}
