/*
 * Base for login actions. It records whether to go to setup or to login after submitting, exposes
 * Processing as Authenticating, and routes PlapResponse to ServiceResponse. By default
 * ServiceResponse throws unless a subclass overrides it.
 */
using System.Linq;
using Shared.Client.App.Interfaces;
using Shared.Client.Logic.Components.Ui.ProviderActions.Types;
using Shared.Client.Logic.Components.Ui.Types;
using Shared.Service.Exceptions;

namespace Shared.Client.Logic.Components.Ui.ProviderActions
{
    public abstract class LoginAction : ProcessingAction, ILoginAction, IViewAction
    {
        public bool GoToSetup { get; set; }
        public bool GoToLogin { get; set; }
        public bool Authenticating
        {
            get => Processing;
            set => Processing = value;
        }
        /// <summary>
        /// Returns the first non-empty error, or null when there is none.
        /// </summary>
        public ErrorMessage GetErrorMessage()
        {
            return GetErrorMessages().FirstOrDefault();
        }

        public void SubmitWithLinks(bool goToSetup, bool goToLogin = false)
        {
            GoToSetup = goToSetup;
            GoToLogin = goToLogin;
            // Sets the navigation flags before submitting, so handlers of the submit see them.
            SubmitWithProcessing();
        }
        
        /// <summary>
        /// Delegates to ServiceResponse, so it throws for every subclass that does not override
        /// that method.
        /// </summary>
        public void PlapResponse(IConfiguratorManager configurationManager)
        {
            ServiceResponse(configurationManager);
        }

        public virtual void ServiceResponse(IConfiguratorManager configurationManager)
        {
            throw new ProviderNotSupportedException("Identity provider is not supported");
        }
    }
}
