/*
 * Carries one recipient's delivery result from a dispatcher: its identifier, acknowledgement kind,
 * and error flag and text.
 */
namespace Fenlalio.Communication.Library.DispatcherAgent
{
    using System;
    using Fenlalio.CommonLibrary.Entities.Communications;

    public class DeliveryReport
    {
        public Guid RecipientIdentifier { get; set; }

        public AcknowledgeTypeEnum AcknowledgeInfo { get; set; }

        public bool HasErrors { get; set; }

        public string ErrorMessage { get; set; }
    }  
}
