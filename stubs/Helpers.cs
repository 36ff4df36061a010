// Stand-in for the common library's helpers, which can't be had here: each does the real work of
// what src/ calls, and no more.
namespace Fenlalio.CommonLibrary.Collections
{
    using System.Collections.Generic;

    public class CustomList<T> : List<T>
    {
    }
}

namespace Fenlalio.CommonLibrary.EntitiesBase.Helpers
{
    using System;
    using System.Text;

    public static class ExceptionExtensions
    {
        /// <summary>
        /// The exception's message and those of its inner exceptions, one a line, then the stack trace.
        /// </summary>
        public static string GetAllMessagesAndStackTrace(this Exception exception)
        {
            var text = new StringBuilder();
            for (var current = exception; current != null; current = current.InnerException)
            {
                text.AppendLine(current.Message);
            }
            return text.Append(exception.StackTrace).ToString();
        }
    }
}

namespace Fenlalio.CommonLibrary.Common.Helpers
{
    using System;

    public class LogHelper
    {
        public static LogHelper Instance { get; } = new LogHelper();

        public void Warn(string message)
        {
            Console.Error.WriteLine("WARN " + message);
        }
    }
}

namespace Fenlalio.CommonLibrary.Common
{
    using System.Configuration;

    public static class CommonSettings
    {
        public static string SystemCompanyCode
        {
            get { return ConfigurationManager.AppSettings["SystemCompanyCode"]; }
        }

        public static string SystemUserCode
        {
            get { return ConfigurationManager.AppSettings["SystemUserCode"]; }
        }

        public static string ApplicationName
        {
            get { return ConfigurationManager.AppSettings["ApplicationName"]; }
        }
    }
}

namespace Fenlalio.CommonLibrary.Helpers
{
    public static class CommunicationsHelper
    {
        public enum ArchiveOperationEnum
        {
            StoreFile,
            InvalidFile
        }
    }
}
