/*
 * Drives static QR scans for cars without plates through host.Run "qr <lane> <id>" and checks the
 * console. A valid lane enters the car under its scanned id. A lane that is not a number logs the
 * scan error, and later scans are still handled.
 */
using Xunit;

namespace Reformer.Parking.Machine.Tests
{
    [Collection("host")]
    public class StaticQRCodeTests
    {
        private readonly HostFixture host;

        public StaticQRCodeTests(HostFixture host)
        {
            this.host = host;
        }

        [Fact]
        public void NoPlateScan_LetsCarInOnItsLane()
        {
            int mark = host.Mark();
            host.Run("qr 1 oTest123");
            Assert.True(host.Printed(mark, "TriggerCarCodeIn oTest123 通道1"));
        }

        [Fact]
        public void ScanWithBadLane_LoggedAndPollingGoesOn()
        {
            int mark = host.Mark();
            host.Run("qr x oTest456");
            Assert.True(host.Printed(mark, "静态二维码扫描无牌车进场异常"));
            // The later scan must still enter, while the bad-lane id never does.
            host.Run("qr 1 oTest789");
            Assert.True(host.Printed(mark, "TriggerCarCodeIn oTest789"));
            Assert.DoesNotContain("TriggerCarCodeIn oTest456", host.Output(mark));
        }
    }
}
