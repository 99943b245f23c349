/*
 * Generic base repository that performs create, delete and read-all for one entity type, each call
 * on a new context from the injected factory. Every method waits on a semaphore, does its work and
 * saves, then releases the semaphore in a finally block so a failing database call does not leave
 * it held.
 */
using Braroro.Elvovia.TC.Omnia.MVDSAdapter.Data;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Braroro.Elvovia.TC.Omnia.MVDSAdapter.Abstractions.Data
{
    public abstract class Repository<TEntity> : IRepository<TEntity>
        where TEntity : class, IPersistenceEntity
    {
        protected readonly IDbContextFactory<MVDSContext> contextFactory;

        /// <summary>
        /// Being static in a generic class, one semaphore exists per closed entity type: instances
        /// for the same TEntity share it, while different entity types do not; the count of 1
        /// admits one caller at a time.
        /// </summary>
        private static readonly SemaphoreSlim semaphoreSlim = new SemaphoreSlim(1, 1);

        public Repository(IDbContextFactory<MVDSContext> contextFactory)
        {
            this.contextFactory = contextFactory;
        }

        public async Task Create(TEntity entity)
        {            
            await semaphoreSlim.WaitAsync();

            try
            {
                await using (var context = contextFactory.GetDbContext())                
                {
                    await context.Set<TEntity>().AddAsync(entity);
                    await context.SaveChangesAsync();
                }
            }            
            finally
            {
                semaphoreSlim.Release();
            }            
        }

        public async Task Create(IEnumerable<TEntity> entities)
        {
            await semaphoreSlim.WaitAsync();
            try
            {
                await using (var context = contextFactory.GetDbContext())
                {
                    // All items are queued on one context and written by a single save; an empty
                    // sequence still opens a context and saves nothing.
                    foreach (var item in entities)
                    {
                        await context.Set<TEntity>().AddAsync(item);
                    }
                    await context.SaveChangesAsync();
                }
            }
            finally
            {
                semaphoreSlim.Release();
            }            
        }

        public async Task Delete(TEntity entity)
        {
            await semaphoreSlim.WaitAsync();

            try
            {
                await using (var context = contextFactory.GetDbContext())
                {
                    // On a fresh context Remove attaches the given instance and marks it deleted,
                    // so the row is matched by its key rather than by earlier tracked state.
                    context.Set<TEntity>().Remove(entity);
                    await context.SaveChangesAsync();
                }
            }
            finally
            {
                semaphoreSlim.Release();
            }
        }

        public async Task Delete(IEnumerable<TEntity> entities)
        {
            await semaphoreSlim.WaitAsync();
            try
            {
                await using (var context = contextFactory.GetDbContext())
                {
                    foreach (var item in entities)
                    {
                        context.Set<TEntity>().Remove(item);                        
                    }
                    await context.SaveChangesAsync();
                }
            }
            finally
            {
                semaphoreSlim.Release();
            }
        }

        public async Task<IEnumerable<TEntity>> GetAll()
        {
            await semaphoreSlim.WaitAsync();
            try
            {
                using (var context = contextFactory.GetDbContext())
                {
                    // Copying into a List reads the whole table before the context is disposed,
                    // because enumerating the set afterwards would fail.
                    return new List<TEntity>(context.Set<TEntity>());
                }
            }
            finally
            {
                semaphoreSlim.Release();
            }
        }


    }
}
