// Stand-in for the shared-side surface of FFImageLoading.Forms, which no registry here serves:
// CachedImage with SetIsLoading, and ImageSourceConverter turning "resource://Name" into the image
// embedded under that name.
using System;
using System.Linq;
using Xamarin.Forms;

namespace FFImageLoading.Forms
{
    /// <summary>Xamarin.Forms' Image already has SetIsLoading.</summary>
    public class CachedImage : Image
    {
    }

    public class ImageSourceConverter : TypeConverter
    {
        const string ResourceScheme = "resource://";

        public override object ConvertFromInvariantString(string value)
        {
            var name = value.Substring(ResourceScheme.Length);
            var assembly = AppDomain.CurrentDomain.GetAssemblies()
                .FirstOrDefault(a => !a.IsDynamic && a.GetManifestResourceNames().Contains(name));
            if (assembly == null)
                throw new InvalidOperationException("No embedded resource " + name);
            return ImageSource.FromResource(name, assembly);
        }
    }
}
