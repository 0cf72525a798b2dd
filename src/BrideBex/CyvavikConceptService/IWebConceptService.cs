namespace BrideBex.CyvavikConceptService {
    using System;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="CyvavikConceptService.IWebConceptService")]
    public interface IWebConceptService {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWebConceptService/GetConceptTypes", ReplyAction="http://tempuri.org/IWebConceptService/GetConceptTypesResponse")]
        BrideBex.CyvavikConceptService.CyvavikConceptType[] GetConceptTypes();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWebConceptService/GetInstitutions", ReplyAction="http://tempuri.org/IWebConceptService/GetInstitutionsResponse")]
        BrideBex.CyvavikConceptService.CyvavikInstitution[] GetInstitutions();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWebConceptService/SearchConcepts", ReplyAction="http://tempuri.org/IWebConceptService/SearchConceptsResponse")]
        BrideBex.CyvavikConceptService.CyvavikConcept[] SearchConcepts(int typeId, string searchString, string institutionIDs, string active, string countMode);
    }
}
