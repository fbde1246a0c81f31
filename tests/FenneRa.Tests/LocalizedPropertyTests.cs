/*
 * Checks that property descriptors take their names, descriptions and categories from the text
 * table by numeric id. It also checks that PropertySorter lists the browsable device properties in
 * a fixed order, and that a chosen list entry is stored as its text.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Velnoza.Wpf.Localization;
using Xunit;

namespace FenneRa.Tests
{
    public class LocalizedPropertyTests
    {
        [Fact]
        public void PropertiesShowTheTextsOfTheirTable()
        {
            PropertyDescriptor primaryAddress = TypeDescriptor.GetProperties(new DeviceProperties())["PrimaryAddress"];
            PropertyDescriptor registerRead = TypeDescriptor.GetProperties(new ObjectProperties())["RegisterRead"];
            PropertyDescriptor length = TypeDescriptor.GetProperties(new TelegramProperties())["Length"];

            // Comparing with getValue rather than with a literal keeps the test valid in whatever
            // language is current.
            Assert.Equal(ResourceLanguageHandler.getValue(1706), primaryAddress.DisplayName);
            Assert.Equal(ResourceLanguageHandler.getValue(1707), primaryAddress.Description);
            Assert.Equal(ResourceLanguageHandler.getValue(1708), primaryAddress.Category);
            Assert.Equal(ResourceLanguageHandler.getValue(1942), registerRead.DisplayName);
            Assert.Equal(ResourceLanguageHandler.getValue(1800), length.DisplayName);
        }

        [Fact]
        public void SorterGivesTheBrowsablePropertiesInPropertyOrder()
        {
            DeviceProperties properties = new DeviceProperties();
            // No type descriptor context is given, and the Browsable filter drops hidden
            // properties from the result.
            PropertyDescriptorCollection sorted = new PropertySorter().GetProperties(null, properties, new Attribute[] { BrowsableAttribute.Yes });

            Assert.Equal(new[] { "Name", "Length", "PrimaryAddress", "IdNumber", "Manufacturer", "Version", "Medium",
                "SecondaryAddress", "SlaveAddress", "ComSettings", "InitFunction", "InitRegister", "Base", "FloatMode", "IntReverse" },
                sorted.Cast<PropertyDescriptor>().Select(p => p.Name));
        }

        [Fact]
        public void AChosenListValueIsStoredAsItsText()
        {
            ObjectProperties properties = new ObjectProperties();
            PropertyDescriptor modbusFunction = TypeDescriptor.GetProperties(properties)["ModbusFunction"];

            // The value is set through the descriptor, as the grid does, using the second entry of
            // the list.
            modbusFunction.SetValue(properties, ObjectProperties.ModbusFunctions[1]);

            Assert.Equal("4 Read input register", properties.ModbusFunction);
        }
    }
}
