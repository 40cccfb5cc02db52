/*
 * Shows a placeholder image, then a web image that is cached on disk. After the first layout it
 * loads PlaceHolderSource and passes WebSource to DownloadFile, which names a cache file by
 * hashing the URL. A cached file that decodes is shown at once. Otherwise the image is downloaded
 * asynchronously to a temp file named by a GUID, moved into place under a shared lock and then
 * shown. Cache paths are built from the application base directory and the optional CacheFolder.
 */
using System;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Media;
using System.Windows.Threading;
namespace ControlLibs
{
    public partial class ImageControl : UserControl
    {
        public static readonly DependencyProperty StretchProperty =
            DependencyProperty.Register("Stretch",
            typeof(Stretch),
            typeof(ImageControl),
             new PropertyMetadata(Stretch.None));
        public Stretch Stretch
        {
            get { return (Stretch)GetValue(StretchProperty); }
            set { SetValue(StretchProperty, value); }
        }        

        public static readonly DependencyProperty PlaceHolderSourceProperty =
            DependencyProperty.Register("PlaceHolderSource", 
            typeof(string), 
            typeof(ImageControl), 
             new PropertyMetadata(string.Empty));
        public string PlaceHolderSource
        {
            get { return (string)GetValue(PlaceHolderSourceProperty); }
            set { SetValue(PlaceHolderSourceProperty, value); }
        }

        public static readonly DependencyProperty WebSourceProperty =
            DependencyProperty.Register("WebSource", 
            typeof(string), 
            typeof(ImageControl), 
             new PropertyMetadata(string.Empty));
        public string WebSource
        {
            get { return (string)GetValue(WebSourceProperty); }
            set { SetValue(WebSourceProperty, value); }
        }

        /// <summary>
        /// A folder relative to the application base directory. Leading and trailing slashes are
        /// trimmed, and an empty value means the base directory itself.
        /// </summary>
        public string CacheFolder { get; set; }

        public ImageControl()
        {
            this.InitializeComponent();
            this.LayoutUpdated += new EventHandler(ImageControl_Inner_LayoutUpdated);            
            this.Unloaded += new RoutedEventHandler(ImageControl_Inner_Unloaded);
        }

        private void ImageControl_Inner_Unloaded(object sender, RoutedEventArgs e)
        {
            // Clearing the source on unload drops the displayed bitmap. The download does not
            // start again on reload, because the layout handler has already detached.
            this.Image.Source = null;
        }

        /// <summary>
        /// Runs once after the first layout, so property values set in XAML are applied before
        /// loading. An empty or invalid placeholder path only leaves the placeholder out; the
        /// download still starts.
        /// </summary>
        private void ImageControl_Inner_LayoutUpdated(object sender, EventArgs e)
        {            
            try
            {
                this.LayoutUpdated -= new EventHandler(ImageControl_Inner_LayoutUpdated);
                try
                {
                    Image.Source = new BitmapImage(new Uri(PlaceHolderSource, UriKind.RelativeOrAbsolute));
                }
                catch { }
                DownloadFile(WebSource);
            }
            catch { }
        }

