/*
 * Contract for loading an image compiled into an assembly as a WPF resource.
 */
using System.Windows.Media;

namespace Prisalix.Revit.Ribbon
{
    public interface IResourceImageService
    {
        ImageSource LoadResourceImage(string assemblyName, string imagePath);
    }
}
