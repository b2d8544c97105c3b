/*
 * Every member is optional. EmitDefaultValue = false drops any member left null, so one type
 * serves both the full model and single-part updates, and the UI can only tell a cleared part from
 * an untouched one when a non-null value is sent.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Shared.Client.App.Connection.LiveApps.Empower.Types;
using Shared.Client.DeviceClaims;
using Shared.Client.Logic.Components.ClientApps.Types;
using Shared.Client.Logic.Components.Controller.Contracts;

namespace Shared.Client.App.Connection.LiveApps.Empower.Outgoing.Contracts {
    /// <summary>
    /// Parameter of the "setModel" request that the service sends to the UI: the whole model, or
    /// only the parts that changed. Parts that are not set are left out.
    /// </summary>
    [DataContract]
    public class SetModelContract {
        /// <summary>
        /// Nullable so that an update without a view leaves the key out, while any real enum value
        /// is always written.
        /// </summary>
        [DataMember(Name = "view", EmitDefaultValue = false)]
        public ModelViewType? View { get; set; }

        /// <summary>
        /// Typed as object so it can hold either a JObject prompt or a JValue null. A JValue is a
        /// non-null reference, so it is written as an explicit null instead of being dropped.
        /// </summary>
        [DataMember(Name = "viewAction", EmitDefaultValue = false)]
        public object ViewAction { get; set; }

        [DataMember(Name = "userActions", EmitDefaultValue = false)]
        public List<object> UserActions { get; set; }

        [DataMember(Name = "sites", EmitDefaultValue = false)]
        public List<Vpn.Site> Sites { get; set; }

        [DataMember(Name = "appShortcuts", EmitDefaultValue = false)]
        public List<AppShortcut> AppShortcuts { get; set; }

        [DataMember(Name = "sessionDetails", EmitDefaultValue = false)]
        public SessionDetailsContract SessionDetails { get; set; }

        [DataMember(Name = "siteEntitlements", EmitDefaultValue = false)]
        public List<SiteEntitlements> SiteEntitlements { get; set; }

        [DataMember(Name = "displayName", EmitDefaultValue = false)]
        public string DisplayName { get; set; }

        /// <summary>
        /// Nullable so that false is still sent and only null is left out. AutoSaml and ClientType
        /// behave the same way.
        /// </summary>
        [DataMember(Name = "autoStart", EmitDefaultValue = false)]
        public bool? AutoStart { get; set; }

        [DataMember(Name = "autoSaml", EmitDefaultValue = false)]
        public bool? AutoSaml { get; set; }

        [DataMember(Name = "clientType", EmitDefaultValue = false)]
        public ClientType? ClientType { get; set; }

        [DataMember(Name = "profiles", EmitDefaultValue = false)]
        public List<ProfileOutgoingContract> Profiles { get; set; }

        [DataMember(Name = "selectedProfile", EmitDefaultValue = false)]
        public string SelectedProfile { get; set; }
    }
}
