/*
 * WCF client proxy for the error-reporting service. ClientBase supplies the channel, and
 * ReportError forwards its six values to it unchanged and returns the service's boolean answer.
 * The parameterless constructor takes the endpoint from configuration.
 */
namespace BrideBex.CyvavikErrorReportingService {
    using System.ServiceModel;
    using System.ServiceModel.Channels;

    public partial class CyvavikErrorServiceClient : ClientBase<ICyvavikErrorService>, ICyvavikErrorService {

        public CyvavikErrorServiceClient() {
        }

        public CyvavikErrorServiceClient(string endpointConfigurationName) :
                base(endpointConfigurationName) {
        }

        public CyvavikErrorServiceClient(Binding binding, EndpointAddress remoteAddress) :
                base(binding, remoteAddress) {
        }

        public bool ReportError(string exceptionName, string exceptionMessage, string stacktrace, string userName, string userEmail, string userComments) {
            return base.Channel.ReportError(exceptionName, exceptionMessage, stacktrace, userName, userEmail, userComments);
        }
    }
}
