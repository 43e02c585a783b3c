using System.Collections.Generic;

namespace Calvalin.BelroVex.Common.ApiDataModel.UserApiData
{
	/// <summary>
	/// Информация о счетах.
	/// </summary>
	public class AccountsResponse : ApiResponse
    {
		public List<Account> Accounts { get; set; }
    }
}
