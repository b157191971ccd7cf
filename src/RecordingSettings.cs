/*
 * Holds the options for a recording: container and codec, how file names are built, and when to
 * stop or skip frames. The constructor fills every option with a default. Override copies all of
 * another instance's values into this one.
 */
namespace PluginAviCapture
{
    public class RecordingSettings
    {
        public string ContainerType { get; set; }
        public string Codec { get; set; }
        public bool Uncompressed { get; set; }

        // if this codec is unspecified, then it really is not specified, i.e don't deal with it.
        public bool Unspecified { get; set; }

        public bool AutomatedFilenameEnabled { get; set; }
        public string TargetDirectory { get; set; }
        public string FilenamePrefix { get; set; }
        public bool IndexEnabled { get; set; }
        public int Index { get; set; }
        public bool TimeStampEnabled { get; set; }
        public int TimeStampMode { get; set; }
        public string VideoFileName { get; set; }
        public bool StopAfterTimeEnabled { get; set; }
        /// <summary>
        /// Held as text in hours:minutes:seconds form; the default "00:01:00" is one minute.
        /// </summary>
        public string StopAfterTime { get; set; }
        public bool StopAfterFrameNumberEnabled { get; set; }
        public int StopAfterFrameNumber { get; set; }
        public bool CaptureOneOutOfEnabled { get; set; }
        /// <summary>
        /// Captures one frame out of this many when CaptureOneOutOfEnabled is set; the default is
        /// 5.
        /// </summary>
        public int CaptureOneOutOf { get; set; }

        /// <summary>
        /// Every switch starts off. File names default to the user's Personal folder with the
        /// prefix "video", and the codec defaults to "DV Video Encoder".
        /// </summary>
        public RecordingSettings()
        {
            ContainerType = "Avi";
            Codec = "DV Video Encoder";
            Uncompressed = false;
            Unspecified = false;
            AutomatedFilenameEnabled = false;
            TargetDirectory = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            FilenamePrefix = "video";
            IndexEnabled = false;
            Index = 0;
            TimeStampEnabled = false;
            TimeStampMode = 0;
            VideoFileName = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal) + @"\video.avi";
            StopAfterTimeEnabled = false;
            StopAfterTime = "00:01:00";
            StopAfterFrameNumberEnabled = false;
            StopAfterFrameNumber = 10;
            CaptureOneOutOfEnabled = false;
            CaptureOneOutOf = 5;
        }

        /// <summary>
        /// Copies all eighteen properties, each one a direct assignment; passing null throws a
        /// NullReferenceException.
        /// </summary>
        public void Override(RecordingSettings settings)
        {
            ContainerType = settings.ContainerType;
            Codec = settings.Codec;
            Uncompressed = settings.Uncompressed;
            Unspecified = settings.Unspecified;
            AutomatedFilenameEnabled = settings.AutomatedFilenameEnabled;
            TargetDirectory = settings.TargetDirectory;
            FilenamePrefix = settings.FilenamePrefix;
            IndexEnabled = settings.IndexEnabled;
            Index = settings.Index;
            TimeStampEnabled = settings.TimeStampEnabled;
            TimeStampMode = settings.TimeStampMode;
            VideoFileName = settings.VideoFileName;
            StopAfterTime = settings.StopAfterTime;
            StopAfterTimeEnabled = settings.StopAfterTimeEnabled;
            StopAfterFrameNumber = settings.StopAfterFrameNumber;
            StopAfterFrameNumberEnabled = settings.StopAfterFrameNumberEnabled;
            CaptureOneOutOfEnabled = settings.CaptureOneOutOfEnabled;
            CaptureOneOutOf = settings.CaptureOneOutOf;
        }
    }
}
