/*
 * Opens small DICOM files written by dicomfile, with pixel functions picked so that each expected
 * value can be worked out by hand. Checks what dicomimage reports and draws: range, tags, window
 * display, inversion, area statistics, histogram, equalization, filtering, cropping, the
 * uniformity grid, previews and profiles. Most cases run at both 8 and 16 bits and expect the same
 * numbers.
 */
using System.Drawing;
using System.Linq;
using DRATAFEN.Classes;
using Xunit;

namespace DRATAFEN.Tests
{
    /// <summary>
    /// The calls of dicomimage, each on an image opened from a DICOM file.
    /// </summary>
    public class ImageTests
    {
        // 4x2 image of 10, 20, ..., 80 in reading order.
        static dicomimage ramp(int bits)
        {
            return dicomfile.open(bits, 4, 2, (x, y) => 10 + 10 * (x + 4 * y));
        }

        // 16x16 image of 100 with 90 at (2,2) and 110 at (7,7); in the area (10,10,5,5) a run of
        // 95..105 down column 12, and 200 just right of it and just below it.
        static dicomimage spots()
        {
            return dicomfile.open(16, 16, 16, (x, y) =>
                x == 2 && y == 2 ? 90 : x == 7 && y == 7 ? 110 : x == 12 && y == 11 ? 95 : x == 12 && y == 14 ? 105 :
                x == 15 && y == 10 || x == 10 && y == 15 ? 200 : 100);
        }

        static int gray(Bitmap bmp, int x, int y)
        {
            return bmp.GetPixel(x, y).R;
        }

        [Fact]
        public void opens_a_dicom_file()
        {
            dicomimage image = ramp(16);
            Assert.Equal(4, image.getwidth());
            Assert.Equal(2, image.getheight());
            Assert.Equal(16, image.bitdepth());
            Assert.Equal(10, image.getmin());
            Assert.Equal(80, image.getmax());
        }

        [Fact]
        public void lists_the_tags()
        {
            var tags = ramp(16).tags();
            Assert.Contains("0002,0010 UI: " + dicomfile.ExplicitLittle, tags);
            Assert.Contains("0008,0060 CS: NM", tags);
            Assert.Contains("0028,0100 US: 16", tags);
            // An OW value is listed as its size: 4·2 pixels of 2 bytes each make 16.
            Assert.Contains("7FE0,0010 OW: 16", tags);
        }

        [Theory]
        [InlineData(8)]
        [InlineData(16)]
        public void shows_the_image_in_a_window(int bits)
        {
            dicomimage image = ramp(bits);
            Bitmap full = image.display();
            Assert.Equal(new Size(4, 2), full.Size);
            Assert.Equal(0, gray(full, 0, 0));
            Assert.Equal(255, gray(full, 3, 1));

            Bitmap window = image.display(20, 60);
            // (3,0) holds 40, midway through 20..60: 20/40·255 = 127.5, expected as 127. The
            // values 10 and 80 fall outside the window and clip to 0 and 255.
            Assert.Equal(127, gray(window, 3, 0));
            Assert.Equal(0, gray(window, 0, 0));
            Assert.Equal(255, gray(window, 3, 1));
            Assert.Equal(20, image.getoldm());
            Assert.Equal(60, image.getoldM());

            image.changereadcolor(true);
            // After changereadcolor(true) the same levels are expected reversed: the minimum shows
            // white, and 80 shows black in the window.
            Assert.Equal(255, gray(image.display(), 0, 0));
            Assert.Equal(0, gray(image.display(20, 60), 3, 1));
        }

        [Theory]
        [InlineData(8)]
        [InlineData(16)]
        public void inverts_about_the_max(int bits)
        {
            dicomimage image = ramp(bits);
            Bitmap inverted = image.invertimage();
            // Inverted about the max of 80: 80 − 10 = 70 and 80 − 80 = 0, so the range becomes
            // 0..70.
            Assert.Equal(70, image.returnvalue(0, 0));
            Assert.Equal(0, image.returnvalue(3, 1));
            Assert.Equal(255, gray(inverted, 0, 0));
            Assert.Equal(0, gray(inverted, 3, 1));
            Assert.Equal(new Point(0, 70), new Point(image.getmin(), image.getmax()));

            image.changecolortype(true);
            // Both expectations match a second inversion about the new max of 70: (0,0) becomes 70
            // − 70 = 0, and (3,1) becomes 70, the max, which shows white.
            Assert.Equal(0, image.returnvalue(0, 0));
            Assert.Equal(255, gray(image.display(), 3, 1));
        }

