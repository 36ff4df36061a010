/*
 * Sends an outbox item to each recipient that has not yet succeeded, with the actual transmission
 * left to a subclass, and records the outcome. Send first counts retries, then calls SendItem. It
 * turns each returned report, or a thrown exception, into recipient states and acknowledge
 * timestamps. It then sets the item state: Sent when every recipient succeeded, Error on a
 * synchronous call or once retries are exhausted. An Error item is either requeued or written to
 * an error table, may have its corrupt file archived, and may trigger an administrator
 * notification. The item is persisted last, and all paths share the static MaxNumberOfRetries read
 * from configuration.
 */
namespace Fenlalio.Communication.Library.DispatcherAgent
{
    #region NameSpace Reference

    using System.Collections.Generic;
    using Fenlalio.CommonLibrary.Entities.Communications;
    using Fenlalio.CommonLibrary.Entities;
    using System;
    using System.Configuration;
    using Fenlalio.CommonLibrary.Helpers;
    using System.Linq;
    using Fenlalio.CommonLibrary.Collections;
    using NextWay.Services.Community.Contracts.Administration;
    using Fenlalio.CommonLibrary.SOA;
    using Fenlalio.CommonLibrary.Common;
    using System.Text;
    using Fenlalio.CommonLibrary.Entities.Common;
    using Fenlalio.CommonLibrary.Entities.Documents;
    using Fenlalio.CommonLibrary.Entities.Vortalreceiver;
    using System.Xml;
    using Fenlalio.CommonLibrary.Common.Helpers;
    using Fenlalio.CommonLibrary.EntitiesBase.Helpers;

    #endregion

    /// <summary>
    /// Subclasses only implement SendItem; all retry counting, state changes and persistence stay
    /// in Send, so a subclass reports outcomes through DeliveryReport objects instead of touching
    /// recipient states itself.
    /// </summary>
    public abstract class DispatcherAgentBase : IDispatcherAgent
    {
        #region Constructors and Destructors

        static DispatcherAgentBase()
        {
            // Runs once per process, before the class is first used. A missing MaxRetryCount
            // setting converts to 0, which sends every failed asynchronous attempt straight to
            // Error; text that is not an integer makes the type initializer throw.
            MaxNumberOfRetries = Convert.ToInt32(ConfigurationManager.AppSettings["MaxRetryCount"]);
        }

        #endregion

        #region Fields

        /// <summary>
        /// Compared with item.RetryCounter twice: in Send to choose Error, and in
        /// ProcessOutboxItemError to choose between requeueing and the error table.
        /// </summary>
        protected static readonly int MaxNumberOfRetries;

        #endregion

        #region IDispatcherAgent Members

        public bool Send(long itemId, bool isAsyncCall)
        {
            // Loads the item by id and runs the same path as a caller that already holds the item.
            var outboxItem = OutboxItem.Repository.GetById(itemId);
            return Send(outboxItem, isAsyncCall);
        }

