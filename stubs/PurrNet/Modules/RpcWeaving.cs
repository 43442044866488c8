// Stand-in for what PurrNet's weaver generates into each RPC method: the first call of a woven RPC
// (see stubs/Weaver), which decides where the body runs.
using System;
using System.Reflection;

namespace PurrNet.Modules
{
    public static class RpcWeaving
    {
        /// <summary>True when the body of <paramref name="method"/> runs here, now.</summary>
        public static bool Route(object self, RuntimeMethodHandle method, object[] args)
        {
            return true;
        }
    }
}