        [Fact]
        public void measures_an_area_up_to_the_last_column_and_row()
        {
            dicomimage image = ramp(16);
            var all = new Rectangle(0, 0, 4, 2);
            Assert.Equal(new Point(10, 80), image.maxandmin(all));
            Assert.Equal(45, image.average(all));
            // Deviations of ±5, ±15, ±25 and ±35 square to 4200 in all; 4200/7 = 600 and √600 =
            // 24.4949, so the expected value divides by n − 1, not by 8.
            Assert.Equal(24.4949, image.stddev(all), 4);
            Assert.Equal(70, image.returnvalue(2, 1));

            // The area spans columns and rows 10..14. The 105 at (12,14) sits on its last row and
            // must count, while the 200s in column 15 and row 15 lie just outside it.
            Assert.Equal(new Point(95, 105), spots().maxandmin(new Rectangle(10, 10, 5, 5)));
        }

        [Fact]
        public void histogram_of_an_area()
        {
            dicomimage image = dicomfile.open(8, 3, 2, (x, y) => x == 2 && y == 1 ? 13 : 10 + x);
            // The levels 10, 11, 12, 10, 11, 13 give one count per level from 10 to 13: two 10s,
            // two 11s, one 12 and one 13.
            Assert.Equal(new double[] { 2, 2, 1, 1 }, image.generatehistogram(new Rectangle(0, 0, 3, 2)));
            Assert.Equal(new double[] { 1, 1 }, image.generatehistogram(new Rectangle(0, 0, 2, 1)));
            Assert.Null(image.generatehistogram(new Rectangle(0, 0, 0, 2)));
        }

        [Theory]
        [InlineData(8, 255, 10)]
        [InlineData(16, 4095, 5000)]
        public void equalizes_over_the_full_range(int bits, int top, int step)
        {
            dicomimage image = dicomfile.open(bits, 4, 2, (x, y) => step * (x + 1));
            image.histogramequalizataion();
            int[] row = Enumerable.Range(0, 4).Select(x => image.returnvalue(x, 1)).ToArray();
            // Each level covers a quarter of the pixels, so the cumulative shares 1/4..1 scale the
            // top value whatever the input step: 255 gives 63, 127, 191, 255, and 4095 gives 1023,
            // 2047, 3071, 4095.
            Assert.Equal(new[] { top / 4, top / 2, top * 3 / 4, top }, row);

            dicomimage black = dicomfile.open(bits, 2, 2, (x, y) => 0);
            black.histogramequalizataion();
            Assert.Equal(0, black.returnvalue(1, 1));
        }

        [Theory]
        [InlineData(8)]
        [InlineData(16)]
        public void filters_the_image_or_an_area(int bits)
        {
            int[,] box = { { 1, 1, 1 }, { 1, 1, 1 }, { 1, 1, 1 } };
            dicomimage image = dicomfile.open(bits, 8, 8, (x, y) => 50);
            image.convolution(box, new Rectangle(5, 5, 3, 3));
            Assert.Equal(50, image.returnvalue(6, 6));
            // The box weights sum to 9. (6,7) lies on the last row, so only 6 neighbours of 50
            // fall inside: 300/9 = 33. The corner (7,7) has 4: 200/9 = 22. Pixels outside the area
            // keep 50.
            Assert.Equal(33, image.returnvalue(6, 7));
            Assert.Equal(22, image.returnvalue(7, 7));
            Assert.Equal(50, image.returnvalue(4, 4));
            Assert.Equal(50, image.returnvalue(0, 0));

            image = dicomfile.open(bits, 8, 8, (x, y) => 50);
            image.convolution(box);
            Assert.Equal(22, image.returnvalue(0, 0));
            Assert.Equal(33, image.returnvalue(0, 3));
            Assert.Equal(50, image.returnvalue(3, 3));
        }

