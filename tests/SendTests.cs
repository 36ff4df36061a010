namespace Fenlalio.Communication.Library.DispatcherAgent.Tests
{
    using Fenlalio.CommonLibrary.Entities.Communications;
    using Xunit;

    public class SendTests
    {
        [Fact]
        public void ExampleItemWithAnEmptyAddressEndsInError()
        {
            var item = new OutboxItem { ContentClassName = "SMS", ContentData = "hello" };
            foreach (var address in new[] { "+15550100", "" })
            {
                var recipient = new CommunicationAddress();
                recipient.Fields.Add(new CommunicationAddressField { Name = AddressFieldNameEnum.NameAddress, Value = address });
                item.Recipients.Add(recipient);
            }
            item.Persist();

            Assert.False(DispatcherAgentFactory.GetDispatcherAgent("SMS").Send(item.Id, false));

            var stored = OutboxItem.Repository.GetById(item.Id);
            Assert.Equal(OutboxStateEnum.Error, stored.State);
            Assert.Equal(CommunicationAddressStateEnum.SentSuccess, stored.Recipients[0].State);
            Assert.Equal(CommunicationAddressStateEnum.SentFailure, stored.Recipients[1].State);
        }
    }
}
