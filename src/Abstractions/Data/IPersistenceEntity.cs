namespace Braroro.Elvovia.TC.Omnia.MVDSAdapter.Abstractions.Data
{
    /// <summary>
    /// Marks an entity that a repository stores.
    /// </summary>
    public interface IPersistenceEntity
    {
    }
}
