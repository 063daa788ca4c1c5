using System;
using System.IO;
using Xunit;

namespace RouterReset.Tests
{
    // Each job through the program's start, against the stand-in router, Edge driver and IE.
    public class RouterResetTests
    {
        /// <summary>
        /// A static constructor runs once, before this class's first test, so every run finds the
        /// stub selenium-manager under the repository root.
        /// </summary>
        static RouterResetTests()
        {
            Environment.SetEnvironmentVariable("SE_MANAGER_PATH", Path.Combine(StandIn.Root, "stubs", "selenium-manager"));
        }

        [Theory]
        [InlineData("BELNENIX", "W04", "reboot")]
        [InlineData("SB_HW", "501HW", "reboot")]
        [InlineData("SELNONO", "SELNONO", "all-reset")]
        [InlineData("501HW", "501HW", "reboot")]
        [InlineData("W04", "W04", "reboot")]
        public void ResetsTheRouter(string model, string kind, string reset)
        {
            using (var router = new StandIn("router.py", kind, "admin", "secret"))
            {
                // Main takes the model, the router URL with a trailing slash, the user and the
                // password, in that order.
                int exitCode = RouterResetProgram.Program.Main(new[] { model, "http://127.0.0.1:" + router.Port + "/", "admin", "secret" });

                Assert.Equal(0, exitCode);
                // The lines must match exactly: the start-up line and then the single reset
                // action, so any extra output fails the test.
                Assert.Equal(new[] { "router " + kind + " on http://127.0.0.1:" + router.Port + "/", reset }, router.Lines);
            }
        }

        [Theory]
        [InlineData("BELNENIX", "W04")]
        [InlineData("SB_HW", "501HW")]
        [InlineData("SELNONO", "SELNONO")]
        [InlineData("501HW", "501HW")]
        [InlineData("W04", "W04")]
        public void AWrongPasswordLeavesTheRouterAsItWas(string model, string kind)
        {
            using (var router = new StandIn("router.py", kind, "admin", "secret"))
            {
                int exitCode = RouterResetProgram.Program.Main(new[] { model, "http://127.0.0.1:" + router.Port + "/", "admin", "wrong" });

                Assert.Equal(1, exitCode);
                Assert.Equal(new[] { "router " + kind + " on http://127.0.0.1:" + router.Port + "/" }, router.Lines);
            }
        }
    }
}
