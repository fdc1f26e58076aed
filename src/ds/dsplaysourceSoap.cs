namespace ClsDatabase.ds {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://tempuri.org/", ConfigurationName="ds.dsplaysourceSoap")]
    public interface dsplaysourceSoap {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/GetDbString", ReplyAction="*")]
        ClsDatabase.ds.GetDbStringResponse GetDbString(ClsDatabase.ds.GetDbStringRequest request);
    }
}
