using ObdeVex.Modules.Common.Tools.Modules;
using Xunit;

namespace ObdeVex.Shared.Tests
{
    public class ModulesBlockerTests
    {
        // The server lives as long as the test process, so both answers come from this one test.
        [Fact]
        public void FirstServerRuns_SecondIsRefused()
        {
            Assert.True(ModulesBlocker.RunPipeServerIfAppIsAllowToRun());
            Assert.False(ModulesBlocker.RunPipeServerIfAppIsAllowToRun());
        }
    }
}
