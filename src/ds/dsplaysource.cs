namespace ClsDatabase.ds {
    using System.Runtime.Serialization;
    using System.ServiceModel;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class GetDbStringRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="GetDbString", Namespace="http://tempuri.org/", Order=0)]
        public ClsDatabase.ds.GetDbStringRequestBody Body;
        
        public GetDbStringRequest() {
        }
        
        public GetDbStringRequest(ClsDatabase.ds.GetDbStringRequestBody Body) {
            this.Body = Body;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class GetDbStringRequestBody {
        
        [DataMember(EmitDefaultValue=false, Order=0)]
        public string pwd;
        
        [DataMember(EmitDefaultValue=false, Order=1)]
        public string play_form_code;
        
        public GetDbStringRequestBody() {
        }
        
        public GetDbStringRequestBody(string pwd, string play_form_code) {
            this.pwd = pwd;
            this.play_form_code = play_form_code;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class GetDbStringResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="GetDbStringResponse", Namespace="http://tempuri.org/", Order=0)]
        public ClsDatabase.ds.GetDbStringResponseBody Body;
        
        public GetDbStringResponse() {
        }
        
        public GetDbStringResponse(ClsDatabase.ds.GetDbStringResponseBody Body) {
            this.Body = Body;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class GetDbStringResponseBody {
        
        [DataMember(EmitDefaultValue=false, Order=0)]
        public string GetDbStringResult;
        
        public GetDbStringResponseBody() {
        }
        
        public GetDbStringResponseBody(string GetDbStringResult) {
            this.GetDbStringResult = GetDbStringResult;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class dsplaysourceSoapClient : System.ServiceModel.ClientBase<ClsDatabase.ds.dsplaysourceSoap>, ClsDatabase.ds.dsplaysourceSoap {
        
        public dsplaysourceSoapClient() {
        }
        
        public dsplaysourceSoapClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public dsplaysourceSoapClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public dsplaysourceSoapClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public dsplaysourceSoapClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ClsDatabase.ds.GetDbStringResponse ClsDatabase.ds.dsplaysourceSoap.GetDbString(ClsDatabase.ds.GetDbStringRequest request) {
            return base.Channel.GetDbString(request);
        }
        
        public string GetDbString(string pwd, string play_form_code) {
            ClsDatabase.ds.GetDbStringRequest inValue = new ClsDatabase.ds.GetDbStringRequest();
            inValue.Body = new ClsDatabase.ds.GetDbStringRequestBody();
            inValue.Body.pwd = pwd;
            inValue.Body.play_form_code = play_form_code;
            ClsDatabase.ds.GetDbStringResponse retVal = ((ClsDatabase.ds.dsplaysourceSoap)(this)).GetDbString(inValue);
            return retVal.Body.GetDbStringResult;
        }
    }
}
