namespace Calvalin.BelroVex.Common.ApiDataModel.UserApiData
{
    /// <summary>
    /// Response to opening an additional account.
    /// </summary>
    public class CreatedAccount : ApiResponse
    {
        public Account NewAccount { get; set; }
    }
}
