// Stand-in for the servers that can't be had here: the outbox queue, the archive service and the
// administration service. Each keeps in memory what it is handed, for the example and the tests to read.
namespace Fenlalio.CommonLibrary.Helpers
{
    using System.Collections.Generic;

    public static class OutboxItemQueueHelper
    {
        public static List<(string ContentClassName, string ContentData, long ItemId, int Priority)> Queued { get; } =
            new List<(string ContentClassName, string ContentData, long ItemId, int Priority)>();

        public static void SendToQueue(string contentClassName, string contentData, long itemId, int priority)
        {
            Queued.Add((contentClassName, contentData, itemId, priority));
        }
    }
}

namespace Fenlalio.CommonLibrary.SOA
{
    using System.Collections.Generic;
    using Fenlalio.CommonLibrary.Helpers;

    public class RequestMessageInfo
    {
        public string CompanyCode { get; set; }

        public string UserCode { get; set; }

        public string ApplicationName { get; set; }
    }

    public static class CommonClientDispatcher
    {
        public static List<(string CompanyCode, CommunicationsHelper.ArchiveOperationEnum Operation, string Data, bool IsAsyncCall)> Archived { get; } =
            new List<(string CompanyCode, CommunicationsHelper.ArchiveOperationEnum Operation, string Data, bool IsAsyncCall)>();

        public static void SendToArchive(string companyCode, CommunicationsHelper.ArchiveOperationEnum operation, string data, bool isAsyncCall)
        {
            Archived.Add((companyCode, operation, data, isAsyncCall));
        }
    }
}

namespace NextWay.Services.Community.Contracts.Administration
{
    using System;
    using System.Collections.Generic;
    using Fenlalio.CommonLibrary.SOA;

    public class SendSystemNotificationRequestMessage
    {
        public SendSystemNotificationRequestMessage(RequestMessageInfo requestInfo)
        {
            RequestInfo = requestInfo;
        }

        public RequestMessageInfo RequestInfo { get; }

        public string MessageSubject { get; set; }

        public string MessageBody { get; set; }
    }

    public class AdministrationServiceClient : IDisposable
    {
        public static List<SendSystemNotificationRequestMessage> Notifications { get; } = new List<SendSystemNotificationRequestMessage>();

        public void SendSystemNotification(SendSystemNotificationRequestMessage request)
        {
            Notifications.Add(request);
        }

        public void Dispose()
        {
        }
    }
}
