using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace DRATAFEN.Classes
{
    /// <summary>
    /// Reads a DICOM file: the 128-byte preamble, "DICM", the file meta group (always explicit VR
    /// little endian), then the data set in the transfer syntax named by (0002,0010). Each element
    /// read becomes one line of dicomInfo. Sequences and other elements of undefined length are
    /// stepped over. Pixels are read only for implicit VR little endian, explicit VR little endian
    /// and explicit VR big endian.
    /// </summary>
    public class DicomDecoder
    {
        private const string ImplicitLittle = "1.2.840.10008.1.2";
        private const string ExplicitLittle = "1.2.840.10008.1.2.1";
        private const string ExplicitBig = "1.2.840.10008.1.2.2";
        private const uint Undefined = 0xFFFFFFFF;
        private static readonly string[] LongVRs = { "OB", "OD", "OF", "OL", "OV", "OW", "SQ", "SV", "UC", "UN", "UR", "UT", "UV" };
        private static readonly string[] TextVRs = { "AE", "AS", "CS", "DA", "DS", "DT", "IS", "LO", "LT", "PN", "SH", "ST", "TM", "UC", "UI", "UR", "UT" };
        private static readonly Dictionary<string, int> NumberVRs = new Dictionary<string, int>
        {
            { "US", 2 }, { "SS", 2 }, { "UL", 4 }, { "SL", 4 }, { "FL", 4 }, { "FD", 8 }
        };

        public List<string> dicomInfo = new List<string>();
        public bool dicmFound;
        public bool dicomDir;
        public bool dicomFileReadSuccess;
        public int width;
        public int height;
        public int bitsAllocated;
        private string dicomFileName;
        private byte[] data;
        private bool bigEndian;
        private bool implicitVR;
        private int pixelOffset = -1;

        /// <summary>
        /// Setting the name reads the file at once.
        /// </summary>
        public string DicomFileName
        {
            get { return dicomFileName; }
            set
            {
                dicomFileName = value;
                readfile();
            }
        }

        public void GetPixels8(ref byte[] pixels)
        {
            pixels = new byte[width * height];
            Array.Copy(data, pixelOffset, pixels, 0, pixels.Length);
        }

        public void GetPixels16(ref ushort[] pixels)
        {
            pixels = new ushort[width * height];
            for (int i = 0; i < pixels.Length; i++)
                pixels[i] = (ushort)readushort(pixelOffset + 2 * i);
        }

        private void readfile()
        {
            data = File.ReadAllBytes(dicomFileName);
            dicmFound = data.Length >= 132 && Encoding.ASCII.GetString(data, 128, 4) == "DICM";
            if (!dicmFound)
                return;

            string syntax = ImplicitLittle;
            bool meta = true;
            int pos = 132;
            while (pos + 8 <= data.Length)
            {
                // The meta group ends at the first element of another group; from there on the
                // data set is read in its own transfer syntax.
                if (meta && readushort(pos) != 0x0002)
                {
                    meta = false;
                    bigEndian = syntax == ExplicitBig;
                    implicitVR = syntax == ImplicitLittle;
                }
                int group, element;
                string vr;
                uint length;
                int value = readheader(pos, out group, out element, out vr, out length);
                if (length != Undefined && length > (uint)(data.Length - value))
                    break;
                int next = length == Undefined ? skipundefined(value, 0xE0DD) : value + (int)length;
                string text = valuetext(vr, value, next - value);
                dicomInfo.Add(string.Format("{0:X4},{1:X4} {2}: {3}", group, element, vr, text));

                if (group == 0x0002 && element == 0x0010)
                    syntax = text;
                if (group == 0x0028 && element == 0x0010)
                    height = readushort(value);
                if (group == 0x0028 && element == 0x0011)
                    width = readushort(value);
                if (group == 0x0028 && element == 0x0100)
                    bitsAllocated = readushort(value);
                if (group == 0x7FE0 && element == 0x0010)
                    pixelOffset = value;
                pos = next;
            }
            dicomDir = pixelOffset < 0;
            dicomFileReadSuccess = !dicomDir && (syntax == ImplicitLittle || syntax == ExplicitLittle || syntax == ExplicitBig);
        }

        /// <summary>
        /// Reads the tag, VR and length of the element at pos and returns where its value starts.
        /// Items and delimiters (group FFFE) and implicit VR elements carry no VR: the few that the
        /// decoder needs as numbers are named here, and the rest are "UN".
        /// </summary>
        private int readheader(int pos, out int group, out int element, out string vr, out uint length)
        {
            group = readushort(pos);
            element = readushort(pos + 2);
            if (implicitVR || group == 0xFFFE)
            {
                length = readuint(pos + 4);
                vr = group == 0x7FE0 && element == 0x0010 ? "OW" : group == 0x0028 && length == 2 ? "US" : "UN";
                return pos + 8;
            }
            vr = Encoding.ASCII.GetString(data, pos + 4, 2);
            if (LongVRs.Contains(vr))
            {
                length = readuint(pos + 8);
                return pos + 12;
            }
            length = (uint)readushort(pos + 6);
            return pos + 8;
        }

        /// <summary>
        /// Steps over the items of an element of undefined length (a sequence, or encapsulated pixel
        /// data) and returns the offset just past its delimiter. An item of undefined length ends
        /// at FFFE,E00D and a sequence at FFFE,E0DD; what they hold may nest.
        /// </summary>
        private int skipundefined(int pos, int delimiter)
        {
            while (pos + 8 <= data.Length)
            {
                int group, element;
                string vr;
                uint length;
                int value = readheader(pos, out group, out element, out vr, out length);
                if (group == 0xFFFE && element == delimiter)
                    return value;
                if (length == Undefined)
                    pos = skipundefined(value, group == 0xFFFE ? 0xE00D : 0xE0DD);
                else
                    pos = value + (int)Math.Min(length, (uint)(data.Length - value));
            }
            return data.Length;
        }

        /// <summary>
        /// Text values trimmed, numbers as numbers (several joined by \), and other binary values
        /// as their length in bytes. A "UN" value that is all printable is shown as text.
        /// </summary>
        private string valuetext(string vr, int pos, int size)
        {
            int n;
            if (NumberVRs.TryGetValue(vr, out n))
            {
                List<string> values = new List<string>();
                for (int i = pos; i + n <= pos + size; i += n)
                    values.Add(number(vr, ordered(i, n)));
                return string.Join("\\", values);
            }
            string text = Encoding.GetEncoding(28591).GetString(data, pos, size).Trim(' ', '\0');
            if (TextVRs.Contains(vr) || vr == "UN" && text.All(c => c >= ' ' && c <= '~'))
                return text;
            return size.ToString();
        }

        private static string number(string vr, byte[] b)
        {
            switch (vr)
            {
                case "US": return BitConverter.ToUInt16(b, 0).ToString();
                case "SS": return BitConverter.ToInt16(b, 0).ToString();
                case "UL": return BitConverter.ToUInt32(b, 0).ToString();
                case "SL": return BitConverter.ToInt32(b, 0).ToString();
                case "FL": return BitConverter.ToSingle(b, 0).ToString(CultureInfo.InvariantCulture);
                default: return BitConverter.ToDouble(b, 0).ToString(CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// The count bytes at pos in little endian order, swapped when the data set is big endian.
        /// </summary>
        private byte[] ordered(int pos, int count)
        {
            byte[] b = new byte[count];
            Array.Copy(data, pos, b, 0, count);
            if (bigEndian)
                Array.Reverse(b);
            return b;
        }

        private int readushort(int pos)
        {
            return BitConverter.ToUInt16(ordered(pos, 2), 0);
        }

        private uint readuint(int pos)
        {
            return BitConverter.ToUInt32(ordered(pos, 4), 0);
        }
    }
}
