/*
 * Defines the editable property sets for device and telegram nodes. Attributes set their display
 * order, visibility and list converters. DeviceProperties fills its values either from a node's
 * XML attributes or from defaults. It checks each edit against a fixed range, keeps
 * SecondaryAddress rebuilt from id number, version and medium, and writes everything back as XML
 * attributes in FetchProperties. Length is computed on demand: a device sums its telegrams, and
 * each telegram sums its objects plus a fixed header. List-valued settings are stored as strings
 * and matched against static HexStringPair tables by their Hex text.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO.Ports;
using System.Linq;
using System.Windows.Controls;
using System.Xml.Linq;

namespace FenneRa
{
    [TypeConverter(typeof(PropertySorter))]
    public class DeviceProperties : BaseProperties
    {
        #region Constructors

        /// <summary>
        /// Leaves every field at its default and no owner set.
        /// </summary>
        public DeviceProperties() { }

        /// <summary>
        /// Constructor for when a new device node is added to the project.
        /// </summary>
        /// <param name="owner"></param>
        public DeviceProperties(BaseNode owner)
            : base(owner)
        {
        }

        /// <summary>
        /// Constructor for when a device node is loaded from XML.
        /// </summary>
        /// <param name="xml"></param>
        /// <param name="owner"></param>
        public DeviceProperties(XElement xml, BaseNode owner)
            : base(xml, owner)
        {
            // The Name setter sees a null name here and so always runs, copying the value back to
            // the owner's header. The fallback is the owner's own header.
            this.Name = InitProperty<string>("Name", owner.Header);
            this.deviceId = InitHexProperty<ushort>("DeviceId", 0);
            this.primaryAddress = InitProperty<byte>("PrimaryAddress", 0);
            this.idNumber = InitProperty<string>("IdNumber", "00000000");
            this.version = InitHexProperty<byte>("Version", 16);
            // idNumber, version and medium must all be set before UpdateSecondaryAddress, because
            // it reads all three.
            this.medium = LookUpMedium().ToString();
            UpdateSecondaryAddress();
            // There is no fallback for ComSettings: the attribute must be present, or reading
            // Value fails. The stored single letter is turned back into a Parity by
            // Functions.CharToParity.
            this.comSettings = Functions.CharToParity(xml.Attribute("ComSettings").Value);
            this.slaveAddress = InitProperty<byte>("SlaveAddress", 1);
            // A missing or unmatched attribute gives the table's default string.
            this.initFunction = LoadHexStringPair("InitFunction", initFunctions, defaultInitFunction);
            this.initRegister = InitProperty<uint>("InitRegister", 0);
            // Goes through the Base property so that protocol is derived as well. theBase starts
            // null, so the setter's change check always passes here.
            this.Base = LoadHexStringPair("Base", bases, defaultBase);
            this.floatMode = LoadHexStringPair("FloatMode", floatModes, defaultFloatMode);
            this.intReverse = LoadHexStringPair("IntReverse", intReverses, defaultIntReverse);
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Parses the Medium attribute as hex, so "0E" becomes 14, and looks that number up in the
        /// mediums table. Any exception, such as a missing attribute or non-hex text, returns
        /// defaultMedium.
        /// </summary>
        private HexStringPair LookUpMedium()
        {
            try
            {
                int value = int.Parse(XML.Attribute("Medium").Value, System.Globalization.NumberStyles.HexNumber);
                return LookUpValue<HexStringPair>(value, mediums, defaultMedium);
            }
            catch
            {
                return defaultMedium;
            }
        }

        private string LoadInitFunctions()
        {
            XAttribute function = XML.Attribute("InitFunction");
            string retVal = defaultInitFunction.ToString();
            foreach (HexStringPair pair in initFunctions)
                if (pair.Hex == function.Value)
                {
                    retVal = pair.ToString();
                    break;
                }
            return retVal;
        }

        private string LoadFloatMode()
        {
            XAttribute floatMode = XML.Attribute("FloatMode");
            string retVal = defaultFloatMode.ToString();
            foreach (HexStringPair pair in floatModes)
                if (pair.Hex == floatMode.Value)
                {
                    retVal = pair.ToString();
                    break;
                }
            return retVal;
        }

        /// <summary>
        /// Matches the attribute text exactly against each pair's Hex. For example, "03" would not
        /// match "3" and would give the default. The result is the pair's string form, which is
        /// what the list properties store.
        /// </summary>
        private string LoadHexStringPair(string attribute, HexStringPair[] array, HexStringPair defaultValue)
        {
            XAttribute xElement = XML.Attribute(attribute);
            string retVal = defaultValue.ToString();// default value
            if (xElement != null)
                foreach (HexStringPair pair in array)
                    if (pair.Hex == xElement.Value)
                    {
                        retVal = pair.ToString();
                        break;
                    }
            return retVal;
        }

        #region Implemented Abstract Methods

        /// <summary>
        /// The new device's id is the parent channel's current branch count: a channel with 2
        /// branches gives 2. A parent that is not a ChannelNode gives 0.
        /// </summary>
        private byte InitDeviceId()
        {
            if (Owner.Parent is ChannelNode)
            {
                ChannelNode channel = Owner.Parent as ChannelNode;
                return (byte)channel.Branches.Count;
            }
            return 0;
        }

        /// <summary>
        /// Resets every field for a newly added device. As in the XML constructor, idNumber,
        /// version and medium are assigned before the secondary address is rebuilt.
        /// </summary>
        public override void DefaultValues()
        {
            this.deviceId = InitDeviceId();
            this.Name = AutomaticGenerateName();
            this.primaryAddress = 0;
            this.idNumber = AutomaticGenerateIdentification().ToString();
            this.version = 16;
            this.medium = defaultMedium.ToString();
            UpdateSecondaryAddress();
            this.accessNumber = 0;
            this.status = 0;
            this.signature = 0;
            this.telegramVar = 0;
            this.comSettings = Parity.None;
            this.slaveAddress = 1;
            this.initFunction = defaultInitFunction.ToString();
            this.initRegister = 0;
            // protocol is set directly here as well as through the Base setter. The setter changes
            // protocol only when the base text actually changes.
            this.protocol = Protocol.JBus;
            this.Base = defaultBase.ToString();
            this.floatMode = defaultFloatMode.ToString();
            this.intReverse = defaultIntReverse.ToString();
        }

        /// <summary>
        /// Generate automatically an identification number for a node.
        /// </summary>
        private uint AutomaticGenerateIdentification()
        {
            // The owner's parent must be a BranchNode. With 4 existing branches the id is 10000000
            // + 4 + 1 = 10000005, which fits the eight-digit IdNumber form.
            BranchNode branch = Owner.Parent as BranchNode;
            return (uint)(10000000 + branch.Branches.Count + 1);
        }

        /// <summary>
        /// Serializes the device as attributes that the XML constructor can read back. DeviceId and
        /// Version are written as two-digit hex (5 gives "05", 16 gives "10") to match
        /// InitHexProperty. Name is taken from the owner's header.
        /// </summary>
        public override System.Collections.IEnumerable FetchProperties()
        {
            List<XAttribute> xmlArray = new List<XAttribute>();
            xmlArray.Add(new XAttribute("DeviceId", deviceId.ToString(deviceIdFormat)));
            xmlArray.Add(new XAttribute("Name", Owner.Header));
            xmlArray.Add(new XAttribute("PrimaryAddress", primaryAddress));
            xmlArray.Add(new XAttribute("IdNumber", idNumber));
            xmlArray.Add(new XAttribute("Version", version.ToString("X2")));
            // Medium
            HexStringPair pair = (HexStringPair)medium;
            // The stored medium string is converted back to a HexStringPair, and only its Hex part
            // is written. The other list settings below use the same conversion.
            xmlArray.Add(new XAttribute("Medium", pair.Hex));
            // AccessNumber is always written as "00", whatever the field holds.
            xmlArray.Add(new XAttribute("AccessNumber", "00"));
            xmlArray.Add(new XAttribute("Status", status.ToString("X2")));
            xmlArray.Add(new XAttribute("Signature", signature.ToString("X2")));
            xmlArray.Add(new XAttribute("TelegramVar", telegramVar.ToString("X2")));
            // Only the first letter of the Parity name is kept, for example None gives "N" and
            // Even gives "E". The five Parity names all start with different letters, so
            // CharToParity can recover the value.
            xmlArray.Add(new XAttribute("ComSettings", comSettings.ToString().Substring(0, 1)));
            xmlArray.Add(new XAttribute("SlaveAddress", slaveAddress));
            // InitFunction
            pair = (HexStringPair)initFunction;
            xmlArray.Add(new XAttribute("InitFunction", pair.Hex));
            xmlArray.Add(new XAttribute("InitRegister", initRegister));
            // Base
            pair = (HexStringPair)theBase;
            xmlArray.Add(new XAttribute("Base", pair.Hex));
            // FloatMode
            pair = (HexStringPair)floatMode;
            xmlArray.Add(new XAttribute("FloatMode", pair.Hex));
            // IntReverse
            pair = (HexStringPair)intReverse;
            xmlArray.Add(new XAttribute("IntReverse", pair.Hex));

            return xmlArray.ToArray();
        }

        /// <summary>
        /// Each telegram recomputes its length before it is added. Two telegrams holding one 4-byte
        /// and one 6-byte object give (4+21)+(6+21) = 52. Every branch of the owner is cast to
        /// TelegramNode.
        /// </summary>
        private void CalculateTelegramsLength()
        {
            int telegramsLength = 0;
            DeviceNode device = Owner as DeviceNode;
            foreach (TelegramNode telegram in device.Branches)
            {
                TelegramProperties telegramProperties = telegram.Properties as TelegramProperties;
                telegramProperties.CalculateLength();
                telegramsLength += telegramProperties.Length;
            }
            this.Length = telegramsLength;
        }

        #endregion Implemented Abstract Methods

        /// <summary>
        /// Joins id number, a fixed "4129" segment, the version in two-digit hex and the medium's
        /// Hex with dots. For example, id "00000012", version 16 and a medium whose Hex is 0E give
        /// "00000012.4129.10.0E".
        /// </summary>
        private void UpdateSecondaryAddress()
        {
            string localId = idNumber;
            string localVersion = version.ToString("X2");
            HexStringPair pair = (HexStringPair)medium;
            string localMedium = pair.Hex;
            secondaryAddress = string.Format("{0}.{1}.{2}.{3}",
                localId, "4129", localVersion, localMedium);
        }

        #endregion Methods

        #region Properties

        /// <summary>
        /// This name will be reconized as the header for the treeview.
        /// </summary>
        [PropertyOrder(0)]
        public string Name
        {
            get { return name; }
            // The owner's header is updated only when the name changes, which keeps the node's
            // display text in step with this property.
            set
            {
                if (name != value)
                {
                    name = value;
                    Owner.Header = name;
                }
            }
        }

        [PropertyOrder(1)]
        [ReadOnly(true)]
        public int Length
        {
            // Recomputed on every read by walking all telegrams and their objects, so it is never
            // stale but costs a full walk.
            get
            {
                CalculateTelegramsLength();
                return length;
            }
            private set { this.length = value; }
        }

        /// <summary>
        /// The identification number for the device node in this bus branch.
        /// </summary>
        [Browsable(false)]
        [PropertyOrder(2)]
        public ushort DeviceId
        {
            get { return deviceId; }
            set
            {
                // Values that Functions.WithinLimits rejects for 0 to 31 are dropped without an
                // error. The same pattern is used by PrimaryAddress, Version and SlaveAddress.
                if (Functions.WithinLimits(value, 0, 31))
                    deviceId = value;
            }
        }

        /// <summary>
        /// Primary address field shall contain network address of slave used for communicate with
        /// this device (Range: 0-250).
        /// </summary>
        [PropertyOrder(3)]
        public ushort PrimaryAddress
        {
            get { return primaryAddress; }
            set
            {
                if (Functions.WithinLimits(value, 0, 250))
                    primaryAddress = value;
            }
        }

        /// <summary>
        /// Identification number, will be reconized as four first byte AKA DD in 'secondary_address'
        /// </summary>
        [PropertyOrder(4)]
        public string IdNumber
        {
            get { return idNumber; }
            // Non-numeric or negative text fails uint.TryParse and is ignored. An accepted value
            // is stored zero-padded to eight digits, so "42" becomes "00000042", and then the
            // secondary address is rebuilt.
            set
            {
                uint result = 0;
                if (uint.TryParse(value, out result))
                    if (Functions.WithinLimits(result, 0, 99999999))
                    {
                        idNumber = result.ToString("D8");
                        UpdateSecondaryAddress();
                    }
            }
        }

        [PropertyOrder(5)]
        public string Manufacturer
        {
            get { return manufacturer; }
        }

        [PropertyOrder(6)]
        public ushort Version
        {
            get { return version; }
            set
            {
                // An accepted version also refreshes the secondary address, which shows it in hex.
                if (Functions.WithinLimits(value, 16, 31))
                {
                    version = value;
                    UpdateSecondaryAddress();
                }
            }
        }

        [PropertyOrder(7)]
        [TypeConverter(typeof(MediumListConverter))]
        public string Medium
        {
            get { return this.medium; }
            set
            {
                // Taken without validation. The value must convert to a HexStringPair, because
                // UpdateSecondaryAddress casts it straight away.
                medium = value;
                UpdateSecondaryAddress();
            }
        }

        [PropertyOrder(8)]
        public string SecondaryAddress//idNumber.manufacturer.version.medium
        {
            get { return secondaryAddress; }
        }

        [Browsable(false)]
        [PropertyOrder(9)]
        public byte AccessNumber
        {
            get { return accessNumber; }
        }

        [Browsable(false)]
        [PropertyOrder(10)]
        public byte Status
        {
            get { return status; }
        }

        [Browsable(false)]
        [PropertyOrder(11)]
        public ushort Signature
        {
            get { return signature; }
        }

        [Browsable(false)]
        [PropertyOrder(12)]
        public byte TelegramVar
        {
            get { return telegramVar; }
            set { telegramVar = value; }
        }

        [PropertyOrder(13)]
        public ushort SlaveAddress
        {
            get { return slaveAddress; }
            set
            {
                if (Functions.WithinLimits(value, 1, 247))
                    slaveAddress = value;
            }
        }

        [PropertyOrder(14)]
        public Parity ComSettings
        {
            get { return comSettings; }
            set { comSettings = value; }
        }

        [PropertyOrder(15)]
        [TypeConverter(typeof(ModbusInitFunctionsListConverter))]
        public string InitFunction
        {
            get { return initFunction; }
            set { initFunction = value; }
        }

        [PropertyOrder(16)]
        public uint InitRegister
        {
            get { return initRegister; }
            // The allowed range depends on the current protocol: 0 to 65535 for JBus, 1 to 65536
            // for Modbus. For example, 0 is rejected under Modbus. Protocol follows Base, so Base
            // should be set before InitRegister.
            set
            {
                if (Protocol == Protocol.JBus && Functions.WithinLimits(value, 0, 65535))
                    initRegister = value;
                else if (Protocol == Protocol.Modbus && Functions.WithinLimits(value, 1, 65536))
                    initRegister = value;
            }
        }

        [Browsable(false)]
        public Protocol Protocol
        {
            get { return protocol; }
        }

        [PropertyOrder(18)]
        [TypeConverter(typeof(BaseListConverter))]
        public string Base
        {
            get { return theBase; }
            set
            {
                // Only a real change re-derives protocol. Text equal to the first bases entry's
                // string means JBus, and any other text means Modbus.
                if (theBase != value)
                {
                    theBase = value;
                    protocol = (theBase == jBus) ? Protocol.JBus : Protocol.Modbus;
                }
            }
        }

        [PropertyOrder(19)]
        [TypeConverter(typeof(FloatModeListConverter))]
        public string FloatMode
        {
            get { return floatMode; }
            set { floatMode = value; }
        }

        [PropertyOrder(20)]
        [TypeConverter(typeof(IntReverseListConverter))]
        public string IntReverse
        {
            get { return intReverse; }
            set { intReverse = value; }
        }

        /// <summary>
        /// Static, so it is shared by every device. Unlike the other tables it has no initializer
        /// and starts null, so medium lookups depend on whatever is assigned here.
        /// </summary>
        public static HexStringPair[] Mediums
        {
            get { return mediums; }
            set { mediums = value; }
        }

        public static HexStringPair[] InitFunctions
        {
            get { return initFunctions; }
        }

        public static HexStringPair[] Offsets
        {
            get { return bases; }
        }

        public static HexStringPair[] FloatModes
        {
            get { return floatModes; }
        }

        public static HexStringPair[] IntReverses
        {
            get { return intReverses; }
        }

        #endregion Properties

        #region Data Members

        private const string manufacturer = "PII";
        private static HexStringPair[] mediums;
        private static HexStringPair[] initFunctions = {
                                                           new HexStringPair("3", "Read holding register"),
                                                           new HexStringPair("4", "Read input register")
                                                       };

        private static HexStringPair[] bases = {
                                                   new HexStringPair("0", "Protocol"),
                                                   new HexStringPair("1", "PLC")
                                               };

        private static HexStringPair[] floatModes = {
                                                        new HexStringPair("0", "ABCD"),
                                                        new HexStringPair("1", "DCBA"),
                                                        new HexStringPair("2", "CDAB"),
                                                        new HexStringPair("3", "BADC")
                                                    };

        private static HexStringPair[] intReverses = {
                                                        new HexStringPair("0", "ABCD"),
                                                        new HexStringPair("1", "DCBA"),
                                                        new HexStringPair("2", "CDAB"),
                                                        new HexStringPair("3", "BADC")
                                                    };

        private ushort deviceId;
        private string name;
        private int length;
        private ushort primaryAddress;
        private string idNumber;
        private ushort version;
        private string medium;
        private string secondaryAddress;
        private byte accessNumber;
        private byte status;
        private ushort signature;
        private byte telegramVar;
        private Parity comSettings;
        private ushort slaveAddress;
        private string initFunction;
        private uint initRegister;
        private Protocol protocol;
        private string theBase;
        private string floatMode;
        private string intReverse;

        HexStringPair defaultMedium = new HexStringPair("0E", "Bus/System");
        HexStringPair defaultInitFunction = new HexStringPair("3", "Read holding register");
        HexStringPair defaultBase = new HexStringPair("0", "Protocol");
        HexStringPair defaultFloatMode = new HexStringPair("0", "ABCD");
        HexStringPair defaultIntReverse = new HexStringPair("0", "ABCD");
        // Static strings
        static string jBus = bases[0].ToString();
        /// <summary>
        /// jBus and modbus are built from bases. Static initializers run in the order they appear
        /// in the source, so bases must stay declared above them.
        /// </summary>
        static string modbus = bases[1].ToString();
        private const string deviceIdFormat = "X2";

        #endregion Data Members
    }

    /// <summary>
    /// Telegram counterpart of DeviceProperties. Its Length is a cached value that changes only
    /// when CalculateLength runs; DeviceProperties.CalculateTelegramsLength calls it before
    /// reading.
    /// </summary>
    public class TelegramProperties : BaseProperties
    {
        #region Constructors

        public TelegramProperties() { }

        public TelegramProperties(BaseNode owner)
            : base(owner)
        {
        }

        public TelegramProperties(XElement xml, BaseNode owner)
            : base(xml, owner) { }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Sums the Length of every ObjectNode under the owner and adds the fixed header. A
        /// telegram with no objects comes to 21.
        /// </summary>
        public void CalculateLength()
        {
            TelegramNode telegram = Owner as TelegramNode;
            int lengthOfTelegram = 0;
            foreach (ObjectNode o in telegram.Branches)
            {
                ObjectProperties objectProperties = o.Properties as ObjectProperties;
                lengthOfTelegram += objectProperties.Length;
            }
            // tel-header: 21 byte
            this.length = lengthOfTelegram + 21;
        }

        #endregion Methods

        #region Properties

        [Browsable(false)]
        public int Length
        {
            get { return length; }
        }

        #endregion Properties

        #region Data Members

        private int length;

        #endregion Data Members
    }
}
