namespace Shared.Client.Logic.Components.Ui.ProviderActions
{
    /// <summary>
    /// A prompt that renews the sign-in of the named identity provider.
    /// </summary>
    public abstract class RenewUserAction : UserAction
    {
        public string Name { get; }

        protected RenewUserAction(string id, string name) : base(id)
        {
            Name = name;
        }
    }
}
