using DTUltraHelper.SharedClasses;

namespace ObneVik.ViewModel.Wizards
{
    public partial class CallbackHandlerDummy : IWriteUsbProgressCallback
    {
    }
}
