using System.Drawing;

namespace Evrafen
{
    public static class Toolbox
    {
        /// <summary>
        /// Multi-byte values go low byte first, so an IPv4 address's Address comes out as its four
        /// bytes in written order.
        /// </summary>
        public static void ToBytes(ushort value, ref byte[] buffer, short offset)
        {
            buffer[offset] = (byte)value;
            buffer[offset + 1] = (byte)(value >> 8);
        }

        public static void ToBytes(short value, ref byte[] buffer, short offset)
        {
            ToBytes((ushort)value, ref buffer, offset);
        }

        public static void ToBytes(int value, ref byte[] buffer, short offset)
        {
            ToBytes((ushort)value, ref buffer, offset);
            ToBytes((ushort)(value >> 16), ref buffer, (short)(offset + 2));
        }

        /// <summary>
        /// The font's family and style at the largest whole point size from minPoints to maxPoints
        /// at which the sample fits the area; minPoints where none fits. The font given is disposed.
        /// </summary>
        public static Font MaxFont(int minPoints, int maxPoints, SizeF area, string sample, Font font)
        {
            using (font)
            using (Bitmap bitmap = new Bitmap(1, 1))
            using (Graphics g = Graphics.FromImage(bitmap))
            {
                for (int points = maxPoints; points > minPoints; points--)
                {
                    Font f = new Font(font.FontFamily, points, font.Style, GraphicsUnit.Point);
                    SizeF size = g.MeasureString(sample, f);
                    if (size.Width <= area.Width && size.Height <= area.Height)
                        return f;
                    f.Dispose();
                }
                return new Font(font.FontFamily, minPoints, font.Style, GraphicsUnit.Point);
            }
        }
    }
}