        public bool Send(OutboxItem item, bool isAsyncCall)
        {
            // Last retry status initially false, to later decide whether or not to increment ItemRetryCounter
            bool decisionControlRecipientsFailed = false;

            // Recipients that have not been sent successfully yet
            var recipientsNotSent = new List<CommunicationAddress>();

            #region Update item recipients status (if not sent yet) 
            // Example: recipients A (SentSuccess), B and C (SentFailure), D (any other state). A
            // is skipped, B and C each get RetryCounter + 1, the item gets + 1 only once, and B, C
            // and D are passed to SendItem.
            foreach (CommunicationAddress recipient in item.Recipients)
            {
                // Retry to send only if the itemState is not sent
                if (recipient.State == CommunicationAddressStateEnum.SentSuccess)
                    continue;

                // Add to an identity list
                recipientsNotSent.Add(recipient);

                // Only a recipient that failed before counts as a retry; a first attempt for a new
                // recipient leaves the counters unchanged.
                if (recipient.State == CommunicationAddressStateEnum.SentFailure)
                {
                    recipient.RetryCounter++;

                    // Only increment once the retry counter of the whole item, regardless the number of recipients
                    if (!decisionControlRecipientsFailed)
                    {
                        item.RetryCounter++;
                        decisionControlRecipientsFailed = true;
                    }
                }
            }
            #endregion 

            // Filled either by the subclass or by the catch block, so the status loop below runs
            // the same way after a thrown exception.
            IEnumerable<DeliveryReport> reports = null;

            try
            {
                reports = SendItem(item, recipientsNotSent, isAsyncCall);
            }
            catch (Exception exc)
            {
                // An exception from SendItem marks every pending recipient as failed, each with
                // the full message chain and stack trace. The item then follows the normal retry
                // and error handling instead of leaving Send.
                List<DeliveryReport> errorReports = new List<DeliveryReport>();
                foreach (CommunicationAddress recipient in recipientsNotSent)
                {
                    errorReports.Add(new DeliveryReport
                    {
                        HasErrors = true,
                        ErrorMessage = exc.GetAllMessagesAndStackTrace(),
                        RecipientIdentifier = recipient.GlobalIdentifier
                    });
                }

                reports = errorReports;
            }

            #region Update item recipients status (personnel_address / addressbook) 
            foreach (DeliveryReport report in reports)
            {
                // Only pending recipients are searched. A report for an unknown identifier, or for
                // a recipient that had already succeeded, goes to the else branch.
                var foundRecipient = recipientsNotSent.Find(rec => rec.GlobalIdentifier == report.RecipientIdentifier);
                if (foundRecipient != null)
                {
                    if (report.HasErrors)
                    {
                        foundRecipient.State = CommunicationAddressStateEnum.SentFailure;
                        // The item keeps only the last error it met among the reports, and the
                        // recipient keeps its own.
                        item.ErrorMessage = foundRecipient.ErrorMessage = report.ErrorMessage;
                        // A failing recipient moves an item that is in SentFailure back to New;
                        // the decision below may still override this.
                        if (item.State == OutboxStateEnum.SentFailure)
                        {
                            item.State = OutboxStateEnum.New;
                        }
                    }
                    else
                    {
                        foundRecipient.State = CommunicationAddressStateEnum.SentSuccess;

                        // Update Acknowledge, if needed
                        if (item.AcknowledgeType != AcknowledgeTypeEnum.None)
                        {
                            // Example: an item asking for Timestamp is stamped on a Timestamp or
                            // StateChange report. An item asking for StateChange is stamped only
                            // on a StateChange report, and an item asking for None is never
                            // stamped. The time is in UTC.
                            if ((report.AcknowledgeInfo == AcknowledgeTypeEnum.StateChange) ||
                                ((report.AcknowledgeInfo == AcknowledgeTypeEnum.Timestamp) &&
                                item.AcknowledgeType == report.AcknowledgeInfo))
                            {
                                foundRecipient.AcknowledgeTimestamp = DateTime.UtcNow;
                            }
                        }
                    }
                }
                else
                {
                    // Overwrites any error message already set on the item.
                    item.ErrorMessage = "Could not find a communication address with GlobalIdentifier = " + report.RecipientIdentifier;
                }
            }
            #endregion

            #region Update item state

            // TrueForAll holds on an empty list, so an item with no recipients becomes Sent. On an
            // asynchronous call with retries left, neither branch runs: the state stays as the
            // loop left it and the method returns false.
            if (item.Recipients.TrueForAll(rec =>
                        rec.State == CommunicationAddressStateEnum.SentSuccess))
            {
                item.State = OutboxStateEnum.Sent;
            }
            else if ((!isAsyncCall) || (item.RetryCounter >= MaxNumberOfRetries))
            {
                //Check if package is an archive. If it is than check if file is corrupt. 
                //If so, move the file to a invalid_files folder to be analysed later. 
                item.State = OutboxStateEnum.Error;
                // Starts true; the archive checks below clear it when the failure is explained by
                // signatures already existing for the file or by a file in Invalid state.
                bool sendSystemNoti = true;

                // Update the status of the item and recipients in the error tables
                this.ProcessOutboxItemError(item);

                // The Contains test limits XML parsing to archive content that holds a DataFields
                // element.
                if (item.ContentClassName == "Archive" && item.ContentData.Contains("<DataFields>"))
                {
                    var contentXml = new XmlDocument();
                    contentXml.LoadXml(item.ContentData);
                    // Expects a DataFields root element with fileHashName and fileObjectId
                    // children; the indexers return the first child element with each name.
                    var fileHashName = contentXml["DataFields"]["fileHashName"].InnerXml;
                    var signatures = Signature.Repository.GetSignatureByFileId(fileHashName);
                    if (signatures != null && signatures.Count > 0)
                    {
                        sendSystemNoti = false;
                    }
                    else
                    {
                        // The element text must parse as a 64-bit integer.
                        var fileObjectId = Convert.ToInt64(contentXml["DataFields"]["fileObjectId"].InnerXml);
                        var file = File.Repository.GetFileStateById(fileObjectId);
                        if (file != null && file.State == FileStateEnum.Invalid)
                        {
                            sendSystemNoti = false;
                            // Only the first recipient is passed, and FirstOrDefault gives null
                            // when there is none, which MoveCorruptFile accepts.
                            this.MoveCorruptFile(item.Recipients.FirstOrDefault(), fileObjectId, fileHashName);
                        }
                    }
                }

                // A notification needs all four of these: the setting present, the setting true
                // (Convert.ToBoolean throws on other text), Highest priority, and sendSystemNoti
                // still true.
                if (ConfigurationManager.AppSettings["SystemNotificationEnabled"] != null
                    && Convert.ToBoolean(ConfigurationManager.AppSettings["SystemNotificationEnabled"])
                    && item.Priority == ItemPriorityEnum.Highest)
                {
                    if (sendSystemNoti)
                    {
                        //If package is corrupt and the supplier has not yet been invited there is no need to notify the admins 
                        SendSystemNotificationRequestMessage requestMsg = new SendSystemNotificationRequestMessage(
                        new RequestMessageInfo()
                        {
                            CompanyCode = CommonSettings.SystemCompanyCode,
                            UserCode = CommonSettings.SystemUserCode,
                            ApplicationName = CommonSettings.ApplicationName
                        });
                        requestMsg.MessageSubject = "[Nextway - Warning] - An outboxitem is in failed state!";
                        // Only this content class gets the detailed body; for every other class,
                        // MessageBody stays empty and the generic body below is used.
                        if (item.ContentClassName == "Fenlalio.CommonLibrary.Entities.Vortalreceiver.FenlalioPackage")
                        {
                            requestMsg.MessageBody = @"<br>We hereby to inform that one reply/envelope sent to a request with inboxitem content: <br><br><b>" + item.ContentData +
                                "</b><br><br> from the Supplier Code: <b>" + item.CompanyCode + "</b>, are with delay problems in the \"Replies Queing System\"." +
                                "<br><br><b>Make sure to solve this issue imediately for security and legal issues mitigation with our clients!</b>";
                        }
                        if (String.IsNullOrEmpty(requestMsg.MessageBody))
                        {
                            requestMsg.MessageBody = "<b>Company: " + item.CompanyCode + "</b><br/><br/>" + item.ContentData;
                        }

                        // The using block disposes the service client after the single call.
                        using (var adminClient = new AdministrationServiceClient())
                        {
                            adminClient.SendSystemNotification(requestMsg);
                        }
                    }
                }
            }
            #endregion

            // Persisted once, after recipient states, counters, error text and item state have all
            // been set, including when the item failed.
            item.Persist();

            // The item only counts as delivered when its state is sent
            return item.State == OutboxStateEnum.Sent;
        }

