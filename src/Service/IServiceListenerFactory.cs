/*
 * Produces service listeners on demand through CreateServiceListener.
 */
namespace Shared.Client.Service
{
    public interface IServiceListenerFactory
    {
        IServiceListener CreateServiceListener();
    }
}
