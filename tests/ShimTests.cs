using Xunit;

namespace AplService.Tests
{
    public class ShimTests
    {
        [Fact]
        public void CallsTheServiceNeverMakesReachTheBridge()
        {
            Shim shim = new Shim();
            shim.LoadWorkspace("events.dws");

            // Each reply names the handler and the loaded workspace, and OnCustomCommand adds its
            // command number.
            Assert.Equal("OnCustomCommand events.dws 130", shim.OnCustomCommand(130));
            Assert.Equal("OnPowerEvent events.dws", shim.OnPowerEvent());
            Assert.Equal("OnSessionChange events.dws", shim.OnSessionChange());
            Assert.Equal("OnShutdown events.dws", shim.OnShutdown());
        }
    }
}