        public abstract IEnumerable<DeliveryReport> SendItem(OutboxItem item, IEnumerable<CommunicationAddress> targetRecipients, bool isAsyncCall);

        #endregion

        #region Methods

        private void ProcessOutboxItemError(OutboxItem item)
        {
            // Example with MaxNumberOfRetries 3: a synchronous failure at RetryCounter 1 is
            // requeued, even though its state is already Error; at 3 or more, an error row is
            // written instead.
            if (item.RetryCounter >= DispatcherAgentBase.MaxNumberOfRetries)
            {
                // Back up the item that exceeded its maximum retries on the OutboxItemError
                this.InsertOutboxErrorMaxRetry(item);
            }
            // Requeue the item if its RetryCounter is lower than the max number of retries for items in error state 
            else
            {
                // Requeues by content class, content data, id and priority, with the priority enum
                // passed as its integer value.
                OutboxItemQueueHelper.SendToQueue(item.ContentClassName, item.ContentData, item.Id, (int)item.Priority);
            }
        }

        /// <summary>
        /// Adds one report per recipient, all sharing the same error flag, message and
        /// acknowledgement; an empty recipient list adds nothing.
        /// </summary>
        private void UpdateDeliveryReportList(List<DeliveryReport> list, IEnumerable<CommunicationAddress> recipients,
            bool hasError, string errorMsg, AcknowledgeTypeEnum ackResult)
        {
            foreach (var recipient in recipients)
            {
                list.Add(new DeliveryReport()
                    {
                        RecipientIdentifier = recipient.GlobalIdentifier,
                        HasErrors = hasError,
                        ErrorMessage = errorMsg,
                        AcknowledgeInfo = ackResult
                    });
            }
        }

