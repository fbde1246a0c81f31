/*
 * Fixed option sets for protocols, ports, network cards, DIF functions, VIB modes and Modbus and
 * M-Bus data types. Every member has an explicit value, so code that casts integers to these enums
 * depends on the exact numbers.
 */
namespace FenneRa
{
    public enum DifFunction { Inst = 0, Max = 1, Min = 2 }

    public enum MBusComPorts { MBSLAVE = 0, RS485 = 1, RS232 = 2 }

    /// <summary>
    /// Values are explicit and not in declaration order: FLOAT is 5, between INT32 at 4 and INT48
    /// at 6.
    /// </summary>
    public enum MBusDataTypes
    {
        INT16 = 2,
        INT32 = 4,
        INT48 = 6,
        INT64 = 7,
        FLOAT = 5
    }

    public enum ModbusComPorts { RS485 = 0, RS232 = 1 }

    public enum ModbusDataTypes
    {
        INT16 = 0,
        UINT16 = 1,
        FLOAT = 2,
        INT32 = 3,
        UINT32 = 4,
        MOD32 = 5,
        INT48 = 6,
        UINT48 = 7,
        MOD48 = 8,
        INT64 = 9,
        UINT64 = 10,
        MOD64 = 11
    }

    public enum NetworkCards { ALL = 0, ETH0 = 1, ETH1 = 2 }

    public enum PortTypes { SER = 0, UDP = 1, TCP = 2 }

    public enum Protocol { JBus = 0, Modbus = 1 }

    public enum VIB { VIF = 0, VIF_FB = 1, VIF_FD = 2 }
}
