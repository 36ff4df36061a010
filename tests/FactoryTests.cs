namespace Fenlalio.Communication.Library.DispatcherAgent.Tests
{
    using Fenlalio.CommonLibrary.Entities;
    using Fenlalio.Communication.Library.SMSDispatcherAgent;
    using Xunit;

    public class FactoryTests
    {
        /// <summary>
        /// An entity whose short type name is a factory key.
        /// </summary>
        private class SMS : BaseEntity
        {
        }

        [Fact]
        public void ResolvesTheAgentByKeyOrEntityTypeName()
        {
            Assert.IsType<SMSDispatcherAgent>(DispatcherAgentFactory.GetDispatcherAgent("SMS"));
            Assert.IsType<SMSDispatcherAgent>(DispatcherAgentFactory.GetDispatcherAgent(new SMS()));

            // The agent assembly is absent, the key is unknown, or (for a null entity) the
            // parameterless form's key has no label.
            Assert.Null(DispatcherAgentFactory.GetDispatcherAgent("XVERGABE"));
            Assert.Null(DispatcherAgentFactory.GetDispatcherAgent("sms"));
            Assert.Null(DispatcherAgentFactory.GetDispatcherAgent((BaseEntity)null));
        }
    }
}
