/*
 * A login prompt's submit; goToLogin defaults to false.
 */
namespace Shared.Client.Logic.Components.Ui.Types
{
    public interface ILoginAction
    {
        void SubmitWithLinks(bool goToSetup, bool goToLogin = false);
    }
}
