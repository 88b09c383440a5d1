/*
 * Runs DicomDecoder over files built by dicomfile.write. Each uncompressed transfer syntax must
 * give back its size, bit depth and first pixels, and the two little-endian ones must do so past a
 * sequence. Three other files must be told apart by the decoder's flags: plain text, a file with
 * no pixel data, and one with encapsulated JPEG pixels.
 */
using System.IO;
using System.Linq;
using DRATAFEN.Classes;
using Xunit;

namespace DRATAFEN.Tests
{
    public class DecoderTests
    {
        [Theory]
        [InlineData(dicomfile.ImplicitLittle, 8, true)]
        [InlineData(dicomfile.ExplicitLittle, 16, true)]
        [InlineData(dicomfile.ExplicitBig, 16, false)]
        public void reads_the_uncompressed_syntaxes_past_a_sequence(string syntax, int bits, bool sequence)
        {
            // At 16 bits the values start at 300, which takes two bytes, so a byte-order slip
            // shows: 300 is 2C 01 in little endian and would read as 11265 if the pair were taken
            // the other way round.
            int offset = bits == 16 ? 300 : 0;
            var dd = new DicomDecoder();
            dd.DicomFileName = dicomfile.write(bits, 6, 4, (x, y) => offset + x + 50 * y, syntax, sequence);

            Assert.True(dd.dicomFileReadSuccess);
            Assert.Equal(6, dd.width);
            // Height 4 and not the item's Rows of 1 shows that the whole sequence was stepped
            // over.
            Assert.Equal(4, dd.height);
            Assert.Equal(bits, dd.bitsAllocated);
            if (bits == 8)
            {
                byte[] pixels = null;
                dd.GetPixels8(ref pixels);
                // x + 50·y puts 50 right after the first row of six, which checks both the row
                // order and the width.
                Assert.Equal(new byte[] { 0, 1, 2, 3, 4, 5, 50 }, pixels.Take(7));
            }
            else
            {
                ushort[] pixels = null;
                dd.GetPixels16(ref pixels);
                Assert.Equal(new ushort[] { 300, 301, 302, 303, 304, 305, 350 }, pixels.Take(7));
            }
        }

        [Fact]
        public void tells_apart_what_it_cannot_read()
        {
            string text = Path.GetTempFileName();
            File.WriteAllText(text, new string('x', 300));
            var notdicom = new DicomDecoder();
            notdicom.DicomFileName = text;
            Assert.False(notdicom.dicmFound);
            Assert.False(notdicom.dicomFileReadSuccess);
            Assert.Empty(notdicom.dicomInfo);

            var dir = new DicomDecoder();
            // With no 7FE0,0010 element, pixelOffset stays at -1, which is what sets dicomDir.
            dir.DicomFileName = dicomfile.write(16, 4, 4, (x, y) => 0, pixeldata: false);
            Assert.True(dir.dicmFound);
            Assert.True(dir.dicomDir);
            Assert.False(dir.dicomFileReadSuccess);

            var jpeg = new DicomDecoder();
            jpeg.DicomFileName = dicomfile.write(16, 4, 4, (x, y) => 0, dicomfile.Jpeg);
            Assert.True(jpeg.dicmFound);
            Assert.False(jpeg.dicomDir);
            Assert.False(jpeg.dicomFileReadSuccess);
            Assert.Contains("0028,0011 US: 4", jpeg.dicomInfo);
            // 56 is the size of the encapsulated value: an empty 8-byte item, an 8-byte item
            // header with 4·4·2 = 32 bytes, and the 8-byte sequence delimiter.
            Assert.Contains("7FE0,0010 OB: 56", jpeg.dicomInfo);
        }
    }
}
