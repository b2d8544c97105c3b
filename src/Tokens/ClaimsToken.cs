namespace Shared.Client.Tokens
{
    /// <summary>
    /// The token the controller gives for a signed-in user.
    /// </summary>
    public class ClaimsToken : JsonWebToken
    {
        public ClaimsTokenInfo Info { get; }

        public ClaimsToken(string token) : base(token)
        {
            Info = Payload.ToObject<ClaimsTokenInfo>();
        }
    }
}
