/*
 * Selects payout transactions that still need handling, settles each one and reports the outcome
 * back to the plugin host as JSON. RunAsync queries Created and WaitingReimbursement payouts plus
 * InvalidDestination and Faild payouts created in a one-day window ending at the start of
 * yesterday, groups them by cycle transaction, reads each cycle's run date and hands each payout
 * to ProcessPendingPaymentTransactionRecordAlbevex. That method marks the payout Completed and
 * commits it through the shared unit of work, returning a ResultPayoutTransaction that RunAsync
 * collects. ProcessPendingPaymentTransactionRecord holds a fuller flow that pays by counter
 * (refill MSISDN or eReload) or by points through the IntegrationPaymentGateway_ methods, which
 * append a line to a text file and return 0, and then sets the payout status from the response
 * codes. Stage timings are written to the database log before the result bag is filled.
 */
using EVBERO.CommissionEngine.Common.DataContract;
using EVBERO.CommissionEngine.Core.Domain;
using EVBERO.CommissionEngine.Core.Persistence.Interfaces;
using EVBERO.CommissionEngine.ExternalIntegrations;
using EVBERO.CommissionEngine.Plugins.PayoutManager.ProcessPayment.Dtos;
using EVBERO.PluginHost.Common.DataContract;
using EVBERO.PluginHost.Common.DataContract.Adapter;
using EVBERO.PluginHost.Common.DataContract.Plugin;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using AutoMapper;
using System.Diagnostics;

namespace EVBERO.CommissionEngine.Plugins.PayoutManager.ProcessPayment
{
    /// <summary>
    /// Host entry point; every method here shares the injected unit of work, staging payout updates
    /// on it and committing once per processed transaction with CompleteAsync.
    /// </summary>
    public class Plugin : IBasePluginAsync
    {
        #region Properties
        private int _pluginID;
        /// <summary>
        /// Supplies the repositories (payouts, cycles, schemas, logs) and the CompleteAsync commit
        /// that each processing method calls after staging its updates.
        /// </summary>
        private readonly IUnitOfWork unitOfWork;
        public int PluginID { get => _pluginID; set => _pluginID = value; }
        #endregion

