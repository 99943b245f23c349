/*
 * Creates a new database context on each call and makes sure the database and its tables exist
 * before handing it out.
 */
using Microsoft.EntityFrameworkCore;

namespace Braroro.Elvovia.TC.Omnia.MVDSAdapter.Data
{
    public class DbContextFactory : IDbContextFactory<MVDSContext>
    {
        public MVDSContext GetDbContext()
        {
            MVDSContext context = new MVDSContext();
            context.Database.EnsureCreated();

            return context;
        }
    }
}
