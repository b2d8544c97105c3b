using System.Collections.Generic;
using Shared.Client.DeviceClaims.Interfaces;
using Shared.Client.Logic.Components.Controller.Types;
using Shared.Client.Logic.Components.UserAction.Interfaces;
using Shared.Client.Logic.IdentityProviders;

namespace Shared.Client.Logic.Components.Login
{
    /// <summary>
    /// What one sign-in needs, and the prompts it leaves for after the sign-in.
    /// </summary>
    public class LoginData
    {
        public ControllerUrl ControllerUrl { get; set; }
        public IdentityProvider IdentityProvider { get; set; }
        public DeviceInfo DeviceInfo { get; set; }
        public List<IConsumable> Consumables { get; set; }
    }
}
