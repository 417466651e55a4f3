using System.Text;

namespace RalbeNia
{
    /// <summary>
    /// Hex text of the serial traffic: each byte as two upper-case digits followed by a space, so
    /// chunks can be joined with += and tested with .Trim().EndsWith("0D 0A").
    /// </summary>
    public class HexHelper
    {
        public static string byteToHexStr(byte[] bytes)
        {
            StringBuilder builder = new StringBuilder();
            if (bytes != null)
            {
                foreach (byte b in bytes)
                {
                    builder.Append(b.ToString("X2")).Append(' ');
                }
            }
            return builder.ToString();
        }

        /// <summary>
        /// The inverse of byteToHexStr; spaces, even doubled, are skipped.
        /// </summary>
        public static byte[] ToHexByteArray(string hex)
        {
            return ComSerialPort.HexStringToByte(hex);
        }
    }
}