        [Fact]
        public void crops_an_area()
        {
            dicomimage crop = ramp(8).getimagerectangle(new Rectangle(1, 0, 3, 2));
            Assert.Equal(16, crop.bitdepth());
            Assert.Equal(3, crop.getwidth());
            Assert.Equal(2, crop.getheight());
            Assert.Equal(20, crop.returnvalue(0, 0));
            Assert.Equal(80, crop.returnvalue(2, 1));
        }

        [Theory]
        [InlineData(8)]
        [InlineData(16)]
        public void uniformity_grid(int bits)
        {
            dicomimage image = dicomfile.open(bits, 64, 64, (x, y) => x / 4 == 5 && y / 4 == 5 ? 116 : 100);
            image.uniformidity(16);
            Assert.Equal(16, image.getwidth());
            Assert.Equal(16, image.getheight());
            // The 116 block adds 16 pixels × 16 = 256 above a plain cell sum of 16·100 = 1600. Its
            // own cell is expected to get a quarter of that (64), and a side neighbour an eighth
            // (32).
            Assert.Equal(1664, image.returnvalue(5, 5));
            Assert.Equal(1632, image.returnvalue(6, 5));
            Assert.Equal(1600, image.returnvalue(7, 7));
            foreach (Point edge in new[] { new Point(0, 7), new Point(15, 7), new Point(7, 0), new Point(7, 15), new Point(1, 7), new Point(7, 1) })
                Assert.Equal(0, image.returnvalue(edge.X, edge.Y));
            Assert.Equal(new Size(16, 16), image.display().Size);
            // Cells 4..7 span 1600..1664: (1664 − 1600)/(1664 + 1600) = 64/3264.
            Assert.Equal(64.0 / 3264, image.IntegralUnifform(new Rectangle(4, 4, 4, 4)), 6);
        }

        [Fact]
        public void integral_and_differential_uniformity()
        {
            dicomimage image = spots();
            // (110 − 90)/(110 + 90) = 0.1, from the two spots that lie inside columns and rows
            // 0..9.
            Assert.Equal(0.1, image.IntegralUnifform(new Rectangle(0, 0, 10, 10)), 6);
            // Both expectations equal 100·(max − min)/(max + min) over five pixels down a column:
            // 100·(105 − 95)/200 = 5 for column 12, and 100·400/40400 for rows rising from 20000
            // to 20400.
            Assert.Equal(5, image.DifferentialUnifform(new Rectangle(10, 10, 5, 5)), 4);
            dicomimage high = dicomfile.open(16, 5, 5, (x, y) => 20000 + 100 * y);
            Assert.Equal(40000.0 / 40400, high.DifferentialUnifform(new Rectangle(0, 0, 5, 5)), 4);
        }

        [Fact]
        public void previews()
        {
            dicomimage image = dicomfile.open(16, 8, 8, (x, y) => x + 10 * y);
            // A preview of 4 keeps every second pixel of every second row: 0, 2, 4, 6, then 20,
            // 22. A size of 8 gives null, and a preview of 2 keeps every fourth pixel.
            Assert.Equal(new ushort[] { 0, 2, 4, 6, 20, 22 }, image.preview16(4).Take(6));
            Assert.Null(image.preview16(8));
            Assert.Equal(new byte[] { 0, 4, 40, 44 }, dicomfile.open(8, 8, 8, (x, y) => x + 10 * y).preview8(2));
        }

        [Fact]
        public void profiles_and_projections()
        {
            dicomimage image = ramp(16);
            // The vertical profile averages each row of the area (20, 30, 40 give 30), and the
            // horizontal one averages each column (30 and 70 give 50).
            Assert.Equal(new double[] { 30, 70 }, image.returnbrightprofilevertical(new Rectangle(1, 0, 3, 2)));
            Assert.Equal(new double[] { 50, 60 }, image.returnbrightprofilehorizontal(new Rectangle(2, 0, 2, 2)));
            // true sums each column (10 + 50 = 60) and false sums each row (10 + 20 + 30 + 40 =
            // 100).
            Assert.Equal(new[] { 60, 80, 100, 120 }, image.acumulateoveravector(true));
            Assert.Equal(new[] { 100, 260 }, image.acumulateoveravector(false));
        }
    }
}
