using System;
using System.Collections.Generic;
using System.Linq;
using Shared.Client.Logic.Components.ClientApps.Types;
using Shared.Client.Logic.Components.ControlChannel.Contracts;

namespace Shared.Client.Logic.Components.ClientApps
{
    public static class ClientAppParser
    {
        /// <summary>
        /// The apps of the list that have an id and an absolute URL, each id once.
        /// </summary>
        public static List<AppShortcut> Parse(AppsContract apps)
        {
            return (apps?.Apps ?? new List<AppShortcut>())
                .Where(app => app != null && !string.IsNullOrEmpty(app.Id) && Uri.IsWellFormedUriString(app.Url, UriKind.Absolute))
                .GroupBy(app => app.Id)
                .Select(group => group.First())
                .ToList();
        }
    }
}
