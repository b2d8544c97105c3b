namespace Shared.Client.Tokens
{
    /// <summary>
    /// A client certificate of the user; Id is its thumbprint.
    /// </summary>
    public class SecureCertificate
    {
        public string Id { get; }
        public string Name { get; }

        public SecureCertificate(string id, string name)
        {
            Id = id;
            Name = name;
        }
    }
}
