using System;
using Shared.Client.Logic.Components.UserAction.Interfaces;

namespace Shared.Client.Logic.Components.UserAction.Types
{
    /// <summary>
    /// A remedy a gateway asks for: Kind "otp" (a second factor of the provider ProviderId),
    /// "reason", "password" or "message".
    /// </summary>
    public class RemedyConsumable : IConsumable
    {
        public string Id { get; set; }
        public string Kind { get; set; }
        public string Message { get; set; }
        public RemedyProperties RemedyProperties { get; set; }
        public Guid ProviderId { get; set; }
    }
}
