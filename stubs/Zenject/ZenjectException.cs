// Stand-in for Zenject's ZenjectException (Extenject), written for this project's stand-in engine.
using System;

namespace Zenject
{
    /// <summary>
    /// A binding or injection error: a missing or ambiguous binding, or a type the container can't build.
    /// </summary>
    public class ZenjectException : Exception
    {
        public ZenjectException(string message) : base(message)
        {
        }
    }
}
