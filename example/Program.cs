/*
 * Stores an SMS outbox item with three recipients, the middle one with an empty address, so the
 * send comes out partly failed. It then gets the agent from DispatcherAgentFactory by the item's
 * ContentClassName and sends the item by id. Results are read back through the repository, which
 * deserializes a fresh copy from the store, not from the local item. The in-memory queue, the
 * OutboxItemError records and the administration notifications show what the failure left behind.
 */
namespace Fenlalio.Communication.Library.SMSDispatcherAgent
{
    using System;
    using Fenlalio.Communication.Library.DispatcherAgent;
    using Fenlalio.CommonLibrary.Entities;
    using Fenlalio.CommonLibrary.Entities.Communications;
    using Fenlalio.CommonLibrary.Helpers;
    using NextWay.Services.Community.Contracts.Administration;

    /// <summary>
    /// Plays the library's caller: stores an outbox item, gets its agent from the factory by the
    /// item's kind and sends it, then prints what became of it.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            // Highest matters on failure: in SendTests a failed Highest item is requeued with
            // priority 1 and sends an administrator notification, while a Normal one sends none.
            var item = new OutboxItem
            {
                ContentClassName = "SMS",
                ContentData = "Your tender closes today at 18:00.",
                CompanyCode = "ACME",
                Priority = ItemPriorityEnum.Highest
            };
            // The empty string gives SMSDispatcherAgent a recipient with no usable address, so
            // that recipient gets an error report while the two numbers succeed.
            foreach (var address in new[] { "+15550100", "", "+15550101" })
            {
                var recipient = new CommunicationAddress();
                recipient.Fields.Add(new CommunicationAddressField { Name = AddressFieldNameEnum.NameAddress, Value = address });
                item.Recipients.Add(recipient);
            }
            // Id is still 0 here, so Persist gives the item the next id, which Send and GetById
            // below depend on.
            item.Persist();

            // The key must match exactly: FactoryTests expects null for an unknown key and for
            // "sms", and a null agent would make the next line throw.
            IDispatcherAgent agent = DispatcherAgentFactory.GetDispatcherAgent(item.ContentClassName);
            Console.WriteLine("Agent for \"{0}\": {1}", item.ContentClassName, agent.GetType().FullName);
            bool sent = agent.Send(item.Id, false);
            Console.WriteLine("Send returned {0}", sent);

            var stored = OutboxItem.Repository.GetById(item.Id);
            foreach (var recipient in stored.Recipients)
            {
                // Fields[0] is the single NameAddress field added in the loop above.
                Console.WriteLine("Recipient \"{0}\": {1} {2}", recipient.Fields[0].Value, recipient.State, recipient.ErrorMessage);
            }
            Console.WriteLine("Item {0}: {1}, retry counter {2}", stored.Id, stored.State, stored.RetryCounter);
            // Entries that SendToQueue appended during the send, with the priority as an int
            // (Highest is 1).
            foreach (var queued in OutboxItemQueueHelper.Queued)
            {
                Console.WriteLine("Queue: item {0} ({1}) requeued with priority {2}", queued.ItemId, queued.ContentClassName, queued.Priority);
            }
            // Counts every OutboxItemError in the shared store, not only those for this item.
            Console.WriteLine("Error records: {0}", BaseEntity.Stored<OutboxItemError>().Count);
            foreach (var notification in AdministrationServiceClient.Notifications)
            {
                Console.WriteLine("Notification: {0}{1}{2}", notification.MessageSubject, Environment.NewLine, notification.MessageBody);
            }
        }
    }
}
