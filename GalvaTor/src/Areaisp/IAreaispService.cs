using System.Collections.Generic;

namespace GalvaTor.Areaisp
{
    /// <summary>
    /// Source of the full region/ISP table.
    /// </summary>
    public interface IAreaispService
    {
        //
        // Get all Areaisp items
        //
        List<AreaispModel> GetAllAreaisp();
    }
}
