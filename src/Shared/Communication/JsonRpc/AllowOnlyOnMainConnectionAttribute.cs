using System;

namespace Shared.Communication.JsonRpc
{
    /// <summary>
    /// A method with this mark is refused when it is called over a connection that is not the
    /// main one.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class AllowOnlyOnMainConnectionAttribute : Attribute
    {
    }
}
