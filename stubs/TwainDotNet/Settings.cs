// Stand-in for the TwainDotNet fork's scan settings: the members the Scan form sets; the folder scanner ignores all but the page count.
using TwainDotNet.TwainNative;

namespace TwainDotNet
{
    public class ScanSettings
    {
        public bool UseDocumentFeeder { get; set; }
        public bool ShowTwainUI { get; set; }
        public bool ShowProgressIndicatorUI { get; set; }
        public bool UseDuplex { get; set; }
        public ResolutionSettings Resolution { get; set; }
        public AreaSettings Area { get; set; }
        public bool ShouldTransferAllPages { get; set; } = true;
        public short TransferCount { get; set; }
        public PageSettings Page { get; set; }
        public RotationSettings Rotation { get; set; }
        public bool AbortWhenNoPaperDetectable { get; set; }
    }

    public class ResolutionSettings
    {
        public static readonly ResolutionSettings Fax = new ResolutionSettings();
        public static readonly ResolutionSettings Fax_100dpi = new ResolutionSettings();
        public static readonly ResolutionSettings Fax_150dpi = new ResolutionSettings();
        public static readonly ResolutionSettings Fax_200dpi = new ResolutionSettings();
        public static readonly ResolutionSettings Fax_300dpi = new ResolutionSettings();
        public static readonly ResolutionSettings Photocopier_100dpi = new ResolutionSettings();
        public static readonly ResolutionSettings Photocopier_150dpi = new ResolutionSettings();
        public static readonly ResolutionSettings Photocopier_200dpi = new ResolutionSettings();
        public static readonly ResolutionSettings Photocopier_300dpi = new ResolutionSettings();
        public static readonly ResolutionSettings ColourPhotocopier_100dpi = new ResolutionSettings();
        public static readonly ResolutionSettings ColourPhotocopier_150dpi = new ResolutionSettings();
        public static readonly ResolutionSettings ColourPhotocopier_200dpi = new ResolutionSettings();
        public static readonly ResolutionSettings ColourPhotocopier_300dpi = new ResolutionSettings();
    }

    public class PageSettings
    {
        public static readonly PageSettings Default = new PageSettings();
        public static readonly PageSettings A5 = new PageSettings();
        public static readonly PageSettings A3 = new PageSettings();
    }

    public class RotationSettings
    {
        public bool AutomaticDeskew { get; set; }
        public bool AutomaticRotate { get; set; }
        public bool AutomaticBorderDetection { get; set; }
    }

    public class AreaSettings
    {
        public AreaSettings(Units units, float top, float left, float bottom, float right)
        {
        }
    }
}

namespace TwainDotNet.TwainNative
{
    public enum Units { Centimeters }
}
