/*
 * Declares a prompt's three calls: submit it, wait for input, finish it.
 */
namespace Shared.Client.Logic.Components.Ui.Interfaces
{
    public interface IAction
    {
        void Submit();
        void WaitForUserInput();
        void Finish();
    }
}
