using System;
using Shared.Client.Logic.Components.Ui.Types;

namespace Shared.Client.Logic.Components.Login
{
    /// <summary>
    /// Shows the login view and signs in with what the user gives.
    /// </summary>
    public class LoginLogic
    {
        /// <summary>
        /// Returns true once the user is signed in.
        /// </summary>
        public bool Process(ErrorMessage logoutErrorMessage, bool removeCredentialsOnLogout)
        {
            throw new NotImplementedException();
        }

        public void Dispose()
        {
            throw new NotImplementedException();
        }
    }
}
