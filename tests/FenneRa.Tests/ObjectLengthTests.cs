/*
 * Checks how an object's M-Bus record length follows from its data type, its need for DIF
 * extensions, its value limits and its VIF size.
 */
using FenneRa;
using Xunit;

namespace FenneRa.Tests
{
    public class ObjectLengthTests
    {
        // A new object: one DIF byte, one VIF byte, and the data of its M-Bus type.
        [Fact]
        public void ModbusTypeSetsMBusTypeAndDataLength()
        {
            ObjectProperties properties = new ObjectProperties();

            properties.ModbusDT = ModbusDataTypes.FLOAT;
            Assert.Equal(MBusDataTypes.FLOAT, properties.MBusDT);
            Assert.Equal(1 + 1 + 4, properties.Length);

            properties.ModbusDT = ModbusDataTypes.UINT48;
            Assert.Equal(MBusDataTypes.INT48, properties.MBusDT);
            Assert.Equal(1 + 1 + 6, properties.Length);

            properties.ModbusDT = ModbusDataTypes.MOD64;
            Assert.Equal(MBusDataTypes.INT64, properties.MBusDT);
            Assert.Equal(1 + 1 + 8, properties.Length);
        }

        /// <summary>
        /// The DIF holds one storage bit, so storage 2, or any tariff or subunit, needs a DIFE;
        /// each DIFE adds four more storage bits.
        /// </summary>
        [Fact]
        public void StorageTariffAndSubUnitBeyondTheDifNeedADife()
        {
            ObjectProperties properties = new ObjectProperties();
            properties.ModbusDT = ModbusDataTypes.INT16;

            properties.Storage = 1;
            Assert.Equal(1 + 1 + 2, properties.Length);
            properties.Storage = 2;
            Assert.Equal(2 + 1 + 2, properties.Length);

            properties.Storage = 0;
            properties.Tariff = 1;
            Assert.Equal(2 + 1 + 2, properties.Length);

            properties.Tariff = 0;
            properties.SubUnit = 1;
            Assert.Equal(2 + 1 + 2, properties.Length);

            // Storage of 34 bits needs 9 DIFEs
            properties.SubUnit = 0;
            // Storage 2^33 needs 34 bits: 1 in the DIF plus 9 DIFEs of 4 bits gives 37, while 8
            // DIFEs give only 33.
            properties.Storage = 1UL << 33;
            Assert.Equal(10 + 1 + 2, properties.Length);
        }

        [Fact]
        public void ValuesOutsideTheLimitsAreRefused()
        {
            ObjectProperties properties = new ObjectProperties();

            // Each value is one past its limit of 2^10, 2^20 and 2^41, the bits that ten DIFEs can
            // carry, so it is refused and 0 remains.
            properties.SubUnit = 1024;
            properties.Tariff = 1048576;
            properties.Storage = 2199023255552;

            Assert.Equal(0, properties.SubUnit);
            Assert.Equal(0u, properties.Tariff);
            Assert.Equal(0ul, properties.Storage);
        }

        [Fact]
        public void ASecondVifByteAddsOneByte()
        {
            ObjectProperties properties = new ObjectProperties();
            properties.ModbusDT = ModbusDataTypes.INT32;

            // VIF_FD adds one extension byte after the VIF.
            properties.VIB = VIB.VIF_FD;
            Assert.Equal(1 + 2 + 4, properties.Length);

            properties.VIB = VIB.VIF;
            Assert.Equal(1 + 1 + 4, properties.Length);
        }
    }
}
