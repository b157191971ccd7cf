using System.Windows.Forms;
using Xunit;

namespace PluginAviCapture.Tests
{
    public class PluginTests
    {
        [Fact]
        public void Load_BuildsLocalizedTabThatWaitsForValidDevice()
        {
            using (var host = new Host(open: false))
            {
                Assert.Equal("Start", host.Item("Start").Text);
                Assert.Equal("Codec option", host.Item("Properties").Text);
                Assert.Equal(" select file", host.Item("Filename").Text);
                Assert.Equal("Filename\n" + Host.Video.Replace("/video0", "\\video0"), host.Item("lblFilename").Text);
                Assert.False(host.Tab.Enabled);

                var lost = new ImageSource.VideoCaptureDevice(ImageSource.DeviceClass.Progressive, "Y16 (64x48)");
                lost.Lose();
                host.Context.OpenDevice(lost);
                Assert.False(host.Tab.Enabled);

                host.Context.OpenDevice(host.Camera);
                Assert.True(host.Tab.Enabled);
            }
        }

        [Fact]
        public void ChooseCodec_LabelAndPropertiesFollowIt()
        {
            using (var host = new Host())
            {
                host.SelectCodec("mpeg4");
                Assert.Equal("Codec:\nmpeg4", host.Item("lblCodecName").Text);
                Assert.False(host.Item("Properties").Enabled);
            }
        }

        [Fact]
        public void Record_StandInCodec_WritesEveryFrame()
        {
            using (var host = new Host())
            {
                host.SelectCodec("mpeg4");
                host.Click("Start");
                Assert.False(host.Item("Start").Enabled);
                host.Frames(5);
                host.Click("Stop");
                Assert.True(host.Item("Start").Enabled);
                Assert.Equal(5, Host.CountFrames(Host.Video));
            }
        }

        [Fact]
        public void Pause_DropsFramesUntilResumed()
        {
            using (var host = new Host())
            {
                host.SelectCodec("mjpeg");
                host.Click("Start");
                host.Frames(2);
                host.Click("Pause");
                host.Frames(3);
                host.Click("Pause");
                host.Frames(2);
                host.Click("Stop");
                Assert.Equal(4, Host.CountFrames(Host.Video));
            }
        }

        [Fact]
        public void DeviceLost_StopsRecordingAndDisablesTab()
        {
            using (var host = new Host())
            {
                host.Click("Start");
                host.Frames(3);
                host.Camera.Lose();
                Assert.False(host.Tab.Enabled);
                Assert.Equal(3, Host.CountFrames(Host.Video));
            }
        }

        [Fact]
        public void Close_StopsRecordingAndReleasesWriter()
        {
            using (var host = new Host())
            {
                host.Click("Start");
                host.Frames(3);
                PluginInterface.PluginManager.CloseAll();
                Assert.Equal(3, Host.CountFrames(Host.Video));
                Assert.True(host.Item("Start").Enabled);
            }
        }
    }
}
