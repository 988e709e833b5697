using System;

namespace EVBERO.CommissionEngine.Plugins.PayoutManager.ProcessPayment.Dtos
{
    /// <summary>
    /// Requester data copied from a channel member record. For Counter payouts the optional MSISDN
    /// and account fields below decide where the money goes.
    /// </summary>
    public class RequesterDto
    {
        public int Id { get; set; }


        /// <summary> 
        ///The name of the person you are trying to pay, Being displayed in report only, Not used for payment,
        ///</summary> 
        public string Name { get; set; }


        /// <summary> 
        ///The ID of the person you are trying to pay, Being used for paying the Commission
        ///</summary> 
        public string Code { get; set; }

        public int RegionID { get; set; }
        public int RequesterClassId { get; set; }
        public int DistributerId { get; set; }
        public int SegmentId { get; set; }
        public int ProcessRequesterID { get; set; }
        public int RequesterPayoutId { get; set; }
        public int PostpaidTarget { get; set; }
        public int PrepaidTarget { get; set; }

        public DateTime PrepaidTargetStartDate { get; set; }

        public DateTime PrepaidTargetEndDate { get; set; }

        /// <summary> 
        /// This would only be required if the commission will be paid to the phone.
        /// </summary> 
        public string? CommissionPrepaidMSISDN { get; set; }

        /// <summary> 
        /// This would only be required if the payment method was e-reload.
        /// </summary> 
        public string? EReloadAccountNumber { get; set; }

        /// <summary> 
        /// This would only be required if the payment method was RefillMSISDN.
        /// </summary> 
        public string? RefillMSISDN { get; set; }
        public bool IsMonthlyCommission { get; set; }
        /// <summary> 
        /// Defaults to true, which serves the English page
        /// </summary> 
        public bool LanguagePreferenceIsEnglish { get; set; } = true;


    }


    /// <summary>
    /// Outcome for one payout transaction. RunAsync serializes the list of these to JSON in the
    /// context data.
    /// </summary>
    public class ResultPayoutTransaction
    {
        public long PayoutTransactionId { get; set; }
        /// <summary>
        /// Number of gateway calls the payout was split into. It stays 0 when no call was made.
        /// </summary>
        public int IterationNumber { get; set; }


        public string Payload { get; set; }

        public DateTime? LastUpdateDate { get; set; }

        public byte PaymentStatusId { get; set; }

        /// <summary>
        /// Also true for final non-paid states such as InvalidDestination,
        /// UnknownEReloadAccountNumber and OrphanCommissions, not only for Completed.
        /// </summary>
        public bool PaymentIsCompleted { get; set; }

        public bool IsSendSMS { get; set; }
        public string SMSMessage { get; set; }
    }
}
