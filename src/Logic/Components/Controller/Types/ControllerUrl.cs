using System;
using Shared.Client.Spa;
using Shared.Extensions;

namespace Shared.Client.Logic.Components.Controller.Types
{
    /// <summary>
    /// The address of a controller and the SPA settings for reaching it. The hash code depends on
    /// the URL alone and is the same in every run, because stored profile ids are built from it.
    /// </summary>
    public class ControllerUrl
    {
        public Uri Url { get; }
        public SpaConfig Spa { get; }

        public ControllerUrl(Uri url, SpaConfig spa)
        {
            Url = url;
            Spa = spa;
        }

        public override bool Equals(object obj)
        {
            return obj is ControllerUrl other && Equals(Url, other.Url);
        }

        public override int GetHashCode()
        {
            return Url.ToString().GetStableHashCode();
        }

        public override string ToString()
        {
            return Url.ToString();
        }
    }
}
