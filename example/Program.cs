using System;
using System.Drawing.Imaging;
using DRATAFEN.Classes;

namespace DRATAFEN.Example
{
    /// <summary>
    /// Opens the DICOM file named first, prints its size, bit depth, range and tags, and saves
    /// display() as the PNG named second.
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            dicomimage image = new dicomimage(args[0]);
            Console.WriteLine("size: {0} x {1}", image.getwidth(), image.getheight());
            Console.WriteLine("bits: {0}", image.bitdepth());
            Console.WriteLine("range: {0} .. {1}", image.getmin(), image.getmax());
            foreach (string tag in image.tags())
                Console.WriteLine(tag);
            if (image.bitdepth() > 0)
                image.display().Save(args[1], ImageFormat.Png);
        }
    }
}
