using System.Runtime.Serialization;

namespace Shared.Client.App.Connection.LiveAppCreation {
    /// <summary>
    /// Parameters of the UI's first request, "ready".
    /// </summary>
    [DataContract]
    public class ReadyParams {
        [DataMember(Name = "autoLogin")]
        public bool AutoLogin { get; set; }
    }
}
