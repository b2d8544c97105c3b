/*
 * Outgoing text is parsed as JSON and sent through the device, tagged with the site's name.
 * Incoming messages are pushed in by Deliver and handed out in order by Receive. A blocking
 * collection links the two, and completing it in Dispose closes the channel in both directions.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;
using Shared.Base.Stream.Interfaces;
using Shared.Client.Logic.Components.VpnDriver.Contracts;
using Shared.Proxy;

namespace Shared.Client.Logic.Components.VpnDriver
{
    /// <summary>
    /// The control channel to the gateway of one site, carried by the VPN device's tunnel.
    /// </summary>
    public class VpnCommunication : ITextMessageCommunication
    {
        private readonly ProxyVpnDevice _device;
        private readonly string _siteName;
        private readonly BlockingCollection<string> _received = new BlockingCollection<string>();

        public VpnCommunication(ProxyVpnDevice device, string siteName)
        {
            _device = device;
            _siteName = siteName;
        }

        public void Send(string message)
        {
            // After Dispose, sending fails with the same IOException that a closed receive gives.
            if (_received.IsAddingCompleted)
            {
                throw new IOException($"The control channel to '{_siteName}' is closed.");
            }

            try
            {
                // Text that is not a JSON object makes JObject.Parse throw a JsonReaderException,
                // which passes out as it is.
                _device.SendToServer(new VpnDriverControlChannelMessageContract { SiteId = _siteName, Message = JObject.Parse(message) });
            }
            // The device has no tunnel for the site (not yet up, or signed out).
            catch (Exception e) when (e is KeyNotFoundException || e is NullReferenceException)
            {
                throw new IOException($"The tunnel to '{_siteName}' is not open.", e);
            }
        }

        public string Receive()
        {
            try
            {
                // Blocks until a message arrives. Once Dispose has run and the queue is empty,
                // Take throws, which is reported as a closed channel; messages already queued
                // still come out first.
                return _received.Take();
            }
            catch (InvalidOperationException)
            {
                throw new IOException($"The control channel to '{_siteName}' is closed.");
            }
        }

        public void Deliver(string message)
        {
            try
            {
                // After Dispose, Add throws, so late messages are dropped without a sound.
                _received.Add(message);
            }
            catch (InvalidOperationException)
            {
            }
        }

        public void Dispose()
        {
            // Wakes any blocked Receive and refuses further sends and deliveries.
            _received.CompleteAdding();
        }
    }
}
