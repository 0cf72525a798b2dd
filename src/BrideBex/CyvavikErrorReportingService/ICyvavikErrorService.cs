namespace BrideBex.CyvavikErrorReportingService {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="CyvavikErrorReportingService.ICyvavikErrorService")]
    public interface ICyvavikErrorService {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICyvavikErrorService/ReportError", ReplyAction="http://tempuri.org/ICyvavikErrorService/ReportErrorResponse")]
        bool ReportError(string exceptionName, string exceptionMessage, string stacktrace, string userName, string userEmail, string userComments);
    }
}
