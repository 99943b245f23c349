/*
 * Supplies context instances; out makes the context type covariant.
 */
using Microsoft.EntityFrameworkCore;

namespace Braroro.Elvovia.TC.Omnia.MVDSAdapter.Data
{
    public interface IDbContextFactory<out TContext> where TContext : DbContext
    {
        TContext GetDbContext();
    }
}
