using System.Collections.Generic;

namespace FenreLio.Store
{
    /// <summary>
    /// объект, который сохраняет себя набором операций в одной транзакции и восстанавливает в Load
    /// </summary>
    public interface IStored
    {
        void Save();
        void Load();
        /// <summary>
        /// Operations that Storage.SaveAllAsync runs together in one transaction. Save does this
        /// for the object itself.
        /// </summary>
        List<SaveOperation> GetSaveOperations();
    }
}
