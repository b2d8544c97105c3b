using System.Runtime.Serialization;

namespace Shared.Client.Spa
{
    /// <summary>
    /// Single packet authorization settings: a name and a key. Without a key no SPA packet is
    /// sent.
    /// </summary>
    [DataContract]
    public class SpaConfig
    {
        [DataMember(Name = "name", EmitDefaultValue = false)]
        public string Name { get; set; }

        [DataMember(Name = "key", EmitDefaultValue = false)]
        public string Key { get; set; }

        /// <summary>
        /// The SPA used when none is stored: none at all.
        /// </summary>
        public static SpaConfig BuiltIn()
        {
            return new SpaConfig();
        }

        public SpaConfigWithMode ToSpaConfig()
        {
            return new SpaConfigWithMode(string.IsNullOrEmpty(Key) ? SpaConfigWithMode.Disabled : SpaConfigWithMode.Tcp, Name, Key);
        }
    }
}
