/*
 * Reversible bit scrambling of 16-bit values written as hex, keyed by sensor type. JiaMI2 encodes
 * by running step1 through step4 in order, and JieMI2 decodes by running them in reverse. Each
 * step undoes itself when applied twice with the same DeviceType, so the reverse order restores
 * the input. For example, ID_SHT30 turns A04B into BF25, and JieMI2(ID_SHT30, "BF25") gives A04B
 * back. JiaMI does the first step on binary strings from HexStringToBinary.
 */
using System;
using System.Collections.Generic;

namespace RalbeNia
{
    public class DataExpansion
    {
        #region 
        /// <summary>
        /// Only lowercase digits are keys; HexStringToBinary lowercases each character before the
        /// lookup.
        /// </summary>
        static readonly Dictionary<Char, string> hexCharacterToBinary = new Dictionary<char, string>()
        {
            { '0', "0000"},
            { '1', "0001"},
            { '2', "0010"},
            { '3', "0011"},
            { '4', "0100"},
            { '5', "0101"},
            { '6', "0110"},
            { '7', "0111"},
            { '8', "1000"},
            { '9', "1001"},
            { 'a', "1010"},
            { 'b', "1011"},
            { 'c', "1100"},
            { 'd', "1101"},
            { 'e', "1110"},
            { 'f', "1111"},
        };
        #endregion

        #region 
        /// <summary>
        /// Turns each hex digit into four bits, most significant first, so "A0" gives "10100000".
        /// Empty input gives an empty string; any non-hex character throws KeyNotFoundException.
        /// </summary>
        public static string HexStringToBinary(string hex)
        {
            System.Text.StringBuilder result = new System.Text.StringBuilder();

            foreach (char c in hex)
            {
                result.Append(hexCharacterToBinary[char.ToLower(c)]);
            }

            return result.ToString();
        }
        /// <summary>
        /// Works on the 16-character bit string of A04B; index 6 of its first eight characters is
        /// bit 9 of the value.
        /// </summary>
        public static void JiaMI()
        {
            string inputRange = "A04B";
            string binary = HexStringToBinary(inputRange);
            string binaryPre = binary.Substring(0, 8);
            string binaryRear = binary.Substring(8, binary.Length-8);
            string pre="";

            string lwBinay = binaryPre.Substring(6, 1);
            // Flips that bit: A04B becomes 1010001001001011, which is A24B, the same result step1
            // gives for ID_SHT30.
            if (lwBinay == "0")
                pre = binaryPre.Substring(0, 6) + "1" + binaryPre.Substring(7, 1);
            if (lwBinay == "1")
                pre = binaryPre.Substring(0, 6) + "0" + binaryPre.Substring(7, 1);

            binary = pre + binaryRear;
            inputRange = Convert.ToInt32(binary, 2).ToString("X2");
           

            binary = HexStringToBinary(inputRange);
            binaryPre = binary.Substring(0, 8);
            string binaryPre1 = binaryPre.Substring(0,4);
            string binaryPre2 = binaryPre.Substring(4, 4);
            binaryRear = binary.Substring(8, binary.Length - 8);
            string binaryRear1 = binaryRear.Substring(0, 4);
            string binaryRear2 = binaryRear.Substring(4, 4);
            // Reorders the four nibbles as lowest, second-highest, second-lowest, highest; for
            // A24B this is 1011 0010 0100 1010.
            string ds = binaryRear2 + binaryPre2 + binaryRear1 + binaryPre1;

            inputRange = Convert.ToInt32(binary, 2).ToString("X2");

            binary = HexStringToBinary(inputRange);
            binaryRear = binary.Substring(8, binary.Length - 8);
        }
        public static void JiaMI2()
        {
            string inputRange = "A04B";
            int i = Convert.ToInt32(inputRange, 16);

            // Trace for A04B: step1 flips bit 9 to give A24B, step2 swaps the outer nibbles to
            // give B24A, step3 inverts the low byte except bit 6 to give B2F5, and step4 swaps the
            // middle nibbles to give BF25.
            step1(DeviceType.ID_SHT30, ref i);

            step2(ref i);

            step3(DeviceType.ID_SHT30, ref i);

            step4(ref i);

            // X2 pads only to two digits, so a result below 0x1000 prints with fewer than four
            // digits, for example 0x0123 as "123".
            string hex = i.ToString("X2");
            Console.WriteLine(DeviceType.ID_SHT30.ToString() + "=>" + inputRange + "=>" + hex);
        }

        /// <summary>
        /// hex2 must parse as hex, else Convert.ToInt32 throws, and it should come from the same
        /// DeviceType. The steps run in reverse: BF25 becomes B2F5, then B24A, then A24B and
        /// finally A04B.
        /// </summary>
        public static string JieMI2(DeviceType deviceType,string hex2)
        {
            int i = Convert.ToInt32(hex2, 16);

            step4(ref i);

            step3(deviceType, ref i);

            step2(ref i);

            step1(deviceType,ref i);

            string hex = i.ToString("X2");


            return hex;
        }
        
