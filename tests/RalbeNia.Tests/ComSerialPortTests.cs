/*
 * Pins down ComSerialPort's hex parsing and status naming: digits of either case, empty input as
 * zero, and the texts for the known status codes.
 */
using Xunit;

namespace RalbeNia.Tests
{
    public class ComSerialPortTests
    {
        [Fact]
        public void Hex2Ten_ReadsDigitsOfEitherCase()
        {
            Assert.Equal(26, ComSerialPort.Hex2Ten("1A"));
            Assert.Equal(0xABCD, ComSerialPort.Hex2Ten("abCD"));
            Assert.Equal(0, ComSerialPort.Hex2Ten(""));
        }

        [Fact]
        public void HexStringToByte_SkipsSpacesAndNewLinesAndDropsAnOddDigit()
        {
            // With the whitespace removed, nine digits remain (AA 55 01 7C 3), so four expected
            // bytes show that the lone trailing 3 is dropped, not padded.
            Assert.Equal(new byte[] { 0xAA, 0x55, 0x01, 0x7C }, ComSerialPort.HexStringToByte("AA 55  01" + System.Environment.NewLine + "7C3"));
        }

        [Fact]
        public void StatusFormat_NamesTheStatesTheReaderSets()
        {
            Assert.Equal("初始化", ComSerialPort.StatusFormat(99));
            Assert.Equal("重启", ComSerialPort.StatusFormat(1));
            Assert.Equal("未知", ComSerialPort.StatusFormat(0));
        }
    }
}
