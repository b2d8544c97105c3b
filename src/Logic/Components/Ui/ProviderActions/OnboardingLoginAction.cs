/*
 * Onboarding login base whose service response always throws, so onboarding cannot be completed
 * from configuration alone.
 */
using Shared.Client.App.Interfaces;
using Shared.Service.Exceptions;

namespace Shared.Client.Logic.Components.Ui.ProviderActions
{
    public abstract class OnboardingLoginAction : LoginAction
    {
        public override void ServiceResponse(IConfiguratorManager configurationManager)
        {
            throw new OnboardingProviderNotSupportedException("On-boarding with two-factor authentication is not supported");
        }
    }
}
