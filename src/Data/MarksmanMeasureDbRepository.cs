/*
 * Repository for measurement records; it inherits every create, delete and read-all operation,
 * plus the per-type semaphore, from the generic base.
 */
using Braroro.Elvovia.TC.Omnia.MVDSAdapter.Abstractions.Data;
using Braroro.Elvovia.TC.Omnia.MVDSAdapter.Data.Models;

namespace Braroro.Elvovia.TC.Omnia.MVDSAdapter.Data
{
    public class MarksmanMeasureDbRepository : Repository<MarksmanMeasureDb>, IMarksmanMeasureDbRepository
    {
        public MarksmanMeasureDbRepository(IDbContextFactory<MVDSContext> contextFactory) : base(contextFactory) { }
    }
}
