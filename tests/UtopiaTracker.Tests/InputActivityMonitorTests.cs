/*
 * Checks that MarkActive resets both shared idle times: after a 600 ms wait keyboard idle is past
 * 0.5 s, and afterwards both read under 0.3 s.
 */
namespace UtopiaTracker.Tests
{
    public class InputActivityMonitorTests
    {
        [Fact]
        public void MarkActiveBringsBothIdleTimesBackToZero()
        {
            _ = InputActivityMonitor.MouseIdleSeconds;
            Thread.Sleep(600);
            Assert.True(InputActivityMonitor.KeyboardIdleSeconds >= 0.5);

            InputActivityMonitor.MarkActive();

            Assert.InRange(InputActivityMonitor.MouseIdleSeconds, 0, 0.3);
            Assert.InRange(InputActivityMonitor.KeyboardIdleSeconds, 0, 0.3);
        }
    }
}
