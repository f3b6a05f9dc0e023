// Stand-in for the TwainDotNet fork (a TWAIN scanner driver wrapper): a plain scanner device made of folders.
// Each sub-folder of scanners/ beside the program is a source; its image files, by name, are the pages in its feeder.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;

namespace TwainDotNet
{
    public interface IWindowsMessageHook
    {
        void Post(Action action);
    }

    public class Twain
    {
        private static readonly string[] ImageExtensions = { ".png", ".jpg", ".jpeg", ".bmp", ".gif", ".tif", ".tiff" };
        private readonly IWindowsMessageHook messageHook;
        private string source;

        public Twain(IWindowsMessageHook messageHook)
        {
            this.messageHook = messageHook;
        }

        public event EventHandler<TransferImageEventArgs> TransferImage;
        public event EventHandler<ScanningCompleteEventArgs> ScanningComplete;

        private static string Folder
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "scanners"); }
        }

        public IList<string> SourceNames
        {
            get
            {
                return Directory.Exists(Folder)
                    ? Directory.GetDirectories(Folder).Select(Path.GetFileName).OrderBy(x => x).ToList()
                    : new List<string>();
            }
        }

        public bool FeederLoaded
        {
            get { return Pages().Any(); }
        }

        public void SelectSource(string sourceName)
        {
            if (!SourceNames.Contains(sourceName))
                throw new TwainException("Source not found: " + sourceName);
            source = sourceName;
        }

        /// <summary>
        /// Delivers the pages in the feeder, and then the end of the scan, through the window's message loop
        /// </summary>
        public void StartScanning(ScanSettings settings, int pageCount, int compressionMethod)
        {
            IEnumerable<string> pages = Pages();
            if (!settings.ShouldTransferAllPages)
                pages = pages.Take(settings.TransferCount);
            foreach (string page in pages.ToList())
                messageHook.Post(() =>
                {
                    using (var image = Image.FromFile(page))
                        TransferImage?.Invoke(this, new TransferImageEventArgs(new Bitmap(image)));
                });
            messageHook.Post(() => ScanningComplete?.Invoke(this, new ScanningCompleteEventArgs()));
        }

        private IEnumerable<string> Pages()
        {
            return Directory.GetFiles(Path.Combine(Folder, source))
                .Where(f => ImageExtensions.Contains(Path.GetExtension(f).ToLowerInvariant())).OrderBy(f => f);
        }
    }

    public class TwainException : Exception
    {
        public TwainException(string message) : base(message)
        {
        }
    }

    public class TransferImageEventArgs : EventArgs
    {
        public TransferImageEventArgs(Image image)
        {
            Image = image;
        }

        public Image Image { get; private set; }
    }

    public class ScanningCompleteEventArgs : EventArgs
    {
    }
}
