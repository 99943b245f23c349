using Braroro.Elvovia.TC.Omnia.MVDSAdapter.Data.Models;

namespace Braroro.Elvovia.TC.Omnia.MVDSAdapter.Abstractions.Data
{
    /// <summary>
    /// Stores the measurements that could not be sent live.
    /// </summary>
    public interface IMarksmanMeasureDbRepository : IRepository<MarksmanMeasureDb>
    {
    }
}
