/*
 * Checks the parsing helpers: the parity letter of the com settings, the mapping from Modbus to
 * M-Bus types, and the splitting of a list text into hex and value.
 */
using System.IO.Ports;
using Xunit;

namespace FenneRa.Tests
{
    public class ParseRuleTests
    {
        /// <summary>
        /// A letter outside N, E, O, M and S falls back to no parity.
        /// </summary>
        [Theory]
        [InlineData("N", Parity.None)]
        [InlineData("E", Parity.Even)]
        [InlineData("O", Parity.Odd)]
        [InlineData("M", Parity.Mark)]
        [InlineData("S", Parity.Space)]
        [InlineData("X", Parity.None)]
        public void ComSettingsCharGivesItsParity(string c, Parity parity)
        {
            Assert.Equal(parity, Functions.CharToParity(c));
        }

        /// <summary>
        /// Unsigned and MOD Modbus types map to the signed M-Bus type of their width.
        /// </summary>
        [Theory]
        [InlineData(ModbusDataTypes.UINT16, MBusDataTypes.INT16)]
        [InlineData(ModbusDataTypes.MOD32, MBusDataTypes.INT32)]
        [InlineData(ModbusDataTypes.INT48, MBusDataTypes.INT48)]
        [InlineData(ModbusDataTypes.UINT64, MBusDataTypes.INT64)]
        [InlineData(ModbusDataTypes.FLOAT, MBusDataTypes.FLOAT)]
        public void ModbusTypeGivesItsMBusType(ModbusDataTypes modbus, MBusDataTypes mbus)
        {
            Assert.Equal(mbus, Functions.ModbusToMBus(modbus));
        }

        [Fact]
        public void AListTextKeepsAllWordsAfterItsHex()
        {
            // The implicit conversion splits at the first space only, so the value keeps its later
            // spaces.
            HexStringPair pair = "00 Energy (Wh*0.001)";

            Assert.Equal("00", pair.Hex);
            Assert.Equal("Energy (Wh*0.001)", pair.Value);
        }
    }
}
