/*
 * Password prompt for certificate remedies. It keeps the remedy properties and a function that
 * produces signed data; the function is stored here but not invoked.
 */
using System;
using Shared.Client.Logic.Components.Controller.Contracts;
using Shared.Client.Logic.Components.UserAction.Types;

namespace Shared.Client.Logic.Components.Ui.ProviderActions
{
    public class EnterPasswordCertificateAction : UserAction
    {
        public RemedyProperties RemedyProperties { get; }
        public Func<SignedData> CreateSignedDataFunction { get; }

        /// <summary>
        /// remedyProperties must not be null, because its DisplayName is read in the base
        /// constructor call.
        /// </summary>
        public EnterPasswordCertificateAction(string id, string message, RemedyProperties remedyProperties, Func<SignedData> createSignedDataFunction) : base(id, message, remedyProperties.DisplayName)
        {
            RemedyProperties = remedyProperties;
            CreateSignedDataFunction = createSignedDataFunction;
        }

        public override string Type => "enterPasswordCertificate";
    }
}
