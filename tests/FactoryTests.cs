namespace Fenlalio.CommonLibrary.Entities.Messages
{
    /// <summary>
    /// An entity whose full type name is a factory key.
    /// </summary>
    public class Message : BaseEntity
    {
    }
}

namespace Fenlalio.Communication.Library.MessageDispatcherAgent
{
    /// <summary>
    /// The messages agent, which FactoryTests serves from this assembly under its assembly name.
    /// </summary>
    public class FenlalioMessagesDispatcherAgent : SMSDispatcherAgent.SMSDispatcherAgent
    {
    }
}

namespace Fenlalio.Communication.Library.DispatcherAgent.Tests
{
    using System;
    using System.Reflection;
    using Fenlalio.CommonLibrary.Entities;
    using Fenlalio.CommonLibrary.Entities.Messages;
    using Fenlalio.Communication.Library.MessageDispatcherAgent;
    using Fenlalio.Communication.Library.SMSDispatcherAgent;
    using Xunit;

    public class FactoryTests
    {
        static FactoryTests()
        {
            AppDomain.CurrentDomain.AssemblyResolve += (sender, args) =>
                new AssemblyName(args.Name).Name == "Fenlalio.Communication.Library.MessageDispatcherAgent" ? typeof(FenlalioMessagesDispatcherAgent).Assembly : null;
        }

        [Fact]
        public void ResolvesTheAgentByKeyOrEntityTypeName()
        {
            Assert.IsType<SMSDispatcherAgent>(DispatcherAgentFactory.GetDispatcherAgent("SMS"));
            Assert.IsType<FenlalioMessagesDispatcherAgent>(DispatcherAgentFactory.GetDispatcherAgent(new Message()));

            // A null entity falls back to the parameterless form's messages agent.
            Assert.IsType<FenlalioMessagesDispatcherAgent>(DispatcherAgentFactory.GetDispatcherAgent((BaseEntity)null));

            // The agent assembly is absent, or the key is unknown.
            Assert.Null(DispatcherAgentFactory.GetDispatcherAgent("XVERGABE"));
            Assert.Null(DispatcherAgentFactory.GetDispatcherAgent("sms"));
        }
    }
}
