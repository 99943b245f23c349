/*
 * Declares asynchronous create, delete and read-all operations for one persistence entity type;
 * create and delete take either one item or a sequence.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Braroro.Elvovia.TC.Omnia.MVDSAdapter.Abstractions.Data
{
    public interface IRepository<TEntity> where TEntity : class, IPersistenceEntity
    {
        Task Create(TEntity entity);
        Task Create(IEnumerable<TEntity> entities);
        Task Delete(TEntity entity);
        Task Delete(IEnumerable<TEntity> entities);
        Task<IEnumerable<TEntity>> GetAll();
    }
}
