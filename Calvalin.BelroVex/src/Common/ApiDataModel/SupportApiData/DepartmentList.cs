/*
 * Response carrying support department names as a plain list of strings.
 */
using System.Collections.Generic;

namespace Calvalin.BelroVex.Common.ApiDataModel.SupportApiData
{
    public class DepartmentList : ApiResponse
    {
        public List<string> Departments { get; set; }
    }
}