        #region 
        /// <summary>
        /// Toggles one bit chosen by sensor type, from bit 8 for ID_DS18B20 up to bit 14 for
        /// ID_HRM2103; other types leave num unchanged. Toggling twice restores the value.
        /// </summary>
        public static void step1(DeviceType flag, ref int num)
        {
            switch (flag)
            {
                case DeviceType.ID_DS18B20: //温度传感器
                    if ((num & (0x1 << 8)) == (0x1 << 8))
                    {
                        num &= ~(0x1 << 8);
                    }
                    else
                    {
                        num |= (0x1 << 8);
                    }
                    break;
                case DeviceType.ID_SHT30: //温湿度传感器
                    if ((num & (0x1 << 9)) == (0x1 << 9))
                    {
                        num &= ~(0x1 << 9);
                    }
                    else
                    {
                        num |= (0x1 << 9);
                    }
                    break;
                case DeviceType.ID_BH1750: //光照传感器
                    if ((num & (0x1 << 10)) == (0x1 << 10))
                    {
                        num &= ~(0x1 << 10);
                    }
                    else
                    {
                        num |= (0x1 << 10);
                    }
                    break;
                case DeviceType.ID_BG:
                    if ((num & (0x1 << 11)) == (0x1 << 11))
                    {
                        num &= ~(0x1 << 11);
                    }
                    else
                    {
                        num |= (0x1 << 11);
                    }
                    break;
                case DeviceType.ID_MQ135: //空气质量传感器
                    if ((num & (0x1 << 12)) == (0x1 << 12))
                    {
                        num &= ~(0x1 << 12);
                    }
                    else
                    {
                        num |= (0x1 << 12);
                    }
                    break;
                case DeviceType.ID_MIX8410: //红外接近传感器
                    if ((num & (0x1 << 13)) == (0x1 << 13))
                    {
                        num &= ~(0x1 << 13);
                    }
                    else
                    {
                        num |= (0x1 << 13);
                    }
                    break;
                case DeviceType.ID_HRM2103: //心率血氧传感器
                    if ((num & (0x1 << 14)) == (0x1 << 14))
                    {
                        num &= ~(0x1 << 14);
                    }
                    else
                    {
                        num |= (0x1 << 14);
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Swaps bits 12-15 with bits 0-3 and keeps bits 4-11; anything above bit 15 is dropped.
        /// Example: A24B becomes B24A.
        /// </summary>
        public static void step2(ref int num)
        {
            int i2 = num & 0xF000;
            int i3 = num & 0x000F;
            num = num & 0x0FF0;
            //向右移12个bit
            i2 = i2 >> 12;
            //向左移12个bit
            i3 = i3 << 12;
            num = num | i2;
            num = num | i3;
        }
        /// <summary>
        /// Inverts the low byte except one kept bit per type, from bit 7 for ID_DS18B20 down to bit
        /// 1 for ID_HRM2103, and keeps bits 8-15. Bits above 15 are dropped, because ~num sets them
        /// and the masks clear them. For ID_SHT30, B24A becomes B2F5: 4A inverts to B5 and bit 6
        /// keeps its 1, giving F5.
        /// </summary>
        public static void step3(DeviceType flag, ref int num)
        {
            int i2 = 0;
            switch (flag)
            {
                case DeviceType.ID_DS18B20: //温度传感器
                    //1111 1111 1000 0000b  0xFF80
                    i2 = num & 0xFF80;
                    num = ~num;
                    num &= 0x7F;
                    num = num | i2;
                    break;
                case DeviceType.ID_SHT30: //温湿度传感器
                    i2 = num & 0xFF40;
                    num = ~num;
                    num &= 0xBF;
                    num = num | i2;
                    break;
                case DeviceType.ID_BH1750: //光照传感器
                    i2 = num & 0xFF20;
                    num = ~num;
                    num &= 0xDF;
                    num = num | i2;
                    break;
                case DeviceType.ID_BG:
                    i2 = num & 0xFF10;
                    num = ~num;
                    num &= 0xEF;
                    num = num | i2;
                    break;
                case DeviceType.ID_MQ135: //空气质量传感器
                    i2 = num & 0xFF08;
                    num = ~num;
                    num &= 0xF7;
                    num = num | i2;
                    break;
                case DeviceType.ID_MIX8410: //红外接近传感器
                    i2 = num & 0xFF04;
                    num = ~num;
                    num &= 0xFB;
                    num = num | i2;
                    break;
                case DeviceType.ID_HRM2103:
                    i2 = num & 0xFF02;
                    num = ~num;
                    num &= 0xFD;
                    num = num | i2;
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Swaps bits 4-7 with bits 8-11 and keeps the outer nibbles: B2F5 becomes BF25.
        /// </summary>
        public static void step4(ref int num)
        {
            int i2 = num & 0x0F00;
            int i3 = num & 0x00F0;
            num = num & 0xF00F;
            //向右移4个bit
            i2 = i2 >> 4;
            //向左移4个bit
            i3 = i3 << 4;
            num = num | i2;
            num = num | i3;
        }
        /// <summary>
        /// Unlike step4, moves bits 4-7 down into bits 0-3 and bits 8-11 up into bits 12-15, OR-ing
        /// them onto the nibbles the mask keeps.
        /// </summary>
        public static void step4_j(ref int num)
        {
            int i3 = num & 0x00F0;
            int i2 = num & 0x0F00;
            num = num & 0xF00F;
            //向右移4个bit
            i3 = i3 >> 4;
            //向左移4个bit
            i2 = i2 << 4;
            num = num | i3;
            num = num | i2;
        }
        #endregion

        
        #endregion
    }
}
