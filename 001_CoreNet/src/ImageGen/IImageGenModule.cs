/*
 * Image-generation module: it keeps an observable ImageFile collection, takes input through
 * LoadFile, AddXml and AddFont, renders a file to a BitmapSource at a given DPI, and emits bytes
 * for a whole file or a yStart to yEnd swath.
 */
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Ink;
using System.Windows.Controls;

using CoreNet.Common;

using JasmineWrapper;
using JasmineWrapper.ImageGen;

namespace CoreNet.ImageGen
{
    public interface IImageGenModule : IModule
    {
        ItemsChangeObservableCollection<ImageFile>  imgObjs     {get;}

        BitmapSource RenderFile(ImageFile file, int x_dpi, int y_dpi);

        void SetRenderResolution(int x_dpi, int y_dpi);
        void ClearResources();
        RESULT LoadFile(string path);
        string GetXml();
        RESULT AddFont(string name, string filepath);
        RESULT AddXml(string xml);

        byte[] CreateFile();
        byte[] CreateSwath(int yStart, int yEnd);
    }
}
