/*
 * Exercises the video-capture plugin through a Host fixture that loads it, exposes its toolbar
 * items by name and feeds frames from a simulated camera. Each test opens a fresh Host in a using
 * block, acts through the plugin context, the toolbar and the camera, then checks labels, enabled
 * state or the recorded file. The file at Host.Video is read back with Host.CountFrames, or byte
 * by byte for the Uncompressed format, to confirm which frames were written.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ImageSource;
using Xunit;

namespace PluginAviCapture.Tests
{
    public class PluginTests
    {
        [Fact]
        public void Load_BuildsLocalizedTabThatWaitsForValidDevice()
        {
            // With open: false no device is opened at load, so the tab must start disabled.
            using (var host = new Host(open: false))
            {
                Assert.Equal("Start", host.Item("Start").Text);
                Assert.Equal("Codec option", host.Item("Properties").Text);
                // The leading space in " select file" is part of the expected button text.
                Assert.Equal(" select file", host.Item("Filename").Text);
                // The label shows Host.Video with the separator before video0 turned into a
                // backslash.
                Assert.Equal("Filename\n" + Host.Video.Replace("/video0", "\\video0"), host.Item("lblFilename").Text);
                Assert.False(host.Tab.Enabled);

                // A lost device must leave the tab disabled; only the live camera opened
                // afterwards enables it.
                var lost = new ImageSource.VideoCaptureDevice(ImageSource.DeviceClass.Progressive, "Y16 (64x48)");
                lost.Lose();
                host.Context.OpenDevice(lost);
                Assert.False(host.Tab.Enabled);

                host.Context.OpenDevice(host.Camera);
                Assert.True(host.Tab.Enabled);
            }
        }

        [Fact]
        public void CodecList_EveryFactorysCodecs_UncompressedLastForRawDevicesOnly()
        {
            using (var host = new Host())
            {
                // Uncompressed is listed last, after the ffmpeg codecs and the other codecs, and
                // only for some devices.
                var list = (ToolStripComboBox)host.Item("Codec");
                var all = new[] { "ffmpeg | WMV1", "ffmpeg | WMV2", "ffmpeg | H264", "mjpeg", "mpeg4", "Uncompressed" };
                Assert.Equal(all, list.Items.Cast<string>());
                // Uncompressed is selected first so the next device change must drop it and fall
                // back to the first entry, WMV1.
                host.SelectCodec("Uncompressed");
                host.Context.OpenDevice(new VideoCaptureDevice(DeviceClass.TFG3, "Y16 (64x48)"));
                Assert.Equal("Codec:\nffmpeg | WMV1", host.Item("lblCodecName").Text);
                host.SelectCodec("mpeg4");
                // TFG3 and TFG4 devices and Progressive RGB32 all lose Uncompressed (Take(5) drops
                // the last entry) while a still-listed selection such as mpeg4 is kept.
                foreach (var device in new[]
                {
                    new VideoCaptureDevice(DeviceClass.TFG3, "Y16 (64x48)"),
                    new VideoCaptureDevice(DeviceClass.TFG4, "Y800 (64x48)"),
                    new VideoCaptureDevice(DeviceClass.Progressive, "RGB32 (64x48)"),
                })
                {
                    host.Context.OpenDevice(device);
                    Assert.Equal(all.Take(5), list.Items.Cast<string>());
                    Assert.Equal("mpeg4", list.SelectedItem);
                }
                // Progressive with Y800 is the only device here that brings Uncompressed back.
                host.Context.OpenDevice(new VideoCaptureDevice(DeviceClass.Progressive, "Y800 (64x48)"));
                Assert.Equal(all, list.Items.Cast<string>());
            }
        }

        [Fact]
        public void ChooseCodec_LabelAndPropertiesFollowIt()
        {
            using (var host = new Host())
            {
                host.SelectCodec("ffmpeg | H264");
                Assert.Equal("Codec:\nffmpeg | H264", host.Item("lblCodecName").Text);
                // Properties is enabled for the ffmpeg H264 codec and disabled for mpeg4.
                Assert.True(host.Item("Properties").Enabled);
                host.SelectCodec("mpeg4");
                Assert.Equal("Codec:\nmpeg4", host.Item("lblCodecName").Text);
                Assert.False(host.Item("Properties").Enabled);
            }
        }

        [Fact]
        public void CodecSettings_SavedQualityComesBackWhenChosenAgain()
        {
            using (var host = new Host())
            {
                var codec = (AccordFFMPGAviCodec)host.Plugin.SetCodec("ffmpeg | H264");
                codec.Settings.Quality = 70;
                host.Plugin.SaveCodec();
                // The settings file name is the codec name with "|" replaced by "_", plus ".dat",
                // stored under ProgramPath.
                Assert.True(File.Exists(Path.Combine(host.Context.ProgramPath, "ffmpeg _ H264.dat")));
                // Quality is zeroed after saving, so reading 70 later proves the value was
                // reloaded from the file when the codec was chosen again.
                codec.Settings.Quality = 0;
                host.SelectCodec("mpeg4");
                host.SelectCodec("ffmpeg | H264");
                Assert.Equal(70, ((AccordFFMPGAviCodec)host.Plugin.SetCodec("ffmpeg | H264")).Settings.Quality);
            }
        }

        [Theory]
        [InlineData("ffmpeg | WMV1")]
        [InlineData("ffmpeg | WMV2")]
        [InlineData("ffmpeg | H264")]
        [InlineData("mjpeg")]
        [InlineData("mpeg4")]
        public void Record_Codec_WritesEveryFrame(string codec)
        {
            using (var host = new Host())
            {
                host.SelectCodec(codec);
                host.Click("Start");
                // Start stays disabled while a recording runs and is enabled again by Stop.
                Assert.False(host.Item("Start").Enabled);
                host.Frames(5);
                host.Click("Stop");
                Assert.True(host.Item("Start").Enabled);
                Assert.Equal(5, Host.CountFrames(Host.Video));
            }
        }

        [Fact]
        public void Record_Uncompressed_WritesHeaderAndPackedFrames()
        {
            using (var host = new Host())
            {
                host.SelectCodec("Uncompressed");
                host.Click("Start");
                // SendFrame returns each frame's data so the test can pack it the same way and
                // compare bytes.
                var frames = new[] { host.Camera.SendFrame(), host.Camera.SendFrame() };
                host.Click("Stop");

                using (var reader = new BinaryReader(File.OpenRead(Host.Video)))
                {
                    // The stream starts with a fixed 16-byte GUID, then four ints: 64 and 48, the
                    // frame count 2 and 0, then a float.
                    Assert.Equal(Guid.Parse("809d6b26-65d2-4048-ad50-dc67c08cce30"), new Guid(reader.ReadBytes(16)));
                    Assert.Equal(new[] { 64, 48, 2, 0 }, new[] { reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32() });
                    Assert.Equal(15f, reader.ReadSingle());
                    for (int i = 0; i < frames.Length; i++)
                    {
                        byte[] packed = null;
                        TIS.Image.Util.Compress16BitTo12Bit(new TIS.Image.ImageDescriptor(64, 48, frames[i]), ref packed);
                        // Each frame record is a byte 1, the zero-based frame index, the packed
                        // length and the packed data; 64*48*3/2 = 4608 bytes per frame.
                        Assert.Equal(1, reader.ReadByte());
                        Assert.Equal(i, reader.ReadInt32());
                        Assert.Equal(64 * 48 * 3 / 2, reader.ReadInt32());
                        Assert.Equal(packed, reader.ReadBytes(packed.Length));
                    }
                    // The reader must end exactly at the end of the stream, so nothing follows the
                    // last frame.
                    Assert.Equal(reader.BaseStream.Length, reader.BaseStream.Position);
                }
            }
        }

        [Fact]
        public void Record_AfterSameDeviceOpenedTwice_WritesEachFrameOnce()
        {
            using (var host = new Host())
            {
                // Host has already opened this camera; opening it again must not cause each frame
                // to be written twice, so 3 frames give 3, not 6.
                host.Context.OpenDevice(host.Camera);
                host.SelectCodec("mpeg4");
                host.Click("Start");
                host.Frames(3);
                host.Click("Stop");
                Assert.Equal(3, Host.CountFrames(Host.Video));
            }
        }

        [Fact]
        public void Record_BurstJustBeforeStop_IsAllWritten()
        {
            using (var host = new Host())
            {
                host.SelectCodec("ffmpeg | H264");
                host.Click("Start");
                // Eight frames are sent straight from the camera right before Stop, and all eight
                // must still reach the file.
                for (int i = 0; i < 8; i++)
                {
                    host.Camera.SendFrame();
                }
                host.Click("Stop");
                Assert.Equal(8, Host.CountFrames(Host.Video));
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
                // Pause toggles: the second click resumes, so 2 + 2 frames are written and the 3
                // sent while paused are dropped, giving 4.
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
                var old = new VideoCaptureDevice(DeviceClass.Progressive, "Y16 (64x48)");
                host.Context.OpenDevice(old);
                host.Context.OpenDevice(host.Camera);
                // Losing a device that is no longer current must not disable the tab.
                old.Lose();
                Assert.True(host.Tab.Enabled);
                host.SelectCodec("mpeg4");
                host.Click("Start");
                host.Frames(3);
                // Losing the current camera disables the tab and ends the recording, keeping the 3
                // frames already written.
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
                host.SelectCodec("mpeg4");
                host.Click("Start");
                host.Frames(3);
                // Closing every plugin must end the recording with all 3 frames in the file and
                // re-enable Start.
                PluginInterface.PluginManager.CloseAll();
                Assert.Equal(3, Host.CountFrames(Host.Video));
                Assert.True(host.Item("Start").Enabled);
            }
        }
    }
}
