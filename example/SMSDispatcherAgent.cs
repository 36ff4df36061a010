/*
 * Sends an item's ContentData to each recipient the base class targets, by printing it next to the
 * recipient's NameAddress field. It returns one DeliveryReport per target, an error or a success
 * built through the base helpers; SendTests shows these reports becoming the recipients' states.
 */
namespace Fenlalio.Communication.Library.SMSDispatcherAgent
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Fenlalio.Communication.Library.DispatcherAgent;
    using Fenlalio.CommonLibrary.Entities.Communications;

    /// <summary>
    /// Example agent for the "SMS" key: "sends" the item's ContentData to each target recipient by
    /// printing it with the recipient's NameAddress field.
    /// </summary>
    public class SMSDispatcherAgent : DispatcherAgentBase
    {
        public override IEnumerable<DeliveryReport> SendItem(OutboxItem item, IEnumerable<CommunicationAddress> targetRecipients, bool isAsyncCall)
        {
            var reports = new List<DeliveryReport>();
            foreach (CommunicationAddress recipient in targetRecipients)
            {
                // Takes only the first NameAddress field. A recipient with no such field gets
                // null, which fails the same way as an empty value.
                var address = recipient.Fields.Where(field => field.Name == AddressFieldNameEnum.NameAddress)
                    .Select(field => field.Value).FirstOrDefault();
                if (String.IsNullOrEmpty(address))
                {
                    AddErrorsToDeliveryReportList(reports, recipient, "The recipient has no address.");
                }
                else
                {
                    Console.WriteLine("SMS to {0}: {1}", address, item.ContentData);
                    // AcknowledgeTypeEnum.None is reported whatever AcknowledgeType the item asked
                    // for.
                    AddSuccessToDeliveryReportList(reports, recipient, AcknowledgeTypeEnum.None);
                }
            }
            return reports;
        }
    }
}
