/*
 * A disposable listener whose work begins when Start is called.
 */
using System;

namespace Shared.Client.Service
{
    public interface IServiceListener : IDisposable
    {
        void Start();
    }
}