        public void InsertOutboxErrorMaxRetry(OutboxItem outboxItem)
        {
            // Records the item's id, content class and priority with the ErrorMaxRetryUp state,
            // stamped with local time.
            OutboxItemError outboxItemError = new OutboxItemError()
            {
                IdOutboxItem = outboxItem.Id,
                State = ItemErrorStateEnum.ErrorMaxRetryUp,
                Timestamp = DateTime.Now,
                ContentClassName = outboxItem.ContentClassName,
                Priority = outboxItem.Priority
            };
            outboxItemError.Persist();
        }

        protected void AddSuccessToDeliveryReportList(List<DeliveryReport> list, IEnumerable<CommunicationAddress> recipients, AcknowledgeTypeEnum ackResult)
        {
            this.UpdateDeliveryReportList(list, recipients, false, null, ackResult);
        }

        /// <summary>
        /// A call with exactly three arguments binds to the overload below, because C# prefers a
        /// candidate that needs no default argument; this overload is used only when a message is
        /// passed.
        /// </summary>
        protected void AddSuccessToDeliveryReportList(List<DeliveryReport> list, CommunicationAddress recipient, AcknowledgeTypeEnum ackResult, string message = null)
        {
            this.UpdateDeliveryReportList(list, new List<CommunicationAddress> { recipient }, false, message, ackResult);
        }

        protected void AddSuccessToDeliveryReportList(List<DeliveryReport> list, CommunicationAddress recipient, AcknowledgeTypeEnum ackResult)
        {
            this.UpdateDeliveryReportList(list, new List<CommunicationAddress> { recipient }, false, null, ackResult);
        }

        protected void AddErrorsToDeliveryReportList(List<DeliveryReport> list, IEnumerable<CommunicationAddress> recipients, string errorMsg)
        {
            // Error reports always carry AcknowledgeTypeEnum.None, so they never lead to an
            // acknowledge timestamp.
            this.UpdateDeliveryReportList(list, recipients, true, errorMsg, AcknowledgeTypeEnum.None);
        }

