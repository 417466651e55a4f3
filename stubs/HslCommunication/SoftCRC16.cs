// Stand-in for HslCommunication (no registry here serves it): only the CRC the program calls.
namespace HslCommunication.Serial
{
    public class SoftCRC16
    {
        /// <summary>
        /// Returns the data with the Modbus CRC-16 (polynomial 0xA001, start 0xFFFF) appended,
        /// low byte first.
        /// </summary>
        public static byte[] CRC16(byte[] data)
        {
            ushort crc = 0xFFFF;
            foreach (byte b in data)
            {
                crc ^= b;
                for (int i = 0; i < 8; i++)
                    crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0xA001) : (ushort)(crc >> 1);
            }
            byte[] result = new byte[data.Length + 2];
            data.CopyTo(result, 0);
            result[data.Length] = (byte)(crc & 0xFF);
            result[data.Length + 1] = (byte)(crc >> 8);
            return result;
        }
    }
}
