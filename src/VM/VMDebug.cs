using System;
using Object = UnityEngine.Object;
using Debug = UnityEngine.Debug;

namespace VM
{
    /// <summary>
    /// Debug helpers of the library.
    /// </summary>
    public static class VMDebug
    {
        /// <summary>
        /// Runs one step of a set-up and logs its exception under the step's name instead of
        /// letting it out, so the steps after it still run.
        /// </summary>
        public static void Try(Object context, string name, Action action)
        {
            try
            {
                action();
            }
            catch (Exception exception)
            {
                Debug.LogError($"{name} failed: {exception}", context);
            }
        }
    }
}