        protected void AddErrorsToDeliveryReportList(List<DeliveryReport> list, CommunicationAddress recipient, string errorMsg)
        {
            this.UpdateDeliveryReportList(list, new List<CommunicationAddress> { recipient }, true, errorMsg, AcknowledgeTypeEnum.None);
        }

        /// <summary>
        /// Sends the corrupt file to the archive as an invalid file.
        /// </summary>
        /// <param name="recipient">The Communication Address, in order to able to see what type of 
        /// supplier address it was used to send the corrupt file.</param>
        /// <param name="fileObjectId">The file object id.</param>
        /// <param name="fileId">The file id.</param>
        private void MoveCorruptFile(CommunicationAddress recipient, long fileObjectId, string fileId)
        {
            // Does nothing without a recipient or without a NameAddress field on it.
            if (recipient != null)
            {
                var fields = recipient.Fields;
                var addressNameField = fields.FirstOrDefault(field => field.Name == AddressFieldNameEnum.NameAddress);
                if (addressNameField != null)
                {
                    // The field value must be a member name of ArchiveOperationEnum. Enum.Parse
                    // throws otherwise, and because this is outside the try, the exception reaches
                    // Send.
                    var value = (CommunicationsHelper.ArchiveOperationEnum)Enum.Parse(typeof(CommunicationsHelper.ArchiveOperationEnum), addressNameField.Value);
                    // An address that is already the InvalidFile operation is not archived again.
                    if (value != CommunicationsHelper.ArchiveOperationEnum.InvalidFile)
                    {
                        try
                        {
                            // Builds the archive request with the file id and hash name,
                            // validateWithDB set to false, and the system user and company codes;
                            // every other field is an empty string.
                            var archiveData = string.Format("<DataFields>" +
                                "<fileObjectId>{0}</fileObjectId>" +
                                "<fileHashName>{1}</fileHashName>" +
                                "<validateWithDB>{2}</validateWithDB>" +
                                "<usercode>{3}</usercode>" +
                                "<companycode>{4}</companycode>" +
                                "<originalKeyLocation>{5}</originalKeyLocation>" +
                                "<newKeyLocation>{6}</newKeyLocation>" +
                                "<documentUID>{7}</documentUID>" +
                                "<fileName>{8}</fileName>" +
                                "<fileSize>{9}</fileSize>" +
                                "<docUID>{10}</docUID>" +
                                "<docType>{11}</docType>" +
                                "</DataFields>", fileObjectId.ToString(), fileId,
                            bool.FalseString.ToLower(), CommonSettings.SystemUserCode, CommonSettings.SystemCompanyCode, String.Empty, String.Empty, String.Empty, String.Empty, String.Empty,
                            String.Empty, String.Empty);

                            // Sent under the system company code with the InvalidFile operation.
                            CommonClientDispatcher.SendToArchive(
                                                    CommonSettings.SystemCompanyCode,
                                                    CommunicationsHelper.ArchiveOperationEnum.InvalidFile,
                                                    archiveData,
                                                    true);
                        }
                        catch (Exception ex)
                        {
                            // Archive failures are only logged as a warning, so Send goes on to
                            // the notification check and persistence.
                            LogHelper.Instance.Warn(ex.GetAllMessagesAndStackTrace());
                        }
                    }
                }
            }
        }

        protected string CreateLogFailureMessage(CustomList<ValidationMessageObject> failureMessages)
        {
            StringBuilder failure = new StringBuilder();
            // Example: the messages "A" and "B" give "A" + NewLine + "B" + NewLine. A null or
            // empty list gives an empty string.
            if (failureMessages != null && failureMessages.Count > 0)
            {
                foreach (var item in failureMessages)
                {
                    failure.AppendFormat("{0}{1}", item.MessageText, Environment.NewLine);
                }
            }

            return failure.ToString();
        }


        #endregion
    }
}
