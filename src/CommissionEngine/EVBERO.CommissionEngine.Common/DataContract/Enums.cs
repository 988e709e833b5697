/*
 * Enumerations kept as numbers in the entities, which store them by casting to byte or int.
 */
namespace EVBERO.CommissionEngine.Common.DataContract
{
    public enum LogType
    {
        Debug = 1
    }

    /// <summary>
    /// The enum is byte-backed so a value casts directly into PayoutTransaction.PaymentStatusId,
    /// which is a byte.
    /// </summary>
    public enum PayoutTransactionStatus : byte
    {
        Created = 1,
        WaitingReimbursement = 2,
        InvalidDestination = 3,
        Faild = 4,
        Completed = 5,
        UnknownEReloadAccountNumber = 6,
        OrphanCommissions = 7
    }

    public enum PaymentMethod
    {
        Counter = 1,
        Points = 2
    }

    public enum DealerPayoutMethod
    {
        RefillMSISDN = 1,
        eReload = 2
    }
}
