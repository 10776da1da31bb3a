using System.Linq;
using System.Reflection;
using Xunit;

namespace Client.Tests
{
    /// <summary>
    /// The temperature heartbeat: AnalyseHeartData names the Dispatcher, so its field reader is
    /// called directly, on a heartbeat lowercased as AnalyseHeartData lowercases it.
    /// </summary>
    public class TemperDeviceTests
    {
        [Fact]
        public void HeartbeatFieldsReadAsSent()
        {
            string str = "{\"cmd\":\"003\",\"from\":\"TEMP1\",\"t1\":\"24.6\",\"min1\":\"10\",\"max1\":\"30\",\"alarm1\":\"off\",\"alarm1mode\":\"sms\",\"alarm1t\":\"2\",\"out\":\"00\",\"time\":\"20261213235758\",\"id\":1}";
            MethodInfo heartValue = typeof(TemperDevice).GetMethod("HeartValue", BindingFlags.Instance | BindingFlags.NonPublic);
            TemperDevice dev = new TemperDevice("T1", "000010", "ON");

            Assert.Equal(new[] { "24.6", "10", "30", "off", "sms", "2", "00", "20261213235758" },
                new[] { "t1", "min1", "max1", "alarm1", "alarm1mode", "alarm1t", "out", "time" }.Select(k => (string)heartValue.Invoke(dev, new object[] { str, k })));
        }
    }
}
