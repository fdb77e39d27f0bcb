using System.ServiceModel;
using DTUltraHelper;
using UacHelper.SharedClasses;

namespace ObneVik.AdminRightsFeatures
{
    /// <summary>
    /// The decider's link to the helper: with administrator rights the operations run in process, otherwise the helper
    /// is started elevated and reached over its named pipe.
    /// </summary>
    public partial class AdminOperationsDecider
    {
        private IAdminRequiredOperations pipeProxy;
        private DuplexChannelFactory<IAdminRequiredOperations> pipeFactory;
        private readonly AdminOperationsService adminOperationsService;
    }
}
