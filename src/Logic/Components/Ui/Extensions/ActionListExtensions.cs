/*
 * Filters a mixed action list by interface type, keeping list order.
 */
using System.Collections.Generic;
using System.Linq;
using Shared.Client.Logic.Components.Ui.Interfaces;
using Shared.Client.Logic.Components.Ui.ProviderActions.Types;

namespace Shared.Client.Logic.Components.Ui.Extensions
{
    public static class ActionListExtensions
    {
        /// <summary>
        /// Returns null when no pending prompt takes over the view.
        /// </summary>
        public static IViewAction FindFirstViewAction(this List<IAction> actions)
        {
            // The first view action in list order wins; later ones are ignored.
            return actions.OfType<IViewAction>().FirstOrDefault();
        }

        public static List<IUserAction> GetUserActions(this List<IAction> actions)
        {
            // Returns a new list, empty when there are none, so changing it leaves the source list
            // untouched.
            return actions.OfType<IUserAction>().ToList();
        }
    }
}
