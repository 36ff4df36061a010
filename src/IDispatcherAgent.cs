/*
 * Declares the sending contract every agent built by the factory fulfils, by item id or by
 * OutboxItem.
 */
using Fenlalio.CommonLibrary.Entities.Communications;

namespace Fenlalio.Communication.Library.DispatcherAgent
{
    public interface IDispatcherAgent
    {
        #region Public methods

        bool Send(long itemId, bool isAsyncCall);

        bool Send(OutboxItem item, bool isAsyncCall);

        #endregion
    }
}
