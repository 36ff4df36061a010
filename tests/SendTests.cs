/*
 * Drives DispatcherAgentBase through the factory's SMS agent and through a scripted subclass. Each
 * test checks what a send leaves behind: recipient and item states, retry counters, the queue, the
 * archive calls, the error records and the notifications. NewItem persists every item first, so
 * Send(id) can load it. Tests that pass the item object itself read the results straight from that
 * object without reloading.
 */
namespace Fenlalio.Communication.Library.DispatcherAgent.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Fenlalio.CommonLibrary.Collections;
    using Fenlalio.CommonLibrary.Entities;
    using Fenlalio.CommonLibrary.Entities.Common;
    using Fenlalio.CommonLibrary.Entities.Communications;
    using Fenlalio.CommonLibrary.Entities.Documents;
    using Fenlalio.CommonLibrary.Entities.Vortalreceiver;
    using Fenlalio.CommonLibrary.Helpers;
    using Fenlalio.CommonLibrary.SOA;
    using NextWay.Services.Community.Contracts.Administration;
    using Xunit;

    /// <summary>
    /// The tests share the stand-ins' static state, so the assembly runs them one after another
    /// (see AssemblyInfo.cs) and each starts from empty queue, archive and notification lists.
    /// App.config sets MaxRetryCount to 2 and SystemNotificationEnabled to true.
    /// </summary>
    public class SendTests
    {
        public SendTests()
        {
            OutboxItemQueueHelper.Queued.Clear();
            CommonClientDispatcher.Archived.Clear();
            AdministrationServiceClient.Notifications.Clear();
        }

        /// <summary>
        /// An agent as a library caller would write one: it hands the targets to a script, which by
        /// default fails them all.
        /// </summary>
        private class ScriptedAgent : DispatcherAgentBase
        {
            /// <summary>
            /// Receives the targets the base class chose and returns the reports the test wants.
            /// </summary>
            private readonly Func<List<CommunicationAddress>, IEnumerable<DeliveryReport>> script;

            public ScriptedAgent(Func<List<CommunicationAddress>, IEnumerable<DeliveryReport>> script = null)
            {
                // The default script fails every target, e.g. two targets give two reports with
                // HasErrors true and ErrorMessage "failed".
                this.script = script ?? (targets => targets.Select(target => Report(target, true)));
            }

            public List<CommunicationAddress> Targets { get; private set; }

            public override IEnumerable<DeliveryReport> SendItem(OutboxItem item, IEnumerable<CommunicationAddress> targetRecipients, bool isAsyncCall)
            {
                // Kept so a test can check which recipients, and in which order, the base class
                // handed over.
                Targets = targetRecipients.ToList();
                return script(Targets);
            }

            /// <summary>
            /// Exposes the protected CreateLogFailureMessage for direct testing.
            /// </summary>
            public string LogFailureMessage(CustomList<ValidationMessageObject> failureMessages)
            {
                return CreateLogFailureMessage(failureMessages);
            }
        }

        /// <summary>
        /// RecipientIdentifier is how the base matches a report to a recipient. ErrorMessage is set
        /// only on failure.
        /// </summary>
        private static DeliveryReport Report(CommunicationAddress recipient, bool hasErrors, AcknowledgeTypeEnum ack = AcknowledgeTypeEnum.None)
        {
            return new DeliveryReport { RecipientIdentifier = recipient.GlobalIdentifier, HasErrors = hasErrors, ErrorMessage = hasErrors ? "failed" : null, AcknowledgeInfo = ack };
        }

        /// <summary>
        /// Each address becomes a recipient with one NameAddress field. Persist assigns the id.
        /// </summary>
        private static OutboxItem NewItem(string contentClassName, params string[] addresses)
        {
            var item = new OutboxItem { ContentClassName = contentClassName, ContentData = "content", CompanyCode = "ACME" };
            foreach (var address in addresses)
            {
                var recipient = new CommunicationAddress();
                recipient.Fields.Add(new CommunicationAddressField { Name = AddressFieldNameEnum.NameAddress, Value = address });
                item.Recipients.Add(recipient);
            }
            item.Persist();
            return item;
        }

        [Fact]
        public void SendsAnItemByIdThroughTheFactorysAgent()
        {
            // Both addresses are non-empty, so the SMS agent succeeds for each and the item is
            // expected in Sent.
            var item = NewItem("SMS", "+15550100", "+15550101");

            Assert.True(DispatcherAgentFactory.GetDispatcherAgent("SMS").Send(item.Id, false));

            var stored = OutboxItem.Repository.GetById(item.Id);
            Assert.Equal(OutboxStateEnum.Sent, stored.State);
            Assert.All(stored.Recipients, recipient => Assert.Equal(CommunicationAddressStateEnum.SentSuccess, recipient.State));
        }

        [Fact]
        public void FailedItemIsRequeuedOrRecordedAndTheAdministratorsAreNotified()
        {
            var agent = DispatcherAgentFactory.GetDispatcherAgent("SMS");
            // One good and one empty address, Highest priority, retry counter 0: a partial failure
            // that is still retriable.
            var requeued = NewItem("SMS", "+15550100", "");
            requeued.Priority = ItemPriorityEnum.Highest;
            requeued.Persist();
            var exhausted = NewItem("SMS", "");
            // A retry counter already at MaxRetryCount (2), so this failure is expected to exhaust
            // the item instead of requeueing it.
            exhausted.RetryCounter = 2;
            exhausted.Persist();
            // This ContentClassName is expected to produce a notice of its own, unlike the generic
            // one.
            var package = NewItem("Fenlalio.CommonLibrary.Entities.Vortalreceiver.FenlalioPackage", "");
            package.Priority = ItemPriorityEnum.Highest;
            package.Persist();

            // False because one recipient failed, even though the other succeeded.
            Assert.False(agent.Send(requeued.Id, false));
            agent.Send(exhausted.Id, false);
            agent.Send(package.Id, false);

            var stored = OutboxItem.Repository.GetById(requeued.Id);
            // With isAsyncCall false a failed item is expected in Error even while requeued;
            // RetriesCountFailedRecipients shows an async call leaving it New.
            Assert.Equal(OutboxStateEnum.Error, stored.State);
            Assert.Equal(CommunicationAddressStateEnum.SentSuccess, stored.Recipients[0].State);
            Assert.Equal(CommunicationAddressStateEnum.SentFailure, stored.Recipients[1].State);
            Assert.Equal(OutboxStateEnum.Error, OutboxItem.Repository.GetById(exhausted.Id).State);

            // The exhausted item is absent from the queue; only the two retriable Highest items
            // are queued, in send order, with priority (int)Highest = 1.
            Assert.Equal(new[] { (requeued.Id, (int)ItemPriorityEnum.Highest), (package.Id, (int)ItemPriorityEnum.Highest) },
                OutboxItemQueueHelper.Queued.Select(queued => (queued.ItemId, queued.Priority)));
            // Single with a predicate, because the shared store also holds error records left by
            // other tests.
            var error = Assert.Single(BaseEntity.Stored<OutboxItemError>(), record => record.IdOutboxItem == exhausted.Id);
            Assert.Equal(ItemErrorStateEnum.ErrorMaxRetryUp, error.State);
            Assert.DoesNotContain(BaseEntity.Stored<OutboxItemError>(), record => record.IdOutboxItem == requeued.Id);

            // The exhausted item has Normal priority, so only the two Highest items notify.
            Assert.Collection(AdministrationServiceClient.Notifications,
                generic => Assert.Equal("<b>Company: ACME</b><br/><br/>content", generic.MessageBody),
                packageNotice => Assert.Contains("Replies Queing System", packageNotice.MessageBody));
            // The subject of the generic notice sent for the first requeued item.
            Assert.Equal("[Nextway - Warning] - An outboxitem is in failed state!", AdministrationServiceClient.Notifications[0].MessageSubject);
        }

        [Fact]
        public void CreateLogFailureMessageGivesOneLinePerMessage()
        {
            var agent = new ScriptedAgent();
            var messages = new CustomList<ValidationMessageObject>
            {
                new ValidationMessageObject { MessageText = "first" },
                new ValidationMessageObject { MessageText = "second" }
            };

            // Each MessageText is followed by Environment.NewLine, so the text ends with a line
            // break. A null list and an empty list both give String.Empty.
            Assert.Equal("first" + Environment.NewLine + "second" + Environment.NewLine, agent.LogFailureMessage(messages));
            Assert.Equal(String.Empty, agent.LogFailureMessage(null));
            Assert.Equal(String.Empty, agent.LogFailureMessage(new CustomList<ValidationMessageObject>()));
        }

        [Fact]
        public void RetriesCountFailedRecipientsAndEndInErrorAtMaxRetryCount()
        {
            // Four states to cover: already sent, failed twice over (two SentFailure recipients),
            // and never sent.
            var item = NewItem("SMS", "sent", "failed1", "failed2", "unsent");
            item.Recipients[0].State = CommunicationAddressStateEnum.SentSuccess;
            item.Recipients[1].State = item.Recipients[2].State = CommunicationAddressStateEnum.SentFailure;
            item.Persist();
            var agent = new ScriptedAgent();

            // isAsyncCall true, which keeps a failed item in New below the retry limit.
            agent.Send(item.Id, true);

            // The recipient already SentSuccess is skipped; failed and unsent recipients keep
            // their original order.
            Assert.Equal(new[] { "failed1", "failed2", "unsent" }, agent.Targets.Select(target => target.Fields[0].Value));
            var stored = OutboxItem.Repository.GetById(item.Id);
            // Only recipients that had already failed before this send were counted: failed1 and
            // failed2 go 0→1, while unsent fails now but stays 0.
            Assert.Equal(new[] { 0, 1, 1, 0 }, stored.Recipients.Select(recipient => recipient.RetryCounter));
            Assert.Equal(1, stored.RetryCounter);
            Assert.Equal(OutboxStateEnum.New, stored.State);

            agent.Send(item.Id, true);

            stored = OutboxItem.Repository.GetById(item.Id);
            // On the second send unsent counts as a retried failure (0→1), and failed1 and failed2
            // reach 2.
            Assert.Equal(new[] { 0, 2, 2, 1 }, stored.Recipients.Select(recipient => recipient.RetryCounter));
            Assert.Equal(2, stored.RetryCounter);
            // The item counter reached MaxRetryCount 2, so the item ends in Error despite the
            // async call.
            Assert.Equal(OutboxStateEnum.Error, stored.State);
        }

        [Fact]
        public void ThrowingSendItemFailsEveryTargetAndStillPersists()
        {
            var item = NewItem("SMS", "sent", "a", "b");
            item.Recipients[0].State = CommunicationAddressStateEnum.SentSuccess;
            item.Persist();
            // A nested exception, so the recorded message shows both levels.
            var agent = new ScriptedAgent(targets => throw new InvalidOperationException("outer", new TimeoutException("inner")));

            Assert.False(agent.Send(item.Id, true));

            var stored = OutboxItem.Repository.GetById(item.Id);
            // The recipient that was already sent is not a target, so the exception leaves it
            // untouched.
            Assert.Null(stored.Recipients[0].ErrorMessage);
            Assert.All(stored.Recipients.Skip(1), recipient =>
            {
                Assert.Equal(CommunicationAddressStateEnum.SentFailure, recipient.State);
                // StartsWith, because the message follows the GetAllMessagesAndStackTrace layout:
                // one message per line, then the stack trace.
                Assert.StartsWith("outer" + Environment.NewLine + "inner", recipient.ErrorMessage);
            });
        }

        /// <summary>
        /// A timestamp is expected exactly when the item asked for Timestamp, whatever the report's
        /// AcknowledgeInfo; StateChange or None asked gives none.
        /// </summary>
        [Theory]
        [InlineData(AcknowledgeTypeEnum.Timestamp, AcknowledgeTypeEnum.StateChange, true)]
        [InlineData(AcknowledgeTypeEnum.Timestamp, AcknowledgeTypeEnum.Timestamp, true)]
        [InlineData(AcknowledgeTypeEnum.StateChange, AcknowledgeTypeEnum.Timestamp, false)]
        [InlineData(AcknowledgeTypeEnum.None, AcknowledgeTypeEnum.StateChange, false)]
        public void AcknowledgementsAreStampedAsTheItemAsked(AcknowledgeTypeEnum asked, AcknowledgeTypeEnum reported, bool stamped)
        {
            var item = NewItem("SMS", "a");
            item.AcknowledgeType = asked;
            var agent = new ScriptedAgent(targets => targets.Select(target => Report(target, false, reported)));

            // The object overload, so the item is read directly without a reload.
            agent.Send(item, false);

            Assert.Equal(stamped, item.Recipients[0].AcknowledgeTimestamp.HasValue);
        }

        [Fact]
        public void ReportForARecipientNotTargetedOnlySetsTheItemsErrorMessage()
        {
            var item = NewItem("SMS", "sent", "a");
            item.Recipients[0].State = CommunicationAddressStateEnum.SentSuccess;
            var alreadySent = item.Recipients[0];
            // The first report names a recipient outside the targets; the second succeeds for the
            // only target.
            var agent = new ScriptedAgent(targets => new[] { Report(alreadySent, true), Report(targets[0], false) });

            // Still true: the unmatched report fails nothing, and the targeted recipient
            // succeeded.
            Assert.True(agent.Send(item, false));

            Assert.Equal(CommunicationAddressStateEnum.SentSuccess, alreadySent.State);
            Assert.Null(alreadySent.ErrorMessage);
            Assert.Equal("Could not find a communication address with GlobalIdentifier = " + alreadySent.GlobalIdentifier, item.ErrorMessage);
        }

        /// <summary>
        /// Rows: a signed valid file is not archived; an unsigned invalid file is archived as
        /// InvalidFile when the recipient is StoreFile; no archive call is made when the recipient
        /// is already InvalidFile.
        /// </summary>
        [Theory]
        [InlineData(true, false, "StoreFile", false)]
        [InlineData(false, true, "StoreFile", true)]
        [InlineData(false, true, "InvalidFile", false)]
        public void FailedArchiveItemChecksItsFile(bool signed, bool invalid, string recipientAddress, bool archived)
        {
            var file = new File { State = invalid ? FileStateEnum.Invalid : FileStateEnum.Valid };
            file.Persist();
            // A random hash name, so a Signature is found only when this test stores one.
            var hashName = Guid.NewGuid().ToString();
            if (signed)
            {
                new Signature { FileId = hashName }.Persist();
            }
            var item = NewItem("Archive", recipientAddress);
            // The base is expected to read the file id and hash name from these tags to look up
            // the File and its signatures.
            item.ContentData = "<DataFields><fileObjectId>" + file.Id + "</fileObjectId><fileHashName>" + hashName + "</fileHashName></DataFields>";
            item.Priority = ItemPriorityEnum.Highest;
            var agent = new ScriptedAgent();

            agent.Send(item, false);

            // Unlike the SMS items, a failed Highest Archive item is expected to send no
            // notification.
            Assert.Empty(AdministrationServiceClient.Notifications);
            if (archived)
            {
                var sent = Assert.Single(CommonClientDispatcher.Archived);
                Assert.Equal(CommunicationsHelper.ArchiveOperationEnum.InvalidFile, sent.Operation);
                Assert.Contains("<fileObjectId>" + file.Id + "</fileObjectId><fileHashName>" + hashName + "</fileHashName>", sent.Data);
            }
            else
            {
                Assert.Empty(CommonClientDispatcher.Archived);
            }
        }
    }
}
