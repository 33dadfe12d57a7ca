using Updater.Classes;
using Xunit;

namespace Updater.Tests
{
    public class SerializationTests
    {
        [Fact]
        public void AutoCheckSettingIsWrittenAndReadBack()
        {
            var json = Serialization.SerializeJson(new UpdateInfo { IsAutoCheckEnabled = true }, null);
            Assert.Equal("{\"IsAutoCheckEnabled\":true}", json);
            Assert.True(((UpdateInfo)Serialization.DeserializeJson(json, typeof(UpdateInfo), null)).IsAutoCheckEnabled);
        }
    }
}
