/*
 * Checks that JieMI2 reverses the step1 to step4 chain for every DeviceType and falls back to the
 * two nibble swaps for an unknown type.
 */
using System;
using Xunit;

namespace RalbeNia.Tests
{
    public class DataExpansionTests
    {
        [Fact]
        public void JieMI2_UndoesTheDeviceChainForEveryDeviceType()
        {
            foreach (DeviceType type in Enum.GetValues(typeof(DeviceType)))
            {
                int value = 0x1234;
                DataExpansion.step1(type, ref value);
                DataExpansion.step2(ref value);
                DataExpansion.step3(type, ref value);
                DataExpansion.step4(ref value);

                // Requiring the chain to change the value keeps the round-trip check from passing
                // when every step does nothing.
                Assert.NotEqual(0x1234, value);
                // The encoded value is passed as uppercase hex text of at least four digits, the
                // form JieMI2 reads.
                Assert.Equal("1234", DataExpansion.JieMI2(type, value.ToString("X4")));
            }
        }

        [Fact]
        public void JieMI2_LeavesAnUnknownTypeToTheNibbleSwapsOnly()
        {
            // step4 swaps the middle nibbles, step2 the outer ones: 1234 -> 1324 -> 4321.
            Assert.Equal("4321", DataExpansion.JieMI2((DeviceType)0, "1234"));
            // A result under 0x100 comes back with two digits.
            Assert.Equal("12", DataExpansion.JieMI2((DeviceType)0, "2100"));
        }
    }
}
