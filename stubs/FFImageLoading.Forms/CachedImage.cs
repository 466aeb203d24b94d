// Stand-in for FFImageLoading.Forms' CachedImage: a plain Xamarin.Forms view holding Source and Aspect; a
// "resource://<name>" source is the app assembly's embedded resource of that name.
using System.Threading.Tasks;
using Xamarin.Forms;

namespace FFImageLoading.Forms
{
    /// <summary>
    /// Unlike FFImageLoading's CachedImage, which loads, caches and draws its Source, this view
    /// only holds Source and Aspect and displays nothing.
    /// </summary>
    public class CachedImage : View
    {
        public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(ImageSource), typeof(CachedImage));

        public static readonly BindableProperty AspectProperty = BindableProperty.Create(nameof(Aspect), typeof(Aspect), typeof(CachedImage), Aspect.AspectFit);

        [TypeConverter(typeof(ImageSourceConverter))]
        public ImageSource Source
        {
            get => (ImageSource)GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        public Aspect Aspect
        {
            get => (Aspect)GetValue(AspectProperty);
            set => SetValue(AspectProperty, value);
        }
    }

    public class ImageSourceConverter : TypeConverter
    {
        const string Scheme = "resource://";

        public override object ConvertFromInvariantString(string value)
        {
            if (value == null || !value.StartsWith(Scheme))
            {
                return new Xamarin.Forms.ImageSourceConverter().ConvertFromInvariantString(value);
            }
            var name = value.Substring(Scheme.Length);
            return new StreamImageSource { Stream = token => Task.FromResult(Application.Current.GetType().Assembly.GetManifestResourceStream(name)) };
        }
    }
}
