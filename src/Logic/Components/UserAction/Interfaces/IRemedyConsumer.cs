namespace Shared.Client.Logic.Components.UserAction.Interfaces
{
    /// <summary>
    /// Takes the remedies a gateway asks for.
    /// </summary>
    public interface IRemedyConsumer
    {
        void Consume(IConsumable consumable);
    }
}
