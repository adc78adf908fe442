using System;
using System.IO;
using System.Reflection;
using Xunit.Sdk;

[assembly: PC.Tests.FreshPlayer]

namespace PC.Tests
{
    /// <summary>
    /// Each test plays as a new player: its preferences and saves live in a folder of its own.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly)]
    public class FreshPlayer : BeforeAfterTestAttribute
    {
        public override void Before(MethodInfo methodUnderTest) =>
            UnityEngine.Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "pc-tests", Guid.NewGuid().ToString("N"));
    }
}
