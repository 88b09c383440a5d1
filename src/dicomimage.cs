/*
 * Holds one grayscale image as a byte or ushort pixel array, with its width, height and bit depth,
 * and draws it as a 24-bit gray Bitmap by mapping a chosen low..high window linearly onto 0..255.
 * Pixels come either from a file read through DicomDecoder, which draws the image at once over its
 * full range, or from a raw array, where the caller must set the size and depth, as
 * getimagerectangle does. The fields min, max, oldm, oldM, zeroiswhite and bmp are shared by the
 * methods: setmaxandmin8/16 must run before the no-argument renderers and before the inversions,
 * which reflect samples about max. Region statistics, profiles, histograms, convolution,
 * equalization and a uniformity pipeline read the pixels row-major as x + y*Width, and several
 * rewrite them in place without redrawing. Most methods branch on bitDepth to choose pixels8 or
 * pixels16.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using ZedGraph;

namespace DRATAFEN.Classes
{ 
    public class dicomimage
    {
        /// <summary>
        /// Only the file constructor creates the decoder; it stays null on instances built from
        /// arrays.
        /// </summary>
        private DicomDecoder dd;
        /// <summary>
        /// 8-bit samples in row-major order, one byte per pixel, read when bitDepth is 8.
        /// </summary>
        private byte[] pixels8;
        /// <summary>
        /// 16-bit samples in the same layout; the uniformity steps also put their size x size grid
        /// here and switch bitDepth to 16.
        /// </summary>
        private ushort[] pixels16;
        private int Width;
        private int Height;
        private int bitDepth;
        /// <summary>
        /// max and min are the full-image extremes from the last setmaxandmin8/16 call; the
        /// no-argument renderers, invertpixels and changecolortype use them, so they must be
        /// recomputed after the pixels change.
        /// </summary>
        private int max;
        private int min;
        /// <summary>
        /// The last rendered image; each render allocates a new Bitmap here, and the public display
        /// and invert methods return it.
        /// </summary>
        private Bitmap bmp;
        /// <summary>
        /// oldM and oldm hold the window last given to the windowed renderers, as returned by
        /// getoldM and getoldm.
        /// </summary>
        private int oldM;
        private int oldm;
        /// <summary>
        /// When true every renderer reverses the ramp, so the top of the window draws black and the
        /// bottom draws white.
        /// </summary>
        private bool zeroiswhite;
        #region GENERATES
        /// <summary>
        /// No pixels, with Width, Height and bitDepth left at 0.
        /// </summary>
        public dicomimage()
        {
             pixels16=null;
             pixels8 = null;
             zeroiswhite = false;
        }
        /// <summary>
        /// Keeps the given array reference as pixels16; Width, Height and bitDepth stay 0 until
        /// code with access to the private fields sets them, as getimagerectangle does.
        /// </summary>
        public dicomimage(ushort[] dicominfo)
        {
            pixels16 = dicominfo;
            pixels8 = null;
            zeroiswhite = false;
        }
        /// <summary>
        /// Same as the ushort constructor but keeps the array as pixels8.
        /// </summary>
        public dicomimage(byte[] dicominfo)
        {
            pixels8 = dicominfo;
            pixels16 = null;
            zeroiswhite = false;
        }
        /// <summary>
        /// Reads the file during construction; on success the image is already drawn in bmp over
        /// its full range, and on failure a message box is shown and bmp holds a blank light-gray
        /// 1024x1024 image.
        /// </summary>
        public dicomimage(string file)
        {
            pixels16 = null;
            pixels8 = null;
            dd = new DicomDecoder();
            zeroiswhite = false;
            ReadAndDisplayDicomFile(file);
        }
        #endregion
        #region DICOM PROPERTIES
        /// <summary>
        /// bitsAllocated from the decoder, or 16 after getimagerectangle or the uniformity steps.
        /// </summary>
        public int bitdepth()
        {
            return this.bitDepth;
        }
        public int getoldm()
        {
            return this.oldm;
        }
        public int getoldM()
        {
            return this.oldM;
        }
        public int getmin()
        {
            return this.min;
        }
        public int getmax()
        {
            return this.max;
        }
        public int getwidth()
        {
            return this.Width;
        }
        public int getheight()
        {
            return this.Height;
        }
        /// <summary>
        /// Only sets the flag; the current bmp keeps its look until the next render.
        /// </summary>
        public void changereadcolor(bool type)
        {
            zeroiswhite = type;
        }
        /// <summary>
        /// Records the window as oldm and oldM so getoldm and getoldM can return the last range
        /// used.
        /// </summary>
        public Bitmap display(int m, int M)
        {
            this.oldm = m;
            this.oldM = M;

            // Depth 8 uses the byte renderer; every other depth goes to the 16-bit one.
            if (this.bitDepth == 8)
            {
                this.changescaleofpixelsdisplayed8(m,M);
                return bmp;
            }
            else
            {
                this.changescaleofpixelsdisplayed16(m,M);
                return bmp;
            }
        }
        /// <summary>
        /// Rescans min and max from the current pixels before drawing, so edits made in place such
        /// as convolution or equalization show across the full range; unlike display(m, M) it
        /// leaves oldm and oldM as they were.
        /// </summary>
        public Bitmap display()
        {
            

            if (this.bitDepth == 8)
            {
                this.setmaxandmin8();
                this.changescaleofpixelsdisplayed8();
                return bmp;
            }
            else
            {
                this.setmaxandmin16();
                this.changescaleofpixelsdisplayed16();
                return bmp;
            }
        }
        /// <summary>
        /// Returns the decoder's list as it is; on instances built from arrays dd is null, so this
        /// call throws NullReferenceException there.
        /// </summary>
        public List<string> tags()
        {
            return dd.dicomInfo;
        }
        /// <summary>
        /// Inverts the pixel data itself, not just the display, then recomputes min and max and
        /// redraws over them.
        /// </summary>
        public Bitmap invertimage()
        {
            if (this.bitDepth == 8)
            {
                // The reflection uses the max from the previous scan: with min 100 and max 900, a
                // 900 becomes 0 and a 100 becomes 800, and the rescan then finds the new range
                // 0..800.
                this.invertpixels8();
                this.setmaxandmin8();
                this.changescaleofpixelsdisplayed8();
            }
            else
            {
                this.invertpixels16();
                this.setmaxandmin16();
                this.changescaleofpixelsdisplayed16();
            }
            return bmp;
        }
        #endregion
        #region Image Control
        private void ReadAndDisplayDicomFile(string fileName)
        {
            // The success flag is read right after the name is assigned, and the rest of the
            // method depends on it.
            dd.DicomFileName = fileName;
            bool fileread = dd.dicomFileReadSuccess;

            if (fileread)
            {
                this.Width = dd.width;
                this.Height = dd.height;
                // Bits allocated per sample decides which array is filled; a depth other than 8 or
                // 16 loads no pixels and leaves bmp null.
                this.bitDepth = dd.bitsAllocated;

                if (this.bitDepth == 8)
                {
                    this.pixels8 = null;
                    dd.GetPixels8(ref this.pixels8);
                    this.setmaxandmin8();
                    // Drawing over min..max puts the darkest sample at 0 and the brightest at 255,
                    // and also records that window in oldm and oldM.
                    this.changescaleofpixelsdisplayed8(min, max);
                }
                if (this.bitDepth == 16)
                {
                    this.pixels16=null;

                    dd.GetPixels16(ref this.pixels16);
                    this.setmaxandmin16();
                    this.changescaleofpixelsdisplayed16(min, max);
                }

            }
            else
            {
                // The message chosen depends on the decoder's dicmFound and dicomDir flags.
                if (!dd.dicmFound)
                {
                    MessageBox.Show("Este arquivo não é válido.");
                }
                else
                {
                    if (dd.dicomDir)
                        MessageBox.Show("Este arquivo parece com um arquivo DICOM, mas não contém uma imagem.");
                    else
                        MessageBox.Show("Não foi possível ler o arquivo solicitado\nNo entanto será possível visualizar as Tasgs do arquivo.");
                }

                // A blank bitmap is built so callers still get an image; Width and Height stay 0
                // in this case.
                bmp = new Bitmap(1024, 1024, PixelFormat.Format24bppRgb);
                BitmapData data = bmp.LockBits(new Rectangle(0, 0, 1024, 1024), ImageLockMode.WriteOnly, bmp.PixelFormat);
                unsafe
                {
                    int bytesPerPixel = 3;
                    // per ogni riga
                    for (int i = 0; i < data.Height; i++)
                    {
                        // Rows can be padded, so each row starts at Scan0 plus i times Stride
                        // rather than i*Width*3.
                        byte* row = (byte*)data.Scan0 + (i * data.Stride);
                        // per ogni colonna

                        for (int j = 0; j < data.Width; j++)
                        {
                            // The same value in all three channels gives gray; 224 is a light
                            // gray.
                            byte color = 224;
                            int jj = j * bytesPerPixel;
                            *(row + jj) = color;
                            *(row + jj + 1) = color;
                            *(row + jj + 2) = color;
                        }
                    }
                }
                bmp.UnlockBits(data);

                
            }
        }
        /// <summary>
        /// Maps each sample p to (p - m)*255/|M - m|, clamped to 0..255. Example m=50, M=150: a
        /// sample of 100 gives 50*255/100 = 127.5, cast to 127; samples under 50 draw 0 and samples
        /// over 150 draw 255.
        /// </summary>
        private unsafe void changescaleofpixelsdisplayed8(int m, int M)
        {
            oldm = m;
            oldM = M;
            
            double step = Math.Abs(Convert.ToDouble(M - m));
            bmp = new Bitmap(Width, Height, PixelFormat.Format24bppRgb);

            // LockBits exposes the bitmap memory for direct writes; UnlockBits must follow before
            // the bitmap is used.
            BitmapData data = bmp.LockBits(new Rectangle(0, 0, Width, Height), ImageLockMode.WriteOnly, bmp.PixelFormat);
            if (!zeroiswhite)
            {
                
                unsafe
                {
                    // Format24bppRgb stores three bytes per pixel, so column j starts at byte j*3
                    // of the row.
                    int bytesPerPixel = 3;
                    // per ogni riga
                    for (int i = 0; i < data.Height; i++)
                    {
                        // puntatore alla zona di memoria dove scrivere (ad inizio riga)
                        byte* row = (byte*)data.Scan0 + (i * data.Stride);
                        // per ogni colonna
                        for (int j = 0; j < data.Width; j++)
                        {
                            // data.Width equals Width here, so the source index is the same
                            // row-major position as the target pixel.
                            double value = ((double)(pixels8[i * data.Width + j] - m) * 255) / step;
                            if (value > 255)
                                value = 255;
                            if (value < 0)
                                value = 0;
                            byte color = (byte)value;
                            int jj = j * bytesPerPixel;
                            *(row + jj) = color;
                            *(row + jj + 1) = color;
                            *(row + jj + 2) = color;
                        }
                    }
                }
                bmp.UnlockBits(data);
            }
            else
            {
                unsafe
                {
                    int bytesPerPixel = 3;
                    // per ogni riga
                    for (int i = 0; i < data.Height; i++)
                    {
                        byte* row = (byte*)data.Scan0 + (i * data.Stride);
                        // per ogni colonna
                        for (int j = 0; j < data.Width; j++)
                        {
                            // Reversed ramp: M draws 0 and m draws 255. With m=50, M=150 a sample
                            // of 60 gives (150-60)*255/100 = 229.5, cast to 229.
                            double value = ((double)(M - pixels8[i * data.Width + j]) * 255) / step;
                            if (value > 255)
                                value = 255;
                            if (value < 0)
                                value = 0;
                            byte color = (byte)value;
                            int jj = j * bytesPerPixel;
                            *(row + jj) = color;
                            *(row + jj + 1) = color;
                            *(row + jj + 2) = color;

                        }
                    }
                    // In this branch the unlock sits inside the unsafe block; it still runs once,
                    // after both loops.
                    bmp.UnlockBits(data);
                }


            }
        }
        /// <summary>
        /// 16-bit form of the windowed renderer. Example m=1000, M=3000: a sample of 1500 gives
        /// 500*255/2000 = 63.75, drawn as 63.
        /// </summary>
        private unsafe void changescaleofpixelsdisplayed16(int m, int M)
        {
            oldm = m;
            oldM = M;

            double step = Math.Abs(Convert.ToDouble(M - m));
            bmp = new Bitmap(Width, Height, PixelFormat.Format24bppRgb);

            BitmapData data = bmp.LockBits(new Rectangle(0, 0, Width, Height), ImageLockMode.WriteOnly, bmp.PixelFormat);
            if (!zeroiswhite)
            {
                unsafe
                {
                    double color;
                    for (int i = 0; i < data.Height; i++)
                    {
                        byte* row = (byte*)data.Scan0 + (i * data.Stride);
                        for (int j = 0; j < data.Width; j++)
                        {
                            // The subtraction is done in int, so a sample below m gives a negative
                            // value that the clamp turns into 0.
                            color = Convert.ToDouble(pixels16[i * data.Width + j] - m) * 255 / step;
                            if (color > 255)
                                color = 255;
                            if (color < 0)
                                color = 0;
                            *(row + (j * 3)) = (byte)color;
                            *(row + (j * 3) + 1) = (byte)color;
                            *(row + (j * 3) + 2) = (byte)color;

                        }
                    }
                }
                bmp.UnlockBits(data);
            }
            else
            {
                unsafe
                {
                    double color;
                    for (int i = 0; i < data.Height; i++)
                    {
                        byte* row = (byte*)data.Scan0 + (i * data.Stride);
                        for (int j = 0; j < data.Width; j++)
                        {
                            // Reversed ramp for 16-bit samples: a sample equal to M draws 0 and
                            // one equal to m draws 255.
                            color = Convert.ToDouble(M - pixels16[i * data.Width + j]) * 255 / step;
                            if (color > 255)
                                color = 255;
                            if (color < 0)
                                color = 0;
                            *(row + (j * 3)) = (byte)color;
                            *(row + (j * 3) + 1) = (byte)color;
                            *(row + (j * 3) + 2) = (byte)color;

                        }
                    }
                }
                bmp.UnlockBits(data);

            }
        }
        /// <summary>
        /// Same ramp as the windowed renderer, but the window is the stored min..max and oldm and
        /// oldM are not touched; callers run setmaxandmin8 first so the full range fills 0..255.
        /// </summary>
        private unsafe void changescaleofpixelsdisplayed8()
        {


            double step = Math.Abs(Convert.ToDouble(max - min));
            bmp = new Bitmap(Width, Height, PixelFormat.Format24bppRgb);
            
            BitmapData data = bmp.LockBits(new Rectangle(0, 0, Width, Height), ImageLockMode.WriteOnly, bmp.PixelFormat);
            if (!zeroiswhite)
            {

                unsafe
                {
                    double color;
                    for (int i = 0; i < data.Height; i++)
                    {

                        byte* row = (byte*)data.Scan0 + (i * data.Stride);
                        for (int j = 0; j < data.Width; j++)
                        {
                            color = Convert.ToDouble(pixels8[i * data.Width + j] - min) * 255 / step;
                            if (color > 255)
                                color = 255;
                            if (color < 0)
                                color = 0;
                            *(row + (j * 3)) = (byte)color;
                            *(row + (j * 3) + 1) =  (byte)color;
                            *(row + (j * 3) + 2) =  (byte)color;

                        }
                    }
                }
                bmp.UnlockBits(data);
            }
            else
            {
                unsafe
                {
                    double color;
                    for (int i = 0; i < data.Height; i++)
                    {

                        byte* row = (byte*)data.Scan0 + (i * data.Stride);
                        for (int j = 0; j < data.Width; j++)
                        {
                            // Reversed ramp over min..max: the brightest sample draws black and
                            // the darkest white.
                            color = Convert.ToDouble(max - pixels8[i * data.Width + j]) * 255 / step;
                            if (color > 255)
                                color = 255;
                            if (color < 0)
                                color = 0;
                            *(row + (j * 3)) = (byte)color;
                            *(row + (j * 3) + 1) = (byte)color;
                            *(row + (j * 3) + 2) = (byte)color;

                        }
                    }
                }
                bmp.UnlockBits(data);
            }
        }
        /// <summary>
        /// 16-bit form of the full-range renderer, again using the stored min and max and leaving
        /// oldm and oldM alone.
        /// </summary>
        private unsafe void changescaleofpixelsdisplayed16()
        {
            double step = Math.Abs(Convert.ToDouble(max - min));
            bmp = new Bitmap(Width, Height, PixelFormat.Format24bppRgb);

            BitmapData data = bmp.LockBits(new Rectangle(0, 0, Width, Height), ImageLockMode.WriteOnly, bmp.PixelFormat);
            if (!zeroiswhite)
            {
                unsafe
                {
                    double color;
                    for (int i = 0; i < data.Height; i++)
                    {
                        byte* row = (byte*)data.Scan0 + (i * data.Stride);
                        for (int j = 0; j < data.Width; j++)
                        {
                            // Clamped to 0..255 before the cast to byte, so a pixel outside
                            // min..max shows black or white.
                            color = Convert.ToDouble(pixels16[i * data.Width + j] - min) * 255 / step;
                            if (color > 255)
                                color = 255;
                            if (color < 0)
                                color = 0;
                            *(row + j * 3) = (byte)color;
                            *(row + j * 3 + 1) = (byte)color;
                            *(row + j * 3 + 2) = (byte)color;


                        }
                    }
                }
                bmp.UnlockBits(data);
            }
            else
            {
                unsafe
                {
                    double color;
                    for (int i = 0; i < data.Height; i++)
                    {
                        byte* row = (byte*)data.Scan0 + (i * data.Stride);
                        for (int j = 0; j < data.Width; j++)
                        {
                            // Reversed ramp: max draws 0 and min draws 255.
                            color = Convert.ToDouble(max - pixels16[i * data.Width + j]) * 255 / step;
                            if (color > 255)
                                color = 255;
                            if (color < 0)
                                color = 0;
                            *(row + j * 3) = (byte)color;
                            *(row + j * 3 + 1) = (byte)color;
                            *(row + j * 3 + 2) = (byte)color;

                        }
                    }
                }
                bmp.UnlockBits(data);

            }
        }
        /// <summary>
        /// min starts at 1000 and max at 0, outside the byte range, so the first sample replaces
        /// both; an empty array leaves min at 1000 and max at 0.
        /// </summary>
        private void setmaxandmin8()
        {
            this.max = 0;
            this.min = 1000;
            for (int i = 0; i < pixels8.Length; i++)
            {
                if (pixels8[i] > max)
                    max = pixels8[i];
                if (pixels8[i] < min)
                    min = pixels8[i];
            }
        }
        /// <summary>
        /// 100000 is above the largest ushort, 65535, so any sample lowers min on the first pass.
        /// </summary>
        private void setmaxandmin16()
        {
            this.max = 0;
            this.min = 100000;
            for (int i = 0; i < pixels16.Length; i++)
            {
                if (pixels16[i] > max)
                    max = pixels16[i];
                if (pixels16[i] < min)
                    min = pixels16[i];
            }
        }
        #endregion
        #region STATISTICS
        
         /// <summary>
         /// Returns the minimum in X and the maximum in Y over a rectangle in image coordinates;
         /// indices are not bounds-checked, so the rectangle must lie inside the image.
         /// </summary>
         public Point maxandmin(Rectangle calc)
        {
            if (bitDepth == 8)
                return maxandmin8(calc);
            else
                return maxandmin16(calc);
        }
        private Point maxandmin8(Rectangle calc)
        {
            int max = 0;
            int min = 100000;
            // Rows are counted from 0 and offset by calc.Y, while columns run from calc.X
            // directly; an empty rectangle returns (100000, 0).
            for (int i = 0; i < calc.Height; i++)
            {
                for (int j = calc.X; j < calc.X + calc.Width; j++)
                {
                    if (pixels8[j + (i + calc.Y) * Width] > max)
                        max = pixels8[j + (i + calc.Y) * Width];
                    if (pixels8[j + (i + calc.Y) * Width] < min)
                        min = pixels8[j + (i + calc.Y) * Width];
                }
            }
            return new Point(min, max);
        }
        private Point maxandmin16(Rectangle calc)
        {
            int max = 0;
            int min = 100000;
            for (int i = 0; i < calc.Height; i++)
            {
                for (int j = calc.X; j < calc.X + calc.Width; j++)
                {
                    if (pixels16[j + (i + calc.Y) * Width] > max)
                        max = pixels16[j + (i + calc.Y) * Width];
                    if (pixels16[j + (i + calc.Y) * Width] < min)
                        min = pixels16[j + (i + calc.Y) * Width];
                }
            }
            return new Point(min, max);
        }
        /// <summary>
        /// Mean over the rectangle; a zero-area rectangle gives 0.0/0, which is NaN.
        /// </summary>
        public double average(Rectangle calc)
        {
            if (bitDepth == 8)
                return averagevalue8(calc);
            else
                return averagevalue16(calc);
        }
        private double averagevalue8(Rectangle calc)
        {
            double average = 0;

            for (int i = 0; i < calc.Height; i++)
            {
                for (int j = calc.X; j < calc.X + calc.Width; j++)
                {
                    // The sum is kept as a double, so large regions of 16-bit data do not overflow
                    // it.
                    average += pixels8[j + (i + calc.Y) * Width];
                }
            }
            return average / (calc.Width * calc.Height);
           
        }
        private double averagevalue16(Rectangle calc)
        {
            double average = 0;

            for (int i = 0; i  < calc.Height; i++)
            {
                for (int j = calc.X; j < calc.X + calc.Width; j++)
                {
                    average += pixels16[j + (i + calc.Y) * Width];
                }
            }
            return average / (calc.Width * calc.Height);

        }
        /// <summary>
        /// The mean is computed first and passed in, so the region is scanned twice. Example
        /// samples 2, 4, 6: mean 4, squared deviations 4 + 0 + 4 = 8, divided by n - 1 = 2 gives 4,
        /// result 2.
        /// </summary>
        public double stddev(Rectangle calc)
        {
            if (bitDepth == 8)
                return stddev8(calc, averagevalue8(calc));
            else
                return stddev16(calc, averagevalue16(calc));
        }
        private double stddev8(Rectangle calc, double average)
        {
            double stddev = 0;

            for (int i = 0; i < calc.Height; i++)
            {
                for (int j = calc.X; j < calc.X + calc.Width; j++)
                {
                    stddev += Math.Pow(pixels8[j + (i + calc.Y) * Width]-average,2);
                }
            }
            // Dividing by n - 1 gives the sample standard deviation; a one-pixel region gives 0/0,
            // which is NaN.
            return Math.Sqrt(stddev/((calc.Width * calc.Height)-1));

        }
        private double stddev16(Rectangle calc, double average)
        {
            double stddev = 0;

            for (int i = 0; i < calc.Height; i++)
            {
                for (int j = calc.X; j < calc.X + calc.Width; j++)
                {
                    stddev += Math.Pow(pixels16[j + (i + calc.Y) * Width] - average, 2);
                }
            }
            return Math.Sqrt(stddev / ((calc.Width * calc.Height) - 1));
        }
        #endregion 
        #region UNIFORMITY
        /// <summary>
        /// Replaces the image with a size x size grid: patches are summed into cells, the grid is
        /// smoothed, then zero cells and their neighbours are cleared, along with edge cells below
        /// 75% of a central mean. The grid is drawn during the summing step, before smoothing, so
        /// bmp shows the unsmoothed grid until the next render. After the summing step bitDepth is
        /// 16, which is why the 8-bit branch also calls filter16. The border passes reach 15 rows
        /// and 10 columns in from each side, so size must be at least 15 to stay inside the grid.
        /// </summary>
        public void uniformidity(int size)
        {
            if (bitDepth == 8)
            {
                acumulateimage8(size);
                filter16(size);
                removebadpixels(size);
            }
            else
            {
                acumulateimage16(size);
                filter16(size);
                removebadpixels(size);
            
            }
            
        }
        /// <summary>
        /// Returns (max - min)/(max + min) as a fraction. Example min 900, max 1100: 200/2000 =
        /// 0.1. Because the numerator is a double, a region that is all zero gives NaN.
        /// </summary>
        public double IntegralUnifform(Rectangle calc)
        {
            Point min_max = this.maxandmin(calc);

            return (double)(min_max.Y - min_max.X) / (min_max.Y + min_max.X);
            
        }
        /// <summary>
        /// Reads pixels16 whatever bitDepth is, and returns a percentage, unlike IntegralUnifform.
        /// </summary>
        public double DifferentialUnifform(Rectangle calc)
        {
            return unifordiff16(calc);
        }
        /// <summary>
        /// i is the column and j the row; coordinates outside the image and depths other than 8 or
        /// 16 return 0, the same as a real zero sample.
        /// </summary>
        public int returnvalue(int i, int j)
        {
            if (i >= 0 && i < Width && j >= 0 && j < Height)
            {
                if (bitDepth == 8)
                    return pixels8[i + j * Width];
                else if (bitDepth == 16)
                    return pixels16[i + j * Width];
                else
                    return 0;
            }
            else
                return 0;
        }
        #region Support for Differential Uniformity
       
        /// <summary>
        /// Slides a five-pixel window down every column and then along every row of the rectangle,
        /// computes (max - min)/(max + min) for each window, keeps the largest and returns it times
        /// 100. Example window 100, 102, 98, 101, 99: 4/200 = 0.02, giving 2. A side shorter than 5
        /// skips that direction, and if both are shorter the result is 0.
        /// </summary>
        private double unifordiff16(Rectangle calc)
        {
            int max;
            int min;
            float temp;
            float mainvalue=0;
            if (calc.Height >= 5)
            {
                // i stops at Height - 5 so the rows i..i+4 of each window stay inside the
                // rectangle.
                for (int i = 0; i < calc.Height-4; i++)
                {
                    for (int j = calc.X; j < calc.X + calc.Width; j++)
                    {
                        max = 0;
                        min = 100000;
                        for (int m = 0; m < 5; m++)
                        {
                            if (pixels16[j + (i + calc.Y +m) * Width] > max)
                                max = pixels16[j + (i + calc.Y +m) * Width];
                            if (pixels16[j + (i + calc.Y +m) * Width] < min)
                                min = pixels16[j + (i + calc.Y + m) * Width];
                        }
                        // A window of all zeros gives 0f/0, which is NaN; NaN never compares
                        // greater, so it is never kept.
                        temp = (float)(max - min) / (max + min);
                        if (temp > mainvalue)
                            mainvalue = temp;
                    }
                }
            }
            if (calc.Width >= 5)
            {
                for (int i = 0; i < calc.Height ; i++)
                {
                    // j runs up to X + Width - 5 inclusive, so the last window covers the final
                    // five columns.
                    for (int j = calc.X; j <= calc.X + calc.Width-5; j++)
                    {
                        max = 0;
                        min = 100000;
                        for (int m = 0; m < 5; m++)
                        {
                            if (pixels16[j + m + (i + calc.Y) * Width] > max)
                                max = pixels16[j + m+ (i + calc.Y) * Width];
                            if (pixels16[j + m + (i + calc.Y) * Width] < min)
                                min = pixels16[j + m + (i + calc.Y) * Width];
                        }
                        temp = (float)(max - min) / (max + min);
                        if (temp > mainvalue)
                            mainvalue = temp;
                    }
                }
            }
            return mainvalue * 100;
        }
        private void acumulateimage8(int size)
        {
            // blocos is Width / size, the side of one patch. Each grid cell is the sum of a
            // blocos x blocos patch, held in a ushort, so the sum wraps past 65535.
            int blocos = Width / size;
            ushort temp;
            ushort[] acumulated = new ushort[size * size];
            for (int i = 0; i < size; i++)
            {
                for (int j = 0; j < size; j++)
                {
                    temp = 0;
                    // m steps across columns and n down rows; both use the same blocos step taken
                    // from Width, so with Width 512 and size 64, cell (i, j) sums columns 8i..8i+7
                    // and rows 8j..8j+7.
                    for (int m = 0; m < blocos; m++)
                    {
                        for (int n = 0; n < blocos; n++)
                            temp += pixels8[i * blocos + m + (j * blocos + n) * Width];
                    }
                    acumulated[i + j * (size)] = temp;
                }
            }
            // The grid replaces the image: pixels16 holds it, Width and Height become size, and
            // bitDepth becomes 16, while pixels8 still holds the old samples.
            pixels16 = acumulated;
            Width = Height = size;
            bitDepth = 16;
            setmaxandmin16();
            // The range is rescanned and the grid drawn over it, which also sets oldm and oldM.
            this.changescaleofpixelsdisplayed16(min, max);
        }
        /// <summary>
        /// Same patch summing as the 8-bit version but over pixels16, again into a ushort per cell,
        /// so sums above 65535 keep only their low 16 bits.
        /// </summary>
        private void acumulateimage16(int size)
        {
            int blocos = Width / size;
            ushort temp;
            ushort[] acumulated = new ushort[size*size];
            for (int i = 0; i < size; i++)
            {
                for (int j = 0; j < size; j++)
                {
                    temp=0;
                    for (int m = 0; m < blocos ; m++)
                    {
                        for (int n = 0; n < blocos ; n++)
                            temp += pixels16[i * blocos + m + (j * blocos + n) * Width];
                    }
                    acumulated[i + j * (size)] = temp;
                }
            }
            pixels16 = acumulated;
            Width = Height = size;
            bitDepth = 16;
            setmaxandmin16();
            this.changescaleofpixelsdisplayed16(min, max);
        }
        /// <summary>
        /// 3x3 smoothing with weights 1 2 1 / 2 4 2 / 1 2 1, which add to 16, applied to interior
        /// cells only; border cells of the new grid stay 0. Each result reads neighbours from the
        /// old grid, not from cells already smoothed. Example: a centre and eight neighbours all at
        /// 100 give 1600/16 = 100.
        /// </summary>
        private void filter16(int size)
        {
            ushort[] filtered = new ushort[size * size];
            for (int i = 1; i < size - 1; i++)
            {
                for (int j = 1; j < size - 1; j++)
                {
                    // This copy only matters for interior cells that are 0, since the next pass
                    // overwrites every nonzero one; it keeps those zero markers for
                    // removebadpixels.
                    filtered[i + j * (size )] = pixels16[i + j * size];
                }
            }
            for (int i = 1; i < size - 1; i++)
            {
                for (int j = 1; j < size - 1; j++)
                {
                    // The ushorts are added as int, so the weighted sum cannot overflow before the
                    // division by 16, and integer division truncates.
                    if(pixels16[i + j * size]!=0)
                    filtered[i + j * (size )] = (ushort)((pixels16[i - 1 + (j - 1) * (size)] + 2 * pixels16[i + (j - 1) * size] + pixels16[i + 1 + (j - 1) * (size)] +
                          2 * pixels16[i - 1 + j * (size)] + 4 * pixels16[i + j * size] + 2 * pixels16[i + 1 + j * size] +
                          pixels16[i - 1 + (j + 1) * (size)] + 2 * pixels16[i + (j + 1) * (size)] + pixels16[i + 1 + (j + 1) * (size)]) / 16);
                }
            }
            pixels16 = filtered;
        }
        /// <summary>
        /// Averages the block from size/4 up to size/2 on both axes, which is 1/16 of the cells
        /// when size is a multiple of 4, so 16*sum/(size*size) equals sum divided by that cell
        /// count. Example size 64: cells 16..31 on each axis, 256 cells, 16*sum/4096 = sum/256.
        /// </summary>
        private float CFOVaverage(int size)
        {
            float temp = 0;
            for (int i = size / 4; i < size / 2; i++)
                for (int j = size / 4; j < size / 2; j++)
                    temp += pixels16[i + j * size];
            temp=(16* temp )/ (size * size);
            return temp;
        }
        /// <summary>
        /// Zero cells are taken to mark bad data. A zero and its four neighbours are written as 0
        /// in the new grid, and the other cells are copied across.
        /// </summary>
        private void removebadpixels(int size)
        {
            ushort[] filtered = new ushort[size * size];
            for (int i = 0; i < size; i++)
            {
                for (int j = 0; j < size; j++)
                {
                    // A nonzero cell is copied only if its left and upper neighbours are nonzero;
                    // a zero to its right or below is visited later in the scan and writes 0 over
                    // it then.
                    if (pixels16[i + j * size] == 0)
                    {
                        if (i - 1 >= 0)
                            filtered[(i - 1) + j * (size )] = 0;
                        if (i + 1 < size)
                            filtered[(i + 1) + j * (size)] = 0;
                        if (j - 1 >= 0)
                            filtered[i + (j - 1) * (size)] = 0;
                        if(j+1<size)
                        filtered[i+(j+1)*(size)]=0;
                    }
                    else if ((i == 0 || pixels16[(i - 1) + j * size] != 0) && (j == 0 || pixels16[i + (j - 1) * size] != 0))
                        filtered[i + j * (size)] = pixels16[i + j * size];

                }
            }
            pixels16 = filtered;
            // The central mean is taken after the clearing, so cells zeroed near the centre pull
            // it down.
            float average = CFOVaverage(size);
            // Top band: rows 0..14 across the full width. Cells below 0.75 times the central mean,
            // truncated to ushort, become 0. Example mean 1000: threshold 750, so 749 is cleared
            // and 750 kept.
            for (int i = 0; i < size; i++)
            {
                for (int j = 0; j < 15; j++)
                {
                    if (pixels16[i + j * size] < (ushort)(0.75 * average))
                        pixels16[i + j * size] = 0;
                }
            }
            // Bottom band: the last 15 rows, with the same threshold.
            for (int i = 0; i < size; i++)
            {
                for (int j = size-15; j < size; j++)
                {
                    if (pixels16[i + j * size] < (ushort)(0.75 * average))
                        pixels16[i + j * size] = 0;
                }
            }
            // Left band: columns 0..9 over the full height.
            for (int i = 0; i < 10; i++)
            {
                for (int j = 0; j < size; j++)
                {
                    if (pixels16[i + j * size] < (ushort)(0.75 * average))
                        pixels16[i + j * size] = 0;
                }
            }
            // Right band: the last 10 columns.
            for (int i = size-10; i < size; i++)
            {
                for (int j = 0; j < size; j++)
                {
                    if (pixels16[i + j * size] < (ushort)(0.75 * average))
                        pixels16[i + j * size] = 0;
                }
            }
        }
        #endregion
        #endregion
        #region HISTOGRAM
        /// <summary>
        /// Reflects each sample about max; max must come from a scan of the current pixels, since a
        /// sample above it would not fit the byte cast.
        /// </summary>
        private void invertpixels8()
        {
            for (int i = 0; i < pixels8.Length; i++)
                pixels8[i] = (byte)(max - pixels8[i]);
        }
        /// <summary>
        /// 16-bit reflection about max, needing the same fresh max.
        /// </summary>
        private void invertpixels16()
        {
            for (int i = 0; i < pixels16.Length; i++)
                pixels16[i] = (ushort)(max - pixels16[i]);
        }

        /// <summary>
        /// One bin per integer value between the region's min and max, where bin k counts value min
        /// + k. Example min 10, max 13: four bins. A zero-width rectangle returns null, and when
        /// bitDepth is neither 8 nor 16 every bin stays 0.
        /// </summary>
        public double[] generatehistogram(Rectangle calc)
        {
            if (calc.Width > 0)
            {

                Point min_max = maxandmin(calc);
                int size = min_max.Y - min_max.X + 1;
                double[] histogram = new double[size];
                for (int i = 0; i < size; i++)
                    histogram[i] = 0;
                if (bitDepth == 8)
                {
                    for (int j = 0; j < calc.Height; j++)
                    {
                        for (int i = calc.X; i < calc.X + calc.Width; i++)
                            histogram[(pixels8[i + (j + calc.Y) * Width] - min_max.X)]++;
                    }
                }
                if (bitDepth == 16)
                {
                    for (int j = 0; j < calc.Height; j++)
                    {
                        for (int i = calc.X; i < calc.X + calc.Width; i++)
                            histogram[(pixels16[i + (j + calc.Y) * Width] - min_max.X)]++;
                    }
                    
                }
                return histogram;
            }
            return null;
        }
        /// <summary>
        /// Rewrites the pixels in place and does not redraw; call display() afterwards to see the
        /// result.
        /// </summary>
        public void histogramequalizataion()
        {
            int nrBins;
            int[] histogram;
            
            if (this.bitDepth == 8)
            {
                
                nrBins = 1 << bitDepth;

                histogram = new int[nrBins];
                
                for (int i = 0; i < nrBins; i++)
                {
                    histogram[ i] = 0;
                }
                for (int i = 0; i < pixels8.Length; i++)
                    histogram[pixels8[i]]++;
                // Turns the counts into a cumulative table, so histogram[v] becomes the number of
                // pixels at or below v.
                for (int i = 0; i < nrBins - 1; i++)
                    histogram[i + 1] += histogram[i];
                // Maps v to (cdf(v) - cdf(0))*255/(N - cdf(0)). Example four pixels 0, 0, 1, 2:
                // cdf 2, 3, 4, so 1 becomes 1*255/2 = 127, 2 becomes 255 and 0 stays 0. Math.Max
                // keeps the divisor at least 1 when every pixel is 0.
                for (int i = 0; i < pixels8.Length; i++)
                    pixels8[i] = (byte)((histogram[pixels8[i]] - histogram[0])
												 * (nrBins - 1) / Math.Max(1, pixels8.Length - histogram[0]));
            }
            if (bitDepth == 16)
            {
                // The 16-bit path spreads the pixels over 4096 levels; the table has a bin for
                // every ushort value, so any pixels16 value indexes it.
                nrBins = 4096;
                histogram = new int[ushort.MaxValue + 1];
                for (int i = 0; i < nrBins; i++)
                    histogram[i] = 0;
                for (int i = 0; i < pixels16.Length; i++)
                    histogram[pixels16[i]]++;
                for (int i = 0; i < histogram.Length - 1; i++)
                    histogram[i + 1] += histogram[i];

                // The cumulative table never decreases, so the scan finds min at value 0 and max
                // equal to the pixel total. Example pixels 0, 0, 1, 2: min 2 and max 4, so 1
                // becomes 4095*0.5 = 2047 after truncation and 2 becomes 4095.
                int min = 1000000000;
                int max = 0;
                for (int i = 0; i < histogram.Length; i++)
                {
                    if (histogram[i] > max)
                        max = histogram[i];
                    if (histogram[i] < min)
                        min = histogram[i];
                }
                for (int i = 0; i < pixels16.Length; i++)
                    pixels16[i] = (ushort)((nrBins - 1) * ((float)(histogram[pixels16[i]] - min) / (max - min)));
            }
            
        }
        #endregion
        #region FILTERS
        /// <summary>
        /// A kernel that is not square only shows a message and leaves the pixels alone; depth 16
        /// uses pixels16 and any other depth pixels8. The result is not redrawn.
        /// </summary>
        public void convolution(int[,] kernel, Rectangle calc)
        {
            if (kernel.GetLength(0) != kernel.GetLength(1))
                MessageBox.Show("O kernel selecionado não é quadrado!");
            else
            {
                if (bitDepth == 16)
                    convolution16(kernel, calc);
                else
                    convolution8(kernel, calc);
            }
        }
        /// <summary>
        /// Copies the rectangle into a new ushort array and returns a new instance marked 16-bit
        /// even when the source is 8-bit, so 8-bit samples are widened. The new instance has no
        /// decoder and no bitmap until display is called.
        /// </summary>
        public dicomimage getimagerectangle(Rectangle calc)
        {
            ushort[] clip = new ushort[calc.Width * calc.Height];
            if (bitDepth == 16)
            {
                for (int i = 0; i < calc.Width; i++)
                {
                    for (int j = 0; j < calc.Height; j++)
                    {
                        // Clip cell (i, j) takes the source pixel at column calc.X + i and row
                        // calc.Y + j.
                        clip[i + j * calc.Width] = pixels16[i + calc.X + (j + calc.Y) * Width];
                    }
                }
                dicomimage temp = new dicomimage(clip);
                temp.bitDepth = 16;
                temp.Width = calc.Width;
                temp.Height = calc.Height;
                return temp;
            }
            else
            {
                for (int i = 0; i < calc.Width; i++)
                {
                    for (int j = 0; j < calc.Height; j++)
                    {
                        clip[i + j * calc.Width] = pixels8[i + calc.X + (j + calc.Y) * Width];
                    }
                }
                dicomimage temp = new dicomimage(clip);
                temp.bitDepth = 16;
                temp.Width = calc.Width;
                temp.Height = calc.Height;
                return temp;
            }
        }
    
        #region support
        /// <summary>
        /// Same as the rectangle overload, over the whole image.
        /// </summary>
        public void convolution(int[,] kernel)
        {
            if (kernel.GetLength(0) != kernel.GetLength(1))
                MessageBox.Show("O kernel selecionado não é quadrado!");
            else
            {
                if (bitDepth == 16)
                    convolution16(kernel, new Rectangle(0, 0, Width, Height));
                else
                    convolution8(kernel, new Rectangle(0, 0, Width, Height));
            }
        }
        /// <summary>
        /// Reads the current pixels16 and writes into a clone, so every output uses unfiltered
        /// neighbours and pixels outside the rectangle keep their values. Neighbours outside the
        /// image are skipped, which counts them as 0. The sum is divided by the kernel's total, or
        /// by 1 when the weights add to 0, then made non-negative. Example 3x3 all-ones kernel over
        /// nine 10s: 90/9 = 10.
        /// </summary>
        private void convolution16(int[,] kernel, Rectangle calc)
        {
            ushort[] temp = (ushort[])pixels16.Clone();
            int value;
            int kernelsum = 0;
            for (int i = 0; i < kernel.GetLength(0); i++)
                for (int j = 0; j < kernel.GetLength(1); j++)
                    kernelsum += kernel[i, j];
            if (kernelsum == 0)
                kernelsum = 1;

            for (int x = 0; x < calc.Width; x++)
            {
                for (int y = 0; y < calc.Height; y++)
                {
                    value = 0;
                    // GetLength/2 is the radius, 1 for a 3x3 kernel, giving offsets -1..1; adding
                    // the radius back turns an offset into a kernel index, so the kernel side must
                    // be odd for those indices to stay inside it.
                    for (int i = -(kernel.GetLength(0) / 2); i <= (kernel.GetLength(0) / 2); i++)
                    {
                        for (int j = -(kernel.GetLength(1) / 2); j <= (kernel.GetLength(1) / 2); j++)
                        {
                            if ((x + i + calc.X >= 0) && (x + i + calc.X < Width) && (y + j + calc.Y >= 0) && (y + j + calc.Y < Height))
                                value += pixels16[x + i + calc.X + (y + j + calc.Y) * Width] * kernel[i + (kernel.GetLength(0) / 2), j + (kernel.GetLength(1) / 2)];
                        }
                    }
                    // Integer division truncates toward zero before Math.Abs, and the ushort cast
                    // keeps only the low 16 bits of results above 65535.
                    temp[x + calc.X + (y + calc.Y) * Width] = (ushort)Math.Abs(value / kernelsum);
                }
            }
            pixels16 = temp;
            
        }
        /// <summary>
        /// Byte form of convolution16 with the same neighbour, divisor and sign rules; the byte
        /// cast keeps only the low 8 bits of results above 255.
        /// </summary>
        private void convolution8(int[,] kernel, Rectangle calc)
        {
            byte[] temp = (byte[])pixels8.Clone();
            int value;
            int kernelsum = 0;
            for (int i = 0; i < kernel.GetLength(0); i++)
                for (int j = 0; j < kernel.GetLength(1); j++)
                    kernelsum += kernel[i, j];
            if (kernelsum == 0)
                kernelsum = 1;

            for (int x = 0; x < calc.Width; x++)
            {
                for (int y = 0; y < calc.Height; y++)
                {
                    value = 0;
                    for (int i = -(kernel.GetLength(0) / 2); i <= (kernel.GetLength(0) / 2); i++)
                    {
                        for (int j = -(kernel.GetLength(1) / 2); j <= (kernel.GetLength(1) / 2); j++)
                        {
                            if ((x + i + calc.X >= 0) && (x + i + calc.X < Width) && (y + j + calc.Y >= 0) && (y + j + calc.Y < Height))
                                value += pixels8[x + i + calc.X + (y + j + calc.Y) * Width] * kernel[i + (kernel.GetLength(0) / 2), j + (kernel.GetLength(1) / 2)];
                        }
                    }
                    temp[x + calc.X + (y + calc.Y) * Width] = (byte)Math.Abs(value / kernelsum);
                }
            }
            pixels8 = temp;
        }
        #endregion
        #endregion
        #region TOOL
         /// <summary>
         /// Shrinks to size x size by taking one sample every passowidth columns and every passo
         /// rows, with no averaging. Example 512x256 with size 64: steps 8 and 4, so clip(i, j) is
         /// pixel (8i, 4j). Returns null unless size is smaller than both sides.
         /// </summary>
         public ushort[] preview16( int size)
         {
             if (size < Width && size < Height)
             {
                 
                 int passowidth =Width / size;
                 int passo =Height / size;
                 ushort[] clip = new ushort[size * size];
                 for (int i = 0; i < size; i++)
                 {
                     for (int j = 0; j < size; j++)
                         clip[i + j * size] = pixels16[i * passowidth + j * Width * passo];
                 }
                 return clip;
             }
             return null;
         }
         /// <summary>
         /// Byte form of preview16 with the same sampling steps and the same null result.
         /// </summary>
         public byte[] preview8( int size)
         {
             if (size < Width && size < Height)
             {
                 int passowidth =Width/size;
                 int passo =Height/size;
                 byte[] clip = new byte[size * size];
                 for (int i = 0; i < size; i++)
                 {
                     for (int j = 0; j < size; j++)
                         clip[i + j * size] = pixels8[i * passowidth + j * Width * passo];
                 }
                 return clip;
             }
             return null;
        }
        #endregion
         /// <summary>
         /// horizontal true gives one int per column, each the sum down the full height; false
         /// gives one per row, each the sum across the full width.
         /// </summary>
         public int[] acumulateoveravector(bool horizontal)
         {
             int[] temp = new int[Width];
             
             if (bitDepth == 16)
             {
                 if (horizontal)
                 {
                     for (int i = 0; i < Width; i++)
                     {
                         for (int j = 0; j < Height; j++)
                         {
                             temp[i] += pixels16[i + j * Width];
                         }
                     }
                 }
                 else
                 {
                     // The Width-length array is replaced so the result has one entry per row.
                     temp = new int[Height];
                     for (int i = 0; i < Height; i++)
                     { 
                         for (int j = 0; j < Width; j++)
                             temp[i] += pixels16[j + i * Width]; 
                     }
                 }

             }
             else
             {
                 if (horizontal)
                 {
                     for (int i = 0; i < Width; i++)
                     {
                         for (int j = 0; j < Height; j++)
                         {
                             temp[i] += pixels8[i + j * Width];
                         }
                     }
                 }
                 else
                 {
                     temp = new int[Height];
                     for (int i = 0; i < Height; i++)
                     {
                         for (int j = 0; j < Width; j++)
                             temp[i] += pixels8[j + i * Width];
                     }
                 }
                }
             return temp;

         }

        /// <summary>
        /// Whatever type is, each sample is reflected about max; the array is chosen by whether
        /// pixels16 is set rather than by bitDepth, and nothing is redrawn.
        /// </summary>
        public void changecolortype(bool type)
        {
            if (type)
            {//escuroebraco
                if (pixels16 != null)
                {
                    for (int i = 0; i < Width * Height; i++)
                        pixels16[i] = (ushort)(max - pixels16[i]);
                }
                else
                {
                    for (int i = 0; i < Width * Height; i++)
                        pixels8[i] = (byte)(max - pixels8[i]);
                }
            }
            else
            {//claroebranco
                if (pixels16 != null)
                {
                    for (int i = 0; i < Width * Height; i++)
                        pixels16[i] = (ushort)(max - pixels16[i]);
                }
                else
                {
                    for (int i = 0; i < Width * Height; i++)
                        pixels8[i] = (byte)(max - pixels8[i]);
                }
            }
        }
        /// <summary>
        /// One value per row of the rectangle: the mean of that row across the rectangle's width.
        /// The sum is an int and is divided as an int, so the mean truncates. Example row 10, 11,
        /// 13: 34/3 = 11.
        /// </summary>
        public double[] returnbrightprofilevertical(Rectangle start)
        {
            if (bitDepth == 16)
                return returnbrightprofilevertical16(start);
            else
                return returnbrightprofilevertical8(start);
        }
        private double[] returnbrightprofilevertical16(Rectangle start)
        {
            int total;
            double[] profile = new double[start.Height];
            for (int i = 0; i < start.Height; i++)
            {
                total = 0;
                for (int j = start.X; j < start.X + start.Width; j++)
                {
                    total += pixels16[j + (i + start.Y) * Width];
                }
                // Integer division here means a zero-width rectangle throws DivideByZeroException.
                profile[i] = total / start.Width;

            }
            return profile;
        }
        private double[] returnbrightprofilevertical8(Rectangle start)
        {
            int total ;
            double[] profile = new double[start.Height];
            for (int i = 0; i < start.Height; i++)
            {
                total = 0;
                    for (int j = start.X; j < start.X + start.Width; j++)
                    {
                        total+=pixels8[j + (i + start.Y) * Width];
                    }
                    profile[i] = total/ start.Width;
            
            }
            return profile;
        }
        /// <summary>
        /// One value per column of the rectangle: the mean down its height, truncated in the same
        /// way as the vertical profile.
        /// </summary>
        public double[] returnbrightprofilehorizontal(Rectangle start)
        {
            if (bitDepth == 16)
                return returnbrightprofilehorizontal16(start);
            else
                return returnbrightprofilehorizontal8(start);
        }
        private double[] returnbrightprofilehorizontal16(Rectangle start)
        {
            
            int total;
            double[] profile = new double[start.Width];
            for (int i = start.X; i < start.X + start.Width; i++)
            {
                total = 0;
                for (int j = 0; j < start.Height; j++)
                {
                    total += pixels16[i + (j + start.Y) * Width];
                }
                // Subtracting start.X makes the profile start at index 0; a zero-height rectangle
                // throws DivideByZeroException here.
                profile[i - start.X] = total / start.Height;

            }
            return profile;
        }
        private double[] returnbrightprofilehorizontal8(Rectangle start)
        {
            int total;
            double[] profile = new double[start.Width];
            for (int i = start.X; i < start.X + start.Width; i++)
            {
                total = 0;
                for (int j = 0; j < start.Height; j++)
                {
                    total += pixels8[i + (j + start.Y) * Width];
                }
                profile[i - start.X] = total / start.Height;

            }
            return profile;
        }
    }
}
