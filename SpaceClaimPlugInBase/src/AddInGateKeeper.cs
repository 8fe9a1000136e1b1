using System;
using System.Threading;

namespace SpaceClaimPlugInBase
{
    /// <summary>
    /// Holds the gate from construction to Dispose. Holders may overlap on several threads, so they
    /// are counted and the gate is busy until the last one has disposed.
    /// </summary>
    public class AddInGateKeeper : IDisposable
    {
        private static int holders;

        public AddInGateKeeper()
        {
            Interlocked.Increment(ref holders);
        }

        public static bool Busy
        {
            get { return Volatile.Read(ref holders) > 0; }
        }

        public void Dispose()
        {
            Interlocked.Decrement(ref holders);
        }
    }
}
