/*
 * Entity classes that CommissionEngineDbContext maps to tables. Payouts refer to their cycle and
 * schema through plain ID columns, with no navigation properties, so those rows are looked up
 * separately. A payout's only navigation is to its commission transaction and that transaction's
 * evaluation results.
 */
using EVBERO.CommissionEngine.Common.DataContract;
using System;
using System.Collections.Generic;

namespace EVBERO.CommissionEngine.Core.Domain
{
    public class PayoutTransaction
    {
        public long ID { get; set; }
        /// <summary>
        /// Holds a PayoutTransactionStatus cast to byte, for example
        /// (byte)PayoutTransactionStatus.Completed, which is 5.
        /// </summary>
        public byte PaymentStatusId { get; set; }
        public DateTime CreatedDate { get; set; }
        public DateTime? LastUpdateDate { get; set; }
        public string? Payload { get; set; }
        /// <summary>
        /// Matches CycleTransaction.ID. The tests expect the run to report failure when no cycle
        /// row has this ID.
        /// </summary>
        public int CycleTransactionID { get; set; }
        /// <summary>
        /// Null means the payout has no schema. The tests expect such a payout to be completed
        /// without an SMS.
        /// </summary>
        public int? SchemaID { get; set; }
        public double Amount { get; set; }
        public string? DealerCode { get; set; }
        public string? SalesPersonCode { get; set; }
        public CommissionTransaction? CommissionTransaction { get; set; }
    }

    public class CommissionTransaction
    {
        public int ID { get; set; }
        public List<EvaluationResult> EvaluationResults { get; set; } = new();
    }

    public class EvaluationResult
    {
        public int ID { get; set; }
        public string? UpdatedBy { get; set; }
    }

    public class CycleTransaction
    {
        public int ID { get; set; }
        public DateTime? RunDateTime { get; set; }
    }

    public class Schema
    {
        public int ID { get; set; }
        /// <summary>
        /// Stores a PaymentMethod value as int, for example (int)PaymentMethod.Counter, which is 1.
        /// </summary>
        public int PaymentMethod { get; set; }
        public int NotificationID { get; set; }
    }

    public class Log
    {
        public long ID { get; set; }
        public string Source { get; set; } = "";
        public LogType LogType { get; set; }
        public string Message { get; set; } = "";
        public string StackTrace { get; set; } = "";
    }
}
