using System;
using System.Windows.Media;
using Prisalix.Revit.Ribbon;

namespace PribeMex.Common.Helpers
{
    /// <summary>
    /// The images in Resources, compiled into this assembly as WPF resources.
    /// </summary>
    public static class ImageHelper
    {
        private const string NamePrefix = ".Resources.";
        private static readonly ResourceImageService Images = new ResourceImageService();

        /// <summary>
        /// ".Resources.Sync_16px.png" names Resources/Sync_16px.png.
        /// </summary>
        public static ImageSource PngImageSource(string resourceName)
        {
            return Images.LoadResourceImage(ResourceUri(resourceName.Substring(NamePrefix.Length)));
        }

        /// <summary>
        /// The pack URI of Resources/fileName, for a window's Icon.
        /// </summary>
        public static string IcoImagePath(string fileName)
        {
            return ResourceUri(fileName).ToString();
        }

        private static Uri ResourceUri(string fileName)
        {
            return Images.GetResourceImageUri(typeof(ImageHelper).Assembly, "Resources/" + fileName);
        }
    }
}
