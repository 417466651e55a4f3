/*
 * Reads the config, script and log4net files from the test's base directory, as the program does,
 * and checks that they agree with the code that uses them.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using Xunit;

namespace RalbeNia.Tests
{
    /// <summary>
    /// The files the program ships beside the executable, read as the program reads them.
    /// </summary>
    public class DeviceFilesTests
    {
        private static string BaseFile(string name) => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name);

        [Fact]
        public void DeviceScript_DefinesOneItemPerConfiguredSensorAndTheReadCommand()
        {
            var ini = new IniHelper(BaseFile("config/A2.ini"));
            // Items lists section names separated by commas, and each section's Name gives the
            // sensor name the script must define, in the same order.
            var sensorNames = ini.ReadValue("Sensor", "Items").Split(',').Select(s => ini.ReadValue(s, "Name"));
            var host = new DevDataHost();

            // The script is picked by the dev_Code of a fresh host and run against that host, so
            // the script itself fills in the items and the read command.
            IronPythonManager.ScriptExec(host, File.ReadAllText(BaseFile("scripts/" + host.dev_Code + ".py")));

            Assert.True(host.devItemInitEnd);
            Assert.Equal(sensorNames, host.dev_Item.Select(i => i.itemName));
            Assert.EndsWith("0D 0A", host.dev_Read_Cmd);
            // Each space-separated token must parse to exactly one byte, so the command holds only
            // two-digit hex pairs.
            Assert.Equal(host.dev_Read_Cmd.Split(' ').Length, HexHelper.ToHexByteArray(host.dev_Read_Cmd).Length);
        }

        [Fact]
        public void LogHelperError_ReachesTheFileThatLog4netConfigNames()
        {
            var config = new XmlDocument();
            config.Load(BaseFile("log4net.config"));
            // The appender's file value is taken as relative to the base directory.
            string logFile = BaseFile(config.SelectSingleNode("/log4net/appender/file/@value").Value);
            string message = "test error " + Guid.NewGuid();

            LogHelper.Error(message);

            // FileShare.ReadWrite lets the test read the log while the logger may still hold it
            // open for writing.
            using (var reader = new StreamReader(new FileStream(logFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                Assert.Contains(message, reader.ReadToEnd());
        }
    }
}
