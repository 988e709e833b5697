/*
 * Key and value strings for the result data bag: the plug-in's JSON result list goes under the
 * ProcessPayment key, and the run's outcome goes under Status, with a FaildReason entry on
 * failure.
 */
namespace EVBERO.CommissionEngine.Common.DataContract
{
    public static class Constant
    {
        public const string Plugin_Process_Key_ProcessPayment = "ProcessPayment";
        public const string Plugin_Process_Status = "Status";
        public const string Plugin_Process_Status_Success = "Success";
        public const string Plugin_Process_Status_Faild = "Faild";
        public const string Plugin_Process_Status_Faild_Reason = "FaildReason";
    }
}
