/*
 * Immutable SPA settings (mode, name and key), set through the only constructor or by a serializer
 * through the private setters.
 */
using System.Runtime.Serialization;

namespace Shared.Client.Spa
{
    /// <summary>
    /// SPA settings with the mode the tunnel uses them in.
    /// </summary>
    [DataContract]
    public class SpaConfigWithMode
    {
        /// <summary>
        /// Known values of Mode; the constructor accepts any string, so other values can occur.
        /// </summary>
        public const string Disabled = "Disabled";
        public const string Tcp = "TCP";

        [DataMember(Name = "mode")]
        public string Mode { get; private set; }

        [DataMember(Name = "name")]
        public string Name { get; private set; }

        [DataMember(Name = "key")]
        public string Key { get; private set; }

        public SpaConfigWithMode(string mode, string name, string key)
        {
            Mode = mode;
            Name = name;
            Key = key;
        }
    }
}
