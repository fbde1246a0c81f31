/*
 * Writes the devices of one ChannelNode to a text file in a sectioned layout. Each device gets a
 * bracketed section of key=value lines, a blank line, then a bracketed object section with a
 * semicolon-separated header row and one row per object, then another blank line. Section names
 * and most keys come from ResourceLanguageHandler, so they follow the current language, while
 * three column captions are fixed. File.CreateText replaces any existing file at the path.
 */
using Velnoza.Wpf.Localization;
using System.IO;
using System.Windows.Controls;

namespace FenneRa
{
    public class TxtDocument
    {
        ChannelNode content;
        FileInfo filePath;

        public TxtDocument(ChannelNode content, FileInfo filePath)
        {
            this.content = content;
            this.filePath = filePath;
        }

        public void Create()
        {
            using StreamWriter sw = File.CreateText(filePath.FullName);

            // Each branch is cast to DeviceNode by the loop, so a branch of another type throws
            // InvalidCastException.
            foreach (DeviceNode devNode in content.Branches)
            {
                PrintDevice(devNode, sw);
                sw.WriteLine("");
                PrintObjectHeader( sw);

                // Only objects under the device's TelegramNode are written.
                foreach (ObjectNode objectNode in devNode.TelegramNode.Branches)
                {
                    PrintObject(objectNode, sw);
                }
                sw.WriteLine("");
            }
            sw.Close();
        }

        private void PrintDevice(DeviceNode device, StreamWriter sw)
        {
            sw.WriteLine("[{0}]", ResourceLanguageHandler.getValue(2001));
            sw.WriteLine("{0}={1}", ResourceLanguageHandler.getValue(1703), device.Name);
            sw.WriteLine("{0}={1}", ResourceLanguageHandler.getValue(1736), device.SlaveAddress);
            sw.WriteLine("{0}={1}", ResourceLanguageHandler.getValue(1706), device.PrimaryAddress);
            sw.WriteLine("{0}={1}", ResourceLanguageHandler.getValue(1757), device.SecondaryAddress);
            // The offset is stored as text and parsed here: "007" is written as 7, and non-numeric
            // text throws FormatException and leaves the file partly written.
            sw.WriteLine("{0}={1}", ResourceLanguageHandler.getValue(1748), int.Parse(device.Offset));
        }

        private void PrintObjectHeader( StreamWriter sw)
        {
            sw.WriteLine("[{0}]", ResourceLanguageHandler.getValue(2003));
            sw.WriteLine("{0};{1};{2};{3};{4}", 
                ResourceLanguageHandler.getValue(1906),
                ResourceLanguageHandler.getValue(1900),
                "Modbus Reg", "Modbus DT", "M-Bus DT"); 
        }

        private void PrintObject(ObjectNode obj, StreamWriter sw)
        {
            // Column order must match the header row: name, object ID, register, Modbus type,
            // M-Bus type.
            sw.WriteLine("{0};{1};{2};{3};{4}", obj.Name, obj.ObjectId, obj.ModbusRegister,
                                obj.ModbusDataType, obj.MBusDataType);
        }
    }
}
