/*
 * Checks the two graphic CRC variants against fixed check values. It also drives the sign control
 * service directly against the simulated module, with every background task switched off so only
 * these calls write to it.
 */
using System.Text;
using Braroro.Elvovia.TC.Omnia.Ntcip1203Adapter.Protocol;
using Xunit;

namespace Braroro.Elvovia.TC.Omnia.Ntcip1203Adapter.Tests
{
    public class ProtocolTests
    {
        /// <summary>
        /// The suffix "1.0" holds the illumination control mode and "6.0" holds the manual level,
        /// as the assertions below read them.
        /// </summary>
        private const string Illumination = "1.3.6.1.4.1.1206.4.2.3.7.";
        private const string Heating = "1.3.6.1.4.1.1206.4.2.6.7.3.1.5.3.1";

        [Fact]
        public void TheGraphicCrcsAreTheCheckValuesOfX25AndCcittFalse()
        {
            var crc = new CRC();
            // "123456789" is the usual CRC check input, and 0x906E and 0x29B1 are the well-known
            // check values of CRC-16/X-25 and CRC-16/CCITT-FALSE.
            var data = Encoding.ASCII.GetBytes("123456789");

            Assert.Equal(0x906E, crc.CalculateGraphicCrc16_X25(data));
            Assert.Equal(0x29B1, crc.CalculateGraphicCrc16_CCITTFalse(data));
        }

        [Fact]
        public void SignControlReadsTheControlModeAndSetsHeatingAndIllumination()
        {
            using (var host = new AdapterHost(1, "--TaskArchive:Enabled=false", "--TaskGraphicAndFonts:Enabled=false", "--TaskDiagnostic:Enabled=false", "--TaskDisplayed:Enabled=false"))
            {
                var signControl = host.Service<IDMSSignControl>();
                string uri = $"127.0.0.1:{host.Module.Port}";

                Assert.Equal(EnumDmsControlMode.central, signControl.GetDmsControlMode(uri, SnmpVersion.v1, "public"));

                Assert.True(signControl.SetHeatingSystem(uri, SnmpVersion.v1, "public", "private", true, out bool timeout));
                // Turning heating on writes 0x0c (12) to the heating object, and turning it off
                // writes 0.
                Assert.Equal(0x0c, host.Int(Heating));
                Assert.True(signControl.SetHeatingSystem(uri, SnmpVersion.v1, "public", "private", false, out timeout));
                Assert.Equal(0, host.Int(Heating));

                signControl.SetIllumControl(uri, SnmpVersion.v1, "public", "private", EnumDmsIllumControlMode.manual, out timeout);
                signControl.SetIllumManLevel(uri, SnmpVersion.v1, "public", "private", 70, out timeout);
                Assert.Equal((int)EnumDmsIllumControlMode.manual, host.Int(Illumination + "1.0"));
                Assert.Equal(70, host.Int(Illumination + "6.0"));
                // Each call overwrites timeout, so only the result of the last call is checked.
                Assert.False(timeout);
            }
        }
    }
}
