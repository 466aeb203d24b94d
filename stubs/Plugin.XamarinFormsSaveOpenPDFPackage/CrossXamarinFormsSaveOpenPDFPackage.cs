// Stand-in for Plugin.XamarinFormsSaveOpenPDFPackage: SaveAndView writes the file to the phone's Download
// folder (in the phone's app data folder) and the phone shows it.
using System.IO;
using System.Threading.Tasks;
using AndroidStub;

namespace Plugin.XamarinFormsSaveOpenPDFPackage
{
    public enum PDFOpenContext
    {
        InApp
    }

    public class SaveOpenPDFImplementation
    {
        public async Task SaveAndView(string fileName, string contentType, MemoryStream stream, PDFOpenContext context)
        {
            var folder = Path.Combine(Phone.DataDir, "Download");
            Directory.CreateDirectory(folder);
            var path = Path.Combine(folder, fileName);
            await File.WriteAllBytesAsync(path, stream.ToArray());
            Phone.Show($"Viewer ({contentType}): {path}");
        }
    }

    public static class CrossXamarinFormsSaveOpenPDFPackage
    {
        public static SaveOpenPDFImplementation Current { get; } = new SaveOpenPDFImplementation();
    }
}