        private void DownloadFile(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                return;
            }
            // The cache file is named by the MD5 of the whole URL, so each URL has its own file and
            // a query string gives no invalid file name.
            string fileName = BitConverter.ToString(MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(url))).Replace("-", "");
            string cacheFile = GetCacheFile(fileName);
            // A cached file that fails to decode is removed by ImageIsOk, and the image is then
            // downloaded again.
            if (File.Exists(cacheFile) && ImageIsOk(cacheFile))
            {
                SetWebImageSource(cacheFile);
                return;
            }
            string tempfolder = GetTempFolder();
            string cachefolder = GetCacheFolder();
            // Both folders are created when missing; with no CacheFolder they are the same base
            // directory.
            if (!Directory.Exists(tempfolder))
            {
                Directory.CreateDirectory(tempfolder);
            }
            if (!Directory.Exists(cachefolder))
            {
                Directory.CreateDirectory(cachefolder);
            }
            // Downloading to a unique temp name keeps a partial download from ever sitting at the
            // cache path, where another control could read it.
            string tempFile = Path.Combine(tempfolder, Guid.NewGuid().ToString());
            using (var client = new WebClient())
            {
                client.DownloadFileCompleted += (sender, args) =>
               {
                   // When the download fails, the placeholder stays shown.
                   if (args.Error != null)
                   {
                       File.Delete(tempFile);
                       return;
                   }
                   // Another control may have cached the same URL while this one was downloading.
                   // Its file is kept and this copy is discarded.
                   if (File.Exists(cacheFile))
                   {
                       File.Delete(tempFile);
                   }
                   else
                   {
                       lock (safeCopy)
                       {
                           // A failed move (the cache file locked or just written by another
                           // process) drops the temp copy instead of crashing the UI thread.
                           try
                           {
                               File.Move(tempFile, cacheFile);
                           }
                           catch
                           {
                               File.Delete(tempFile);
                           }
                       }
                   }
                   SetWebImageSource(cacheFile);
               };
                client.DownloadFileAsync(new Uri(url, UriKind.RelativeOrAbsolute), tempFile);
            }
        }

        /// <summary>
        /// Static, so every ImageControl in the process moves files under the same lock. It does
        /// not coordinate with other processes.
        /// </summary>
        private static readonly object safeCopy = new object();

        private void SetWebImageSource(string file)
        {
            try
            {
                Image.Source = new BitmapImage(new Uri(file, UriKind.RelativeOrAbsolute));
            }
            catch { }
        }

        /// <summary>
        /// Tests whether the file decodes by building a BitmapImage from it. If that throws, the
        /// file is deleted; if the delete fails, it is renamed to file + ".temp" so the cache path
        /// is free. In both cases false is returned.
        /// </summary>
        private bool ImageIsOk(string file)
        {
            try
            {                
                new BitmapImage(new Uri(file, UriKind.RelativeOrAbsolute));
                return true;
            }
            catch
            {
                try
                {
                    File.Delete(file);
                }                
                catch
                {

                }
                try
                {
                    if (File.Exists(file))
                    {
                        try
                        {
                            File.Delete(file + ".temp");
                        }
                        catch { }
                        File.Move(file, file + ".temp");
                    }
                }
                catch { }
            }
            return false;
        }

        private string GetCacheFile(string fileName)
        {
            string folder = CacheFolder;
            if (string.IsNullOrEmpty(folder))
            {
                return string.Format("{0}/{1}", AppDomain.CurrentDomain.BaseDirectory, fileName);
            }
            // With CacheFolder set to "/img/", the slashes are trimmed to "img", and the result is
            // the base directory, "/img/", then the hash file name.
            if (folder.StartsWith("/"))
            {
                folder = folder.Substring(1);
            }
            if (folder.EndsWith("/"))
            {
                folder = folder.Substring(0, folder.Length - 1);
            }
            return string.Format("{0}/{1}/{2}", AppDomain.CurrentDomain.BaseDirectory, folder, fileName);
        }

        private string GetCacheFolder()
        {
            string folder = CacheFolder;
            if (string.IsNullOrEmpty(folder))
            {
                // Unlike GetCacheFile, this ends with a trailing slash. It is used only to check
                // whether the folder exists and to create it.
                return string.Format("{0}", AppDomain.CurrentDomain.BaseDirectory);
            }
            if (folder.StartsWith("/"))
            {
                folder = folder.Substring(1);
            }
            if (folder.EndsWith("/"))
            {
                folder = folder.Substring(0, folder.Length - 1);
            }
            return string.Format("{0}/{1}/", AppDomain.CurrentDomain.BaseDirectory, folder);
        }

        private string GetTempFolder()
        {
            // Temp downloads go directly into the base directory, whatever CacheFolder is set to.
            return AppDomain.CurrentDomain.BaseDirectory;
        }
    }
}
