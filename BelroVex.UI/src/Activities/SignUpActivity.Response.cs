using BelroVex.Common.Resources;
using Calvalin.BelroVex.Common.ApiDataModel;

namespace BelroVex.UI.Activities
{
  public partial class SignUpActivity
  {
    /// <summary>
    /// Runs only for an accepted sign-up. The service sends the new member ID by e-mail, so the
    /// member is told to look there; OK goes back to the login screen below.
    /// </summary>
    private void ReceiveResponse(ApiResponse response)
    {
      DialogManager.ShowNotificationModal(GetString(Resource.String.SignUpSuccessful), Strings.SignUp, () => Finish());
    }
  }
}
