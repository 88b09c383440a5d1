/*
 * Builds each test file element by element, in file order, in a MemoryStream, and saves it to a
 * new temp file whose path write returns. open wraps that path in a dicomimage with the default
 * syntax, no sequence and pixel data. element writes a header and then the value. header encodes
 * the tag and length in the form the syntax needs, and number makes fixed-size integers in either
 * byte order.
 */
using System;
using System.IO;
using System.Text;
using DRATAFEN.Classes;

namespace DRATAFEN.Tests
{
    /// <summary>
    /// Writes small DICOM files for the tests: preamble, DICM, a meta group with the transfer
    /// syntax, then Modality, the image pixel tags, optionally a sequence, and the pixel data.
    /// A syntax other than the three uncompressed ones gets encapsulated pixel data.
    /// </summary>
    static class dicomfile
    {
        public const string ImplicitLittle = "1.2.840.10008.1.2";
        public const string ExplicitLittle = "1.2.840.10008.1.2.1";
        public const string ExplicitBig = "1.2.840.10008.1.2.2";
        public const string Jpeg = "1.2.840.10008.1.2.4.50";

        public static string write(int bits, int width, int height, Func<int, int, int> pixel,
            string syntax = ExplicitLittle, bool sequence = false, bool pixeldata = true)
        {
            // Only explicit big endian swaps bytes, and only implicit little endian drops VRs; the
            // JPEG syntax is written as explicit little endian.
            bool big = syntax == ExplicitBig, implicitvr = syntax == ImplicitLittle;
            var file = new MemoryStream();
            file.Write(new byte[128], 0, 128);
            file.Write(Encoding.ASCII.GetBytes("DICM"), 0, 4);
            // The meta element is always explicit VR little endian. The decoder trims the trailing
            // NUL, so the text it reads equals the constant.
            element(file, false, false, 0x0002, 0x0010, "UI", text(syntax + "\0"));
            element(file, big, implicitvr, 0x0008, 0x0060, "CS", text("NM"));
            element(file, big, implicitvr, 0x0028, 0x0010, "US", number(big, height, 2));
            element(file, big, implicitvr, 0x0028, 0x0011, "US", number(big, width, 2));
            element(file, big, implicitvr, 0x0028, 0x0100, "US", number(big, bits, 2));
            if (sequence)
            {
                // An item of undefined length whose Rows must not be taken as the image's.
                header(file, big, implicitvr, 0x0054, 0x0016, "SQ", 0xFFFFFFFF);
                // Item and delimiter headers always take the implicit form, a tag and a 4-byte
                // length with no VR, even in explicit syntaxes; their byte order still follows
                // big.
                header(file, big, true, 0xFFFE, 0xE000, "", 0xFFFFFFFF);
                element(file, big, implicitvr, 0x0028, 0x0010, "US", number(big, 1, 2));
                header(file, big, true, 0xFFFE, 0xE00D, "", 0);
                header(file, big, true, 0xFFFE, 0xE0DD, "", 0);
            }
            if (pixeldata)
            {
                var pixels = new MemoryStream();
                for (int y = 0; y < height; y++)
                    for (int x = 0; x < width; x++)
                        pixels.Write(number(big, pixel(x, y), bits / 8), 0, bits / 8);
                if (syntax == Jpeg)
                {
                    // The encapsulated form has undefined length: an empty first item, one item
                    // holding all the pixel bytes, then the sequence delimiter. For 4×4 pixels at
                    // 16 bits this comes to 8 + 8 + 32 + 8 = 56 bytes.
                    header(file, big, implicitvr, 0x7FE0, 0x0010, "OB", 0xFFFFFFFF);
                    header(file, big, true, 0xFFFE, 0xE000, "", 0);
                    element(file, big, true, 0xFFFE, 0xE000, "", pixels.ToArray());
                    header(file, big, true, 0xFFFE, 0xE0DD, "", 0);
                }
                else
                    element(file, big, implicitvr, 0x7FE0, 0x0010, bits == 8 ? "OB" : "OW", pixels.ToArray());
            }
            string path = Path.GetTempFileName();
            File.WriteAllBytes(path, file.ToArray());
            return path;
        }

        public static dicomimage open(int bits, int width, int height, Func<int, int, int> pixel)
        {
            return new dicomimage(write(bits, width, height, pixel));
        }

        static byte[] text(string s)
        {
            return Encoding.ASCII.GetBytes(s);
        }

        static byte[] number(bool big, long value, int size)
        {
            // BitConverter gives the long's 8 bytes in machine order. On a little-endian host
            // Resize keeps the low bytes, so 300 in 2 bytes is 2C 01, reversed to 01 2C for big
            // endian.
            byte[] b = BitConverter.GetBytes(value);
            Array.Resize(ref b, size);
            if (big)
                Array.Reverse(b);
            return b;
        }

        static void element(Stream s, bool big, bool implicitvr, int group, int elem, string vr, byte[] value)
        {
            header(s, big, implicitvr, group, elem, vr, (uint)value.Length);
            s.Write(value, 0, value.Length);
        }

        static void header(Stream s, bool big, bool implicitvr, int group, int elem, string vr, uint length)
        {
            s.Write(number(big, group, 2), 0, 2);
            s.Write(number(big, elem, 2), 0, 2);
            if (implicitvr)
                s.Write(number(big, length, 4), 0, 4);
            else if (vr == "OB" || vr == "OW" || vr == "SQ")
            {
                // OB, OW and SQ take the long form: the VR, two zero bytes and a 4-byte length;
                // the other VRs take a 2-byte length.
                s.Write(text(vr + "\0\0"), 0, 4);
                s.Write(number(big, length, 4), 0, 4);
            }
            else
            {
                s.Write(text(vr), 0, 2);
                s.Write(number(big, length, 2), 0, 2);
            }
        }
    }
}
