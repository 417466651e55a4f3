/*
 * Covers DevDataHost's item list, the records table that DevItemInitEnd builds, and how a received
 * packet is kept and counted.
 */
using System.Linq;
using Xunit;

namespace RalbeNia.Tests
{
    public class DevDataHostTests
    {
        [Fact]
        public void DevItemAdd_IgnoresDuplicatesAndKeepsBlueForABadColour()
        {
            var host = new DevDataHost();
            host.DevItemAdd("T", "Temperature", "255,128,0");
            // A second item with key T is dropped, keeping the first description and colour.
            host.DevItemAdd("T", "Again", "0,0,0");
            // A colour that is not three numbers, or one with a part above 255 as in the next
            // call, leaves the item blue.
            host.DevItemAdd("H", "Humidity", "red");
            host.DevItemAdd("P", "Pressure", "300,0,0");

            Assert.Equal(new[] { "Temperature", "Humidity", "Pressure" }, host.dev_Item.Select(i => i.itemDesc));
            Assert.Equal(System.Drawing.Color.FromArgb(255, 128, 0), host.dev_Item[0].lineColor);
            Assert.Equal(System.Drawing.Color.Blue, host.dev_Item[1].lineColor);
            Assert.Equal(System.Drawing.Color.Blue, host.dev_Item[2].lineColor);
        }

        [Fact]
        public void DevItemInitEnd_BuildsTheRecordsTableOnceAndClosesTheItems()
        {
            var host = new DevDataHost();
            host.DevItemAdd("T", "Temperature", "255,0,0");
            host.DevItemInitEnd();
            // After DevItemInitEnd no more items are accepted, and a second call leaves the table
            // as it was: no, time, then one column per item description.
            host.DevItemAdd("H", "Humidity", "0,0,255");
            host.DevItemInitEnd();

            Assert.Single(host.dev_Item);
            Assert.Equal(new[] { "no", "time", "Temperature" },
                host.dtRecords.Columns.Cast<System.Data.DataColumn>().Select(c => c.ColumnName));
        }

        [Fact]
        public void ReveiceComData_KeepsThePacketAsHexTextAndCountsIt()
        {
            var host = new DevDataHost();
            host.ReveiceComData(new byte[] { 0xA2, 0x03, 0x0D, 0x0A });
            // Each packet replaces the previous one, shown as uppercase hex with a trailing space
            // per byte, while receiveCount counts both.
            host.ReveiceComData(new byte[] { 0x0f });

            Assert.Equal("0F ", host.GetCurComStr());
            Assert.Equal(new byte[] { 0x0f }, host.GetCurComBytes());
            Assert.Equal(2, host.receiveCount);
        }
    }
}
