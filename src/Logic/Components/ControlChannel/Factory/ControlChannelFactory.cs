/*
 * Holds what is needed to open a control channel to one gateway of one site, and hands out a new
 * client on each CreateControlChannelClient call. Each client gets its own communication from the
 * text-message factory, opened for the site name and wrapped in a JSON-RPC worker. All clients
 * share the same token provider and remedy consumer.
 */
using System;
using Shared.Base.Stream.Interfaces;
using Shared.Client.Logic.Components.ControlChannel.Factory.Interfaces;
using Shared.Client.Logic.Components.ControlChannel.Interfaces;
using Shared.Client.Logic.Components.Gateway.Interfaces;
using Shared.Client.Logic.Components.UserAction.Interfaces;
using Shared.Client.Logic.Provider.Interfaces;
using Shared.Communication.JsonRpc;

namespace Shared.Client.Logic.Components.ControlChannel.Factory
{
    /// <summary>
    /// Opens the control channel to one gateway of one site over the tunnel.
    /// </summary>
    public class ControlChannelFactory : IControlChannelFactory
    {
        private readonly int _apiVersion;
        private readonly string _siteName;
        private readonly string _gatewayName;
        private readonly ITextMessageCommunicationFactory _communicationFactory;
        private readonly IRemedyConsumer _remedyConsumer;
        private readonly ISiteStatusProvider _siteStatusProvider;
        private readonly ITokenProvider _tokenProvider;

        public Uri ControlChannelUrl { get; }

        /// <summary>
        /// Only stores the arguments; no connection is made until a client is created.
        /// </summary>
        public ControlChannelFactory(int apiVersion, string siteName, string gatewayName, ITextMessageCommunicationFactory communicationFactory,
            IRemedyConsumer remedyConsumer, ISiteStatusProvider siteStatusProvider, ITokenProvider tokenProvider, Uri controlChannelUrl)
        {
            _apiVersion = apiVersion;
            _siteName = siteName;
            _gatewayName = gatewayName;
            _communicationFactory = communicationFactory;
            _remedyConsumer = remedyConsumer;
            _siteStatusProvider = siteStatusProvider;
            _tokenProvider = tokenProvider;
            ControlChannelUrl = controlChannelUrl;
        }

        public IControlChannelClient CreateControlChannelClient(IGatewayLogic gatewayLogic)
        {
            // Nothing is cached: two calls give two separate clients, each with its own
            // communication.
            return new ControlChannelClient(new JsonRpcWorker(_communicationFactory.CreateCommunication(_siteName), true), _tokenProvider, _remedyConsumer);
        }

        public void CleanUp()
        {
        }
    }
}
