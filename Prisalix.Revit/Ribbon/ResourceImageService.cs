/*
 * Builds WPF pack URIs for images compiled as resources into an assembly, and loads them as
 * BitmapImage objects. Each loading overload ends in the Uri overload that takes decode sizes.
 */
using System;
using System.Reflection;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Prisalix.Revit.Ribbon
{

    public class ResourceImageService : IResourceImageService
    {
               
        public Uri GetResourceImageUri(string assemblyName, string imagePath)
        {
            return new Uri($"pack://application:,,,/{assemblyName};component/{imagePath}");
        }

        public Uri GetResourceImageUri(Assembly assembly, string imagePath)
        {
            return GetResourceImageUri(assembly.GetName().Name, imagePath);
        }
        
        public ImageSource LoadResourceImage(string assemblyName, string imagePath)
        {
            return LoadResourceImage(GetResourceImageUri(assemblyName, imagePath));
        }

        public ImageSource LoadResourceImage(Uri imageUri)
        {
            // A decode width and height of zero leave the image at its natural pixel size.
            return LoadResourceImage(imageUri, 0, 0);
        }

        public ImageSource LoadResourceImage(Assembly assembly, string imagePath)
        {
            return LoadResourceImage(GetResourceImageUri(assembly, imagePath));
        }

        public ImageSource LoadResourceImage(Uri imageUri, int decodeWidth, int decodeHeight)
        {
            var icon = new BitmapImage();
            // Properties take effect only when set between BeginInit and EndInit; EndInit starts
            // loading from UriSource.
            icon.BeginInit();
            icon.DecodePixelWidth = decodeWidth;
            icon.DecodePixelHeight = decodeHeight;
            icon.UriSource = imageUri;
            icon.EndInit();
            return icon;
        }


    }
}
