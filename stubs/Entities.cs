// Stand-in for the common library's entities, which can't be had here. Persist keeps a copy of the
// entity in an in-memory store in place of the database, and the repositories read that store.
namespace Fenlalio.CommonLibrary.Entities
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text.Json;

    public abstract class BaseEntity
    {
        private static readonly Dictionary<long, (Type Type, string Json)> Store = new Dictionary<long, (Type Type, string Json)>();

        private static long lastId;

        public long Id { get; set; }

        /// <summary>
        /// Stores a copy of the entity; a new one gets the next id.
        /// </summary>
        public void Persist()
        {
            lock (Store)
            {
                if (Id == 0)
                {
                    Id = ++lastId;
                }
                Store[Id] = (GetType(), JsonSerializer.Serialize(this, GetType()));
            }
        }

        /// <summary>
        /// Copies of the stored entities of type T, in the order they were first stored.
        /// </summary>
        public static List<T> Stored<T>() where T : BaseEntity
        {
            lock (Store)
            {
                return Store.Values.Where(entry => entry.Type == typeof(T))
                    .Select(entry => JsonSerializer.Deserialize<T>(entry.Json)).ToList();
            }
        }
    }

    public class EntityRepository<T> where T : BaseEntity
    {
        public T GetById(long id)
        {
            return BaseEntity.Stored<T>().Find(entity => entity.Id == id);
        }
    }
}

namespace Fenlalio.CommonLibrary.Entities.Communications
{
    using System;
    using System.Collections.Generic;

    public enum OutboxStateEnum
    {
        New,
        Sent,
        SentFailure,
        Error
    }

    public enum CommunicationAddressStateEnum
    {
        NotSent,
        SentSuccess,
        SentFailure
    }

    public enum AcknowledgeTypeEnum
    {
        None,
        Timestamp,
        StateChange
    }

    public enum ItemPriorityEnum
    {
        Normal,
        Highest
    }

    public enum ItemErrorStateEnum
    {
        ErrorMaxRetryUp
    }

    public enum AddressFieldNameEnum
    {
        NameAddress
    }

    public class OutboxItem : BaseEntity
    {
        public static EntityRepository<OutboxItem> Repository { get; } = new EntityRepository<OutboxItem>();

        public List<CommunicationAddress> Recipients { get; set; } = new List<CommunicationAddress>();

        public int RetryCounter { get; set; }

        public OutboxStateEnum State { get; set; }

        public string ErrorMessage { get; set; }

        public AcknowledgeTypeEnum AcknowledgeType { get; set; }

        public string ContentClassName { get; set; }

        public string ContentData { get; set; }

        public ItemPriorityEnum Priority { get; set; }

        public string CompanyCode { get; set; }
    }

    public class CommunicationAddress
    {
        public Guid GlobalIdentifier { get; set; } = Guid.NewGuid();

        public CommunicationAddressStateEnum State { get; set; }

        public int RetryCounter { get; set; }

        public string ErrorMessage { get; set; }

        public DateTime? AcknowledgeTimestamp { get; set; }

        public List<CommunicationAddressField> Fields { get; set; } = new List<CommunicationAddressField>();
    }

    public class CommunicationAddressField
    {
        public AddressFieldNameEnum Name { get; set; }

        public string Value { get; set; }
    }

    public class OutboxItemError : BaseEntity
    {
        public long IdOutboxItem { get; set; }

        public ItemErrorStateEnum State { get; set; }

        public DateTime Timestamp { get; set; }

        public string ContentClassName { get; set; }

        public ItemPriorityEnum Priority { get; set; }
    }
}

namespace Fenlalio.CommonLibrary.Entities.Documents
{
    public enum FileStateEnum
    {
        Valid,
        Invalid
    }

    public class File : BaseEntity
    {
        public static FileRepository Repository { get; } = new FileRepository();

        public FileStateEnum State { get; set; }
    }

    public class FileRepository : EntityRepository<File>
    {
        /// <summary>
        /// The stored file, or null.
        /// </summary>
        public File GetFileStateById(long id)
        {
            return GetById(id);
        }
    }
}

namespace Fenlalio.CommonLibrary.Entities.Vortalreceiver
{
    using System.Collections.Generic;

    public class Signature : BaseEntity
    {
        public static SignatureRepository Repository { get; } = new SignatureRepository();

        public string FileId { get; set; }
    }

    public class SignatureRepository : EntityRepository<Signature>
    {
        public List<Signature> GetSignatureByFileId(string fileId)
        {
            return BaseEntity.Stored<Signature>().FindAll(signature => signature.FileId == fileId);
        }
    }
}

namespace Fenlalio.CommonLibrary.Entities.Common
{
    public class ValidationMessageObject
    {
        public string MessageText { get; set; }
    }
}