        #region Constructor
        public ILogger Logger { get; }
        public Plugin(IUnitOfWork unitOfWork, ILogger<Plugin> logger, IMapper mapper)
        {
            this.unitOfWork = unitOfWork;
            this.Logger = logger;
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Builds one AdapterResult for the whole run. On success ContextData gets the JSON list
        /// under Plugin_Process_Key_ProcessPayment and the success status; on any exception that
        /// escapes, it gets the failed status and the exception message instead, and the JSON key
        /// is not added. Failures inside a single transaction are caught by the per-transaction
        /// method, so the outer catch mostly sees query, cycle lookup, logging or serialization
        /// errors.
        /// </summary>
        public async Task<AdapterResult> RunAsync(DataBag<object> adapterDataBag)
        {


            // Stage timers: RDate1 covers the query, while RDate2 and RDate3 are overwritten on
            // each pass, so they end up holding only the last transaction's and the last cycle's
            // duration.
            TimeSpan RDate0 = TimeSpan.Zero;
            TimeSpan RDate1 = TimeSpan.Zero;
            TimeSpan RDate2 = TimeSpan.Zero;
            TimeSpan RDate3 = TimeSpan.Zero;



            // Created before the try so the success and failure paths fill and return the same
            // object.
            AdapterResult result = new AdapterResult();
            try
            {
                var stDate0 = DateTime.Now;

                RDate0 = DateTime.Now - stDate0;


                // Local clock time, so the retry window below is measured from the server's local
                // midnight.
                var currentDate = DateTime.Now;
                // Midnight at the start of yesterday: a run at 10:30 on day D gives 00:00 on D-1.
                var dayBackDateTime = new DateTime(currentDate.Year, currentDate.Month, currentDate.Day).AddDays(-1);
                // Accumulates results across all cycles; stays empty, and serializes as "[]", when
                // nothing matches the query.
                List<ResultPayoutTransaction> resultPayoutTransactions = new List<ResultPayoutTransaction>();



                // Width of the retry window for InvalidDestination and Faild payouts.
                int invalidPaymentDestinationTransactionsPeriodTimeInDays = 1;

                // With a width of 1, a run on day D gives 00:00 on D-2, so together with
                // dayBackDateTime the window is [D-2 00:00, D-1 00:00): only failures created on
                // the day before yesterday are retried.
                DateTime invalidDestinationMinDate = dayBackDateTime.AddDays(-invalidPaymentDestinationTransactionsPeriodTimeInDays);

                var stDate1 = DateTime.Now;

                // Created and WaitingReimbursement payouts are taken whatever their age;
                // InvalidDestination and Faild payouts only when CreatedDate falls inside the
                // window. The second argument asks for each payout's CommissionTransaction to come
                // along, which the Points branch reads for its agent list.
                var needProcessingPayouts = await unitOfWork.PayoutTransactions.ListAllAsync(p => p.PaymentStatusId == ((byte)PayoutTransactionStatus.Created) || p.PaymentStatusId == ((byte)PayoutTransactionStatus.WaitingReimbursement) || ((p.PaymentStatusId == ((byte)PayoutTransactionStatus.InvalidDestination) || p.PaymentStatusId == ((byte)PayoutTransactionStatus.Faild)) && p.CreatedDate >= invalidDestinationMinDate && p.CreatedDate < dayBackDateTime), x => x.CommissionTransaction);


                RDate1 = DateTime.Now - stDate1;

                // Grouping lets each cycle's run date be fetched once for all its payouts; groups
                // come in the order their CycleTransactionID first appears in the query results.
                var groupedPayouts = needProcessingPayouts.GroupBy(p => p.CycleTransactionID);
                foreach (var cyclePayouts in groupedPayouts)
                {

                    List<PayoutTransaction> payoutTransactions = cyclePayouts.ToList();

                    // If this lookup yields no cycle, the next line throws and the outer catch
                    // reports the whole run as failed, even though payouts from earlier groups
                    // have already been committed.
                    var cycleTransaction = await unitOfWork.CycleTransactions.GetByIdAsync(cyclePayouts.Key);

                    // RunDateTime must have a value; .Date drops the time, giving the cycle date
                    // passed down with each payout.
                    var cycleTransactionDate = cycleTransaction.RunDateTime.Value.Date;

                    var stDate3 = DateTime.Now;



                    foreach (var transaction in payoutTransactions)
                    {

                        var stDate2 = DateTime.Now;


                        // Each call stages and commits its own payout, so results are added one by
                        // one as transactions settle.
                        var resultProcess = await ProcessPendingPaymentTransactionRecordAlbevex(transaction, null, cycleTransactionDate);
                        resultPayoutTransactions.Add(resultProcess);


                        RDate2 = DateTime.Now - stDate2;
                    }


                    RDate3 = DateTime.Now - stDate3;
                }



                // Seconds and Milliseconds are TimeSpan components, not totals: a stage of 75.2
                // seconds logs as S:15 MS: 200, with the minute dropped.
                await this.unitOfWork.Logs.LogToDb(this.unitOfWork.Logs.SourceName ?? "", LogType.Debug, $"Log Time Performance RDate0 S:{RDate0.Seconds} MS: {RDate0.Milliseconds}", "");
                await this.unitOfWork.Logs.LogToDb(this.unitOfWork.Logs.SourceName ?? "", LogType.Debug, $"Log Time Performance RDate1 S:{RDate1.Seconds} MS: {RDate1.Milliseconds}", "");
                await this.unitOfWork.Logs.LogToDb(this.unitOfWork.Logs.SourceName ?? "", LogType.Debug, $"Log Time Performance RDate2 S:{RDate2.Seconds} MS: {RDate2.Milliseconds}", "");
                await this.unitOfWork.Logs.LogToDb(this.unitOfWork.Logs.SourceName ?? "", LogType.Debug, $"Log Time Performance RDate3 S:{RDate3.Seconds} MS: {RDate3.Milliseconds}", "");


                // Serialized after the loop, so the host receives one JSON array holding every
                // payout's result in processing order.
                string jsonString = JsonConvert.SerializeObject(resultPayoutTransactions);
                result.ResultBag.ContextData.Add(Constant.Plugin_Process_Key_ProcessPayment, jsonString);
                result.ResultBag.ContextData.Add(Constant.Plugin_Process_Status, Constant.Plugin_Process_Status_Success);
            }
            catch (Exception ex)
            {
                // The failure reason is the top-level exception message only.
                result.ResultBag.ContextData.Add(Constant.Plugin_Process_Status, Constant.Plugin_Process_Status_Faild);
                result.ResultBag.ContextData.Add(Constant.Plugin_Process_Status_Faild_Reason, ex.Message);
            }

            return result;

        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Copies every channel member returned by LookupsIntegration.GetChannelMembers into a
        /// RequesterDto, field by field with no filtering; an empty member list gives an empty
        /// result.
        /// </summary>
        private async Task<List<RequesterDto>> GetListRequester()
        {
            var ChannelMembers = await LookupsIntegration.GetChannelMembers();

            List<RequesterDto> lstRequesters = new List<RequesterDto>();

            foreach (var item in ChannelMembers)
            {
                lstRequesters.Add(new RequesterDto()
                {
                    Code = item.Code,
                    CommissionPrepaidMSISDN = item.CommissionPrepaidMSISDN,
                    DistributerId = item.DistributerId,
                    Id = item.Id,
                    EReloadAccountNumber = item.EReloadAccountNumber,
                    IsMonthlyCommission = item.IsMonthlyCommission,
                    Name = item.Name,
                    PostpaidTarget = item.PostpaidTarget,
                    PrepaidTarget = item.PrepaidTarget,
                    PrepaidTargetEndDate = item.PrepaidTargetEndDate,
                    LanguagePreferenceIsEnglish = item.LanguagePreferenceIsEnglish,
                    PrepaidTargetStartDate = item.PrepaidTargetStartDate,
                    ProcessRequesterID = item.ProcessRequesterID,
                    RefillMSISDN = item.RefillMSISDN,
                    RegionID = item.RegionID,
                    RequesterClassId = item.RequesterClassId,
                    RequesterPayoutId = item.RequesterPayoutId,
                    SegmentId = item.SegmentId
                });
            }

            return lstRequesters;
        }

        /// <summary>
        /// Settles a payout without contacting any gateway: it sets status Completed, stamps
        /// LastUpdateDate, clears Payload, stages the update, probes the schema for the SMS flag
        /// and commits. On success the result carries the payout ID, IterationNumber 1, the empty
        /// payload, the date-only update time, the status and PaymentIsCompleted true. If staging
        /// or committing throws, the outer catch returns a result with only IsSendSMS false and
        /// PaymentStatusId Faild, leaving PayoutTransactionId at 0.
        /// </summary>
        private async Task<ResultPayoutTransaction> ProcessPendingPaymentTransactionRecordAlbevex(PayoutTransaction transaction, RequesterDto requester, DateTime cycleTransactionDate)
        {
            bool paymentIsCompleted = false;

            ResultPayoutTransaction result = new();


            try
            {

                // Set before any work, so PaymentIsCompleted is true whenever the try block runs
                // to the end.
                paymentIsCompleted = true;

                transaction.PaymentStatusId = ((byte)PayoutTransactionStatus.Completed); //Completed
                transaction.LastUpdateDate = DateTime.Now;
                transaction.Payload = "";

                await unitOfWork.PayoutTransactions.UpdateAsync(transaction);


                // The status was just set to Completed, so this block runs whenever UpdateAsync
                // returned normally.
                if (transaction.PaymentStatusId == ((byte)PayoutTransactionStatus.Completed))
                {
                    try
                    {
                        var msgLanguageId = 1;

                        // Blocks on the async lookup through .Result; a null SchemaID or a failed
                        // lookup throws here and is caught just below, clearing IsSendSMS without
                        // affecting the payout status.
                        var schema = unitOfWork.Schemas.GetSchemasIncludeBySchemaID(transaction.SchemaID.Value).Result;

                        result.IsSendSMS = true;



                    }
                    catch (Exception ex)
                    {
                        result.IsSendSMS = false;
                    }
                }
                // Commits the staged Completed status; an exception here goes to the outer catch
                // and the result reports Faild.
                await unitOfWork.CompleteAsync();
                result.PayoutTransactionId = transaction.ID;
                result.IterationNumber = 1;
                result.Payload = transaction.Payload;
                if (transaction.LastUpdateDate.HasValue)
                {
                    var LastUpdateDate = transaction.LastUpdateDate.Value;

                    // Keeps only the date part: an update at 14:37 is reported as 00:00 of the
                    // same day.
                    result.LastUpdateDate = new DateTime(LastUpdateDate.Year, LastUpdateDate.Month, LastUpdateDate.Day);
                }
                result.PaymentStatusId = transaction.PaymentStatusId;
                result.PaymentIsCompleted = paymentIsCompleted;

            }
            catch (Exception ex)
            {
                result.IsSendSMS = false;
                result.PaymentStatusId = (byte)PayoutTransactionStatus.Faild;



            }

            return result;

        }


        /// <summary>
        /// Pays one payout according to its schema's PaymentMethod and sets its status from the
        /// outcome. With a null requester nothing is read or saved and an all-default result is
        /// returned. Counter pays the requester's MSISDN or eReload account, Points adds points for
        /// the payout's dealer; a method other than these two leaves the status unchanged but still
        /// commits and returns IterationNumber 0. Exceptions in the payment steps are mapped to
        /// WaitingReimbursement or Faild by the catch.
        /// </summary>
        private async Task<ResultPayoutTransaction> ProcessPendingPaymentTransactionRecord(PayoutTransaction transaction, RequesterDto requester, DateTime cycleTransactionDate)
        {
            bool paymentIsCompleted = false;
            string payLoad = string.Empty;

            // Fallback used when the requester has no commission or refill MSISDN; the
            // RefillMSISDN case compares against it to choose InvalidDestination instead of
            // paying.
            string defaultRefillMsisdn = "27000000000";

            // Largest amount sent in one gateway call; larger payouts are split into chunks of
            // this size.
            string MaxAmount = "100";

            double payoutTransaction_MaxAmount = double.Parse(MaxAmount);

            string senderMSISDN = "MSISDN";

            string countryCode = "968";

            // Number of gateway calls made for this payout; copied into the result.
            var iterationNumber = 0;

            // Collects the gateway response codes for the current refill payout so they can be
            // checked together.
            List<int> responseCodeList = new List<int>();

            ResultPayoutTransaction result = new();

            if (requester != null)
            {
                // Runs outside the try, so a null SchemaID or a failed schema lookup propagates to
                // the caller without a status change.
                var transactionSchema = await unitOfWork.Schemas.GetByIdAsync(transaction.SchemaID.Value);

                var paymentMethod = (PaymentMethod)transactionSchema.PaymentMethod;

                try
                {
                    // Prefers CommissionPrepaidMSISDN, then RefillMSISDN, then the fallback; an
                    // empty string is not null and is used as it stands.
                    var dealerMsisdn = (requester.CommissionPrepaidMSISDN ?? requester.RefillMSISDN) ?? defaultRefillMsisdn;

                    switch (paymentMethod)
                    {
                        case (PaymentMethod.Counter):

                            // A RequesterPayoutId of 0 throws before any payment; the catch sees
                            // paymentIsCompleted false and marks the payout Faild with this
                            // message as Payload.
                            if (requester.RequesterPayoutId == 0)
                            {
                                throw new Exception($"Payment faild for {dealerMsisdn} because of missing fill the value of RequesterPayoutId");
                            }

                            // Values matching neither RefillMSISDN nor eReload skip both cases,
                            // leaving the status as it was, though the payout is still staged for
                            // update.
                            var dealerPayoutLocationMethod = (DealerPayoutMethod)requester.RequesterPayoutId;

                            switch (dealerPayoutLocationMethod)
                            {
                                case (DealerPayoutMethod.RefillMSISDN):

                                    // Paying only when a real MSISDN was found; the fallback value
                                    // means no destination exists.
                                    if (dealerMsisdn != defaultRefillMsisdn)
                                    {
                                        payLoad = PaymentMethod.Counter.ToString();
                                        var transactionAmount = transaction.Amount;

                                        // Amounts up to the cap go out in one call using the plain
                                        // transaction ID as the transaction number.
                                        if (transactionAmount <= payoutTransaction_MaxAmount)
                                        {

                                            var responseCode = IntegrationPaymentGateway_AdjustAccountBalancePGW(dealerMsisdn, Convert.ToDecimal(transactionAmount), transaction.ID.ToString());
                                            responseCodeList.Add(responseCode);

                                            iterationNumber = 1;

                                        }
                                        else
                                        {

                                            // The number of chunks is the amount divided by the
                                            // cap, rounded up: 250 gives 3.
                                            double iterationLoopMax = GetIterationNumber(transactionAmount, payoutTransaction_MaxAmount);

                                            iterationNumber = int.Parse(iterationLoopMax.ToString());


                                            // Each chunk gets a transaction number of the form
                                            // ID_index. For 250 the calls send 100 (ID_0), 100
                                            // (ID_1) and 50 (ID_2); for exactly 200 they send 100
                                            // and 100, leaving 0.
                                            for (int adjustmentIteration = 0; adjustmentIteration < iterationLoopMax; adjustmentIteration++)
                                            {

                                                var transactionNo = transaction.ID.ToString() + "_" + adjustmentIteration.ToString();

                                                if (transactionAmount >= payoutTransaction_MaxAmount)
                                                {

                                                    var adjustResponseCode = IntegrationPaymentGateway_AdjustAccountBalancePGW(dealerMsisdn, Convert.ToDecimal(payoutTransaction_MaxAmount), transactionNo);
                                                    responseCodeList.Add(adjustResponseCode);

                                                    transactionAmount = transactionAmount - payoutTransaction_MaxAmount;
                                                }
                                                else
                                                {

                                                    var adjustResponseCode = IntegrationPaymentGateway_AdjustAccountBalancePGW(dealerMsisdn, Convert.ToDecimal(transactionAmount), transactionNo);
                                                    responseCodeList.Add(adjustResponseCode);

                                                }

                                                // Only the first chunk is checked inside the loop: a
                                                // rejected first call throws before any further
                                                // chunk is sent. Later chunks are checked after the
                                                // loop. The accepted codes are 0 and 7.
                                                if (adjustmentIteration == 0)
                                                {
                                                    if (!(responseCodeList.Count > 0 && responseCodeList.All(code => code == 0 || code == 7)))
                                                    {
                                                        throw new Exception($"Payment faild for {dealerMsisdn} With response Code {string.Join(", ", responseCodeList.ToArray())}");
                                                    }
                                                }

                                            }

                                        }

                                        // Every recorded code must be 0 or 7 for the payout to
                                        // become Completed with Payload "Counter"; otherwise the
                                        // exception leaves paymentIsCompleted false, so the catch
                                        // marks it Faild.
                                        if (responseCodeList.Count > 0 && responseCodeList.All(code => code == 0 || code == 7))
                                        {
                                            paymentIsCompleted = true;

                                            transaction.PaymentStatusId = ((byte)PayoutTransactionStatus.Completed);
                                            transaction.LastUpdateDate = DateTime.Now;
                                            transaction.Payload = payLoad;
                                        }
                                        else
                                        {
                                            throw new Exception($"Payment faild for {dealerMsisdn} With response Code {string.Join(", ", responseCodeList.ToArray())}");
                                        }
                                    }
                                    else
                                    {
                                        // The flag is set even though nothing was paid. Payload is
                                        // left as it was and the status becomes
                                        // InvalidDestination, which the next days' runs can pick
                                        // up again inside their retry window.
                                        paymentIsCompleted = true;
                                        // Missing RefillMSISDN
                                        transaction.PaymentStatusId = ((byte)PayoutTransactionStatus.InvalidDestination);
                                        transaction.LastUpdateDate = DateTime.Now;
                                    }

                                    responseCodeList.Clear();

                                    break;

                                case (DealerPayoutMethod.eReload):

                                    // An empty or null account number gives
                                    // UnknownEReloadAccountNumber with no gateway call.
                                    if (!string.IsNullOrEmpty(requester.EReloadAccountNumber))
                                    {
                                        payLoad = PaymentMethod.Counter.ToString();
                                        // The whole amount goes in one call; unlike the refill
                                        // case only response code 0 is accepted.
                                        int responseCode = IntegrationPaymentGateway_CreditCommissionByEReload(requester.EReloadAccountNumber, dealerMsisdn, Convert.ToDecimal(transaction.Amount), transaction.ID.ToString());
                                        if (responseCode == 0)
                                        {
                                            paymentIsCompleted = true;

                                            transaction.PaymentStatusId = ((byte)PayoutTransactionStatus.Completed);
                                            transaction.LastUpdateDate = DateTime.Now;
                                            transaction.Payload = payLoad;

                                            iterationNumber = 1;
                                        }
                                        else
                                        {
                                            throw new Exception($"eReload Payment faild for {requester.Code},EReload {requester.EReloadAccountNumber} With response Code {responseCode.ToString()}");
                                        }
                                    }
                                    else
                                    {
                                        paymentIsCompleted = true;
                                        // Missing eReloadAccountNumber
                                        transaction.PaymentStatusId = ((byte)PayoutTransactionStatus.UnknownEReloadAccountNumber);
                                        transaction.LastUpdateDate = DateTime.Now;
                                    }

                                    break;
                            }


                            // Staged for every Counter outcome that did not throw; if this throws
                            // after paymentIsCompleted was set, the catch moves the payout to
                            // WaitingReimbursement.
                            await unitOfWork.PayoutTransactions.UpdateAsync(transaction);


                            break;

                        case (PaymentMethod.Points):
                            // A null, empty or whitespace dealer code makes the payout
                            // OrphanCommissions instead of adding points.
                            var dealerCode = transaction.DealerCode;

                            if (!string.IsNullOrWhiteSpace(dealerCode))
                            {
                                payLoad = PaymentMethod.Points.ToString();

                                // Distinct UpdatedBy values of the evaluation results joined by
                                // commas: results updated by A, B and A again give "A,B". A
                                // missing CommissionTransaction or EvaluationResults throws here
                                // and the payout is marked Faild.
                                var agent = string.Join(',', transaction.CommissionTransaction.EvaluationResults.Select(er => er.UpdatedBy).Distinct().ToList());

                                // The cast truncates the amount toward zero, so 12.9 is sent as 12
                                // points.
                                int responseCode = IntegrationPaymentGateway_AddPoints(agent, transaction.DealerCode, transaction.SalesPersonCode, (int)transaction.Amount, transaction.ID.ToString());
                                if (responseCode == 0)
                                {
                                    paymentIsCompleted = true;

                                    transaction.PaymentStatusId = ((byte)PayoutTransactionStatus.Completed);
                                    transaction.LastUpdateDate = DateTime.Now;
                                    transaction.Payload = payLoad;

                                    iterationNumber = 1;
                                }
                                else
                                {
                                    throw new Exception($"Add points faild for dealer {dealerCode} With response Code {responseCode.ToString()}");
                                }
                            }




                            else
                            {

                                paymentIsCompleted = true;
                                // Missing dealer code
                                transaction.PaymentStatusId = ((byte)PayoutTransactionStatus.OrphanCommissions); //Orphan
                                transaction.LastUpdateDate = DateTime.Now;
                            }

                            await unitOfWork.PayoutTransactions.UpdateAsync(transaction);


                            break;

                    }


                    // An SMS is attempted only for payouts that reached Completed in this call.
                    // The cycle date is formatted with ToShortDateString, which follows the
                    // current culture. Any failure clears IsSendSMS and leaves the payment result
                    // as it is.
                    if (transaction.PaymentStatusId == ((byte)PayoutTransactionStatus.Completed))
                    {
                        try
                        {
                            var schema = unitOfWork.Schemas.GetSchemasIncludeBySchemaID(transaction.SchemaID.Value).Result;

                            result.IsSendSMS = await NotificationIntegration.SendSMS(transaction.DealerCode, transaction.Amount, cycleTransactionDate.ToShortDateString(), schema.NotificationID);
                        }
                        catch (Exception)
                        {
                            result.IsSendSMS = false;
                        }
                    }




                }
                catch (Exception ex)
                {
                    // paymentIsCompleted is true only when the exception came after a payout had
                    // been settled or given a final status, for example from UpdateAsync. Counter
                    // payouts then become WaitingReimbursement; Points payouts call RemovePoints
                    // and move to WaitingReimbursement only on code 0, otherwise the status set in
                    // the try stays. An exception thrown in this block leaves the method.
                    if (paymentIsCompleted)
                    {

                        switch (paymentMethod)
                        {
                            case PaymentMethod.Counter:


                                transaction.PaymentStatusId = ((byte)PayoutTransactionStatus.WaitingReimbursement); //Failed with successful debit

                                transaction.LastUpdateDate = DateTime.Now;
                                transaction.Payload = payLoad;

                                await unitOfWork.PayoutTransactions.UpdateAsync(transaction);

                                break;



                            case PaymentMethod.Points:

                                var agent = string.Join(',', transaction.CommissionTransaction.EvaluationResults.Select(er => er.UpdatedBy).Distinct().ToList());

                                int responseCode = IntegrationPaymentGateway_RemovePoints(agent, transaction.DealerCode, transaction.SalesPersonCode, (int)transaction.Amount, transaction.ID.ToString());
                                if (responseCode == 0)
                                {

                                    transaction.PaymentStatusId = ((byte)PayoutTransactionStatus.WaitingReimbursement); //Failed with successful debit

                                    transaction.LastUpdateDate = DateTime.Now;
                                    transaction.Payload = payLoad;

                                    await unitOfWork.PayoutTransactions.UpdateAsync(transaction);
                                }
                                break;

                        }

                    }
                    else
                    {

                        // No payment was settled, so the payout is marked Faild and the exception
                        // text is kept as Payload, for example "Payment faild for ... With
                        // response Code 3, 0".
                        transaction.PaymentStatusId = ((byte)PayoutTransactionStatus.Faild); //Faild
                        transaction.LastUpdateDate = DateTime.Now;
                        transaction.Payload = ex.Message;


                        await unitOfWork.PayoutTransactions.UpdateAsync(transaction);
                    }


                }



                // Commits whatever the try or the catch staged for this payout, on both paths.
                await unitOfWork.CompleteAsync();

                result.PayoutTransactionId = transaction.ID;
                // 1 for a single refill, eReload or points call, the chunk count for a split
                // refill, and 0 when no call settled the payout.
                result.IterationNumber = iterationNumber;
                result.Payload = transaction.Payload;
                if (transaction.LastUpdateDate.HasValue)
                {
                    var LastUpdateDate = transaction.LastUpdateDate.Value;

                    // Date only: an update at 14:37 is reported as 00:00 of that day.
                    result.LastUpdateDate = new DateTime(LastUpdateDate.Year, LastUpdateDate.Month, LastUpdateDate.Day);
                }
                result.PaymentStatusId = transaction.PaymentStatusId;
                result.PaymentIsCompleted = paymentIsCompleted;
            }

            return result;

        }

        /// <summary>
        /// Appends one line such as "RefillMsisdn : X , Amount : 100 , TransactionNo : 42_0" to a
        /// fixed file and returns 0, which the refill checks accept. File.AppendText creates the
        /// file if needed but throws if the folder does not exist, which the caller's catch turns
        /// into a Faild payout.
        /// </summary>
        private int IntegrationPaymentGateway_AdjustAccountBalancePGW(string refillMsisdn, decimal amount, string transactionNo)
        {

            var path = @"C:\Integration\AdjustAccountBalancePGW.txt";

            using (StreamWriter writer = File.AppendText(path))
            {

                string text = "RefillMsisdn : " + refillMsisdn;
                text += " , Amount : " + amount.ToString();
                text += " , TransactionNo : " + transactionNo;
                writer.WriteLine(text);
                writer.Close();

                return 0;
            }
        }

        /// <summary>
        /// Appends the eReload account, MSISDN, amount and transaction number as one line to its
        /// own file and returns 0, the only code the eReload branch accepts.
        /// </summary>
        private int IntegrationPaymentGateway_CreditCommissionByEReload(string eReloadAccountNumber, string dealerMsisdn, decimal amount, string transactionNo)
        {

            var path = @"C:\Integration\CreditCommissionByEReload.txt";

            using (StreamWriter writer = File.AppendText(path))
            {

                string text = "EReloadAccountNumber : " + eReloadAccountNumber;
                text += " , DealerMsisdn : " + dealerMsisdn;
                text += " , Amount : " + amount.ToString();
                text += " , TransactionNo : " + transactionNo;
                writer.WriteLine(text);
                writer.Close();

                return 0;
            }
        }
        /// <summary>
        /// Appends sender, MSISDN and message as one line to a fixed file and returns true once the
        /// write finishes.
        /// </summary>
        private bool Integration_SendSMS(string sender, string msisdn, string message)
        {

            var path = @"C:\Integration\SendSMS.txt";

            using (StreamWriter writer = File.AppendText(path))
            {

                string text = "Sender : " + sender;
                text += " , Msisdn : " + msisdn;
                text += " , message : " + message;
                writer.WriteLine(text);
                writer.Close();
            }

            return true;
        }

        /// <summary>
        /// Writes the same five fields as AddPoints to a separate file and returns 0, which lets
        /// the Points branch of the catch move the payout to WaitingReimbursement.
        /// </summary>
        private int IntegrationPaymentGateway_RemovePoints(string agent, string dealerCode,string saleManCode, int amount, string referenceID)
        {

            var path = @"C:\Integration\RemovePoints.txt";

            using (StreamWriter writer = File.AppendText(path))
            {

                string text = "Agent : " + agent;
                text += " , Dealer Code : " + dealerCode;
                text += " , SaleMan Code : " + saleManCode;
                text += " , Amount : " + amount.ToString();
                text += " , ReferenceID : " + referenceID;
                writer.WriteLine(text);
                writer.Close();

                return 0;
            }
        }

        /// <summary>
        /// Appends agent list, dealer code, salesperson code, whole-point amount and reference ID
        /// as one line and returns 0, so the Points branch treats the call as accepted.
        /// </summary>
        private int IntegrationPaymentGateway_AddPoints(string agent, string dealerCode, string saleManCode, int amount, string referenceID)
        {

            var path = @"C:\Integration\AddPoints.txt";

            using (StreamWriter writer = File.AppendText(path))
            {

                string text = "Agent : " + agent;
                text += " , Dealer Code : " + dealerCode;
                text += " , SaleMan Code : " + saleManCode;
                text += " , Amount : " + amount.ToString();
                text += " , ReferenceID : " + referenceID;
                writer.WriteLine(text);
                writer.Close();

                return 0;
            }
        }

        /// <summary>
        /// Rounds the quotient up so a partial chunk still counts: 250/100 gives 3, 200/100 gives 2
        /// and 100.01/100 gives 2.
        /// </summary>
        private double GetIterationNumber(double transactionAmount, double paymentMaxAmount)
        {

            return Math.Ceiling(transactionAmount / paymentMaxAmount);
        }

        #endregion
    }
}
