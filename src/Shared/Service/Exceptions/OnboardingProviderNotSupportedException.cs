/*
 * Onboarding form of ProviderNotSupportedException, so handlers of the base type also catch it.
 */
namespace Shared.Service.Exceptions
{
    public class OnboardingProviderNotSupportedException : ProviderNotSupportedException
    {
        public OnboardingProviderNotSupportedException(string message) : base(message)
        {
        }
    }
}
