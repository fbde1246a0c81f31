/*
 * Holds the editable settings of one object node, combining M-Bus record fields (DIB parts, VIB,
 * data type) with Modbus register settings. Values come from XML attributes in the loading
 * constructor or from DefaultValues, and FetchProperties writes them back in the formats the
 * loader reads. Device id and register limits come from the DeviceNode two levels above the owner,
 * and each setter that changes the DIB, VIB or data type recalculates Length.
 */
using System;
using System.ComponentModel;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Linq;
using Velnoza.Wpf.Localization;


namespace FenneRa
{
	[TypeConverter(typeof(PropertySorter))]
	public class ObjectProperties : BaseProperties
	{
		#region Send columns
		private byte objectId;
		private ushort deviceId;
		private string name; // Send Header
		
		private byte telegramNr;
		private VIB vibSelection;
		private string vif;
		private string vifFB;
		private string vifFD;
		private ushort subUnit;
		private uint tariff;
		private ulong storage;
		private DifFunction function;
		
		// Last column
		private MBusDataTypes mbusDT;
		
		// Modbus
		private string modbusFunction;
		private uint registerRead;
		private uint registerWrite;
		private ModbusDataTypes modbusDT;
		private float ratio;
		private float bias;
		#endregion Send columns
		
		
		private HexStringPair defaultVIF = new HexStringPair("00", "Energy (Wh*0.001)");
		private HexStringPair defaultVIF_FB = new HexStringPair("00", "Energy (MWh*0.1)");
		private HexStringPair defaultVIF_FD = new HexStringPair("00", "Credit (currency*0.001)");
		
		/// <summary>
		/// Shared by all instances and set only through VIFs, VifFBs and VifFDs; LoadVIB looks
		/// saved codes up in them.
		/// </summary>
		static private HexStringPair[] vifs;
		static private HexStringPair[] vifFBs;
		static private HexStringPair[] vifFDs;
		
		private int length = 0;
		
		static private HexStringPair[] modbusFunctions;
		private HexStringPair defaultModbusFunction = new HexStringPair("3", "Read holding register");
		/// <summary>
		/// The two selectable functions are fixed here; the ModbusFunctions property has no setter.
		/// </summary>
		static ObjectProperties()
		{
			// Default
			modbusFunctions  = new HexStringPair[2];
			modbusFunctions[0] = new HexStringPair("3", "Read holding register");
			modbusFunctions[1] = new HexStringPair("4", "Read input register");
		}
		
		
#region Constructors
		public ObjectProperties():base() {}
				
		public ObjectProperties(BaseNode owner) : base(owner)
		{
			CalculateObjectLength();
		}
		
		public ObjectProperties(XElement xml, BaseNode owner) : base(xml, owner) 
		{
			// ObjectId
			objectId = InitProperty<byte>("ObjectId", 0);
			// The device id is always taken from the owning DeviceNode, so the DeviceId attribute
			// written on save is not read back.
			this.deviceId = FetchDeviceID();
			
			// Name
			Name = InitProperty<string>("Name", owner.Header);
			
			// TelegramNr
			this.telegramNr = InitProperty<byte>("TelegramNr", 1);
			
			// VIB
			LoadVIB();
			
			// SubUnit
			subUnit = InitProperty<ushort>("SubUnit", 0);
			
			// Tariff
			this.tariff = InitProperty<uint>("Tariff", 0);
			
			// Storage
			this.storage = InitProperty<ulong>("Storage", 0);
			
			// Function
			function = InitHexToEnumProperty<DifFunction>("Function", DifFunction.Inst);
			
			// MBusDT
			this.mbusDT = InitHexToEnumProperty<MBusDataTypes>("MBusDT", MBusDataTypes.INT16);
			
			// ModbusFunction
			modbusFunction = LoadModbusFunction();

			// RegisterRead
			registerRead = InitProperty<uint>("RegisterRead", 0);
			
			// RegisterWrite
			registerWrite = InitProperty<uint>("RegisterWrite", 0);
			
			// ModbusDT
			this.modbusDT = InitStringToEnumProperty<ModbusDataTypes>("ModbusDT", ModbusDataTypes.INT16);
			
			// Ratio
			ratio = InitProperty<float>("Ratio", 0);
			
			// Bias
			bias = InitProperty<float>("Bias", 0);
			
			// Runs last because the length depends on function, mbusDT, storage, tariff, subUnit
			// and the VIB kind loaded above; here mbusDT comes from its own attribute rather than
			// from ModbusDT.
			CalculateObjectLength();
		}
		#endregion Constructors
		
		
#region ObjectId
		/// <summary>
		/// Returns one more than the highest ObjectId among the ObjectNodes under the owner's
		/// parent TelegramNode, or 1 if none has an id above 0; e.g. ids 1 and 3 give 4.
		/// </summary>
		private byte FetchObjectId()
		{
			int newObjectID = 1;
			int nodeID;
			TelegramNode parent = (Owner.Parent as TelegramNode);
			// Foreach Object on parent branch
			foreach(ObjectNode node in parent.Branches)
			{
				// Fetch Object Node ID
				nodeID = node.ObjectId;
				
				// Take the id after the highest used one
				if(nodeID >= newObjectID)
				{
					newObjectID = nodeID + 1;
				}
				
			}
			
			return (byte)newObjectID;
		}
#endregion ObjectId
		
#region DeviceId
		private ushort FetchDeviceID()
		{
			DeviceNode deviceNode = Owner.Parent.Parent as DeviceNode;
			
			// Fetch properties
			DeviceProperties p = (deviceNode.Properties as DeviceProperties);
			
			return p.DeviceId;
		}
#endregion DeviceId
		
		/// <summary>
		/// Sets a default name and value to all parameters on the object-node.</summary>
		public override void DefaultValues() 
		{
			// Name goes through its property so the owner's header follows; Length is recomputed
			// last from the defaults set here.
			this.objectId = FetchObjectId();
			this.deviceId = FetchDeviceID();
			Name = AutomaticGenerateName();
			this.telegramNr = 1;
			DefaultVIB();
			
			subUnit = 0;
			tariff = 0;
			storage = 0;
			function = DifFunction.Inst;
			mbusDT = MBusDataTypes.INT16;
			
			modbusFunction = defaultModbusFunction.ToString();
			DefaultRegister();
			modbusDT = ModbusDataTypes.INT16;
			ratio = 0;
			bias = 0;
			
			CalculateObjectLength();
		}
		
#region VIB
		private void LoadVIB()
		{
            // Defaults are set first so that a missing or unparsable Vib attribute, whose
            // exception is swallowed below, still leaves a valid selection.
            DefaultVIB();
			// Try to load correct VIB
			try
			{
				// Jump to correct VIB-list
				XAttribute vib = XML.Attribute("Vib");
				
				// Two byte vif
				if (vib.Value.Contains("FB")) 
				{
					// The selection is set before assigning VIF because the VIF setter stores into
					// the field the current selection picks.
					vibSelection = VIB.VIF_FB;
					// Replace writes the stripped code back into the XML attribute; e.g. "FB05"
					// becomes "05", parsed as 5 and looked up in vifFBs.
					vib.Value = vib.Value.Replace("FB", "");
					VIF = LookUpVIB(vib, vifFBs).ToString();
				}	
				else if (vib.Value.Contains("FD")) 
				{
					vibSelection = VIB.VIF_FD;
					vib.Value = vib.Value.Replace("FD", "");
					VIF = LookUpVIB(vib, vifFDs).ToString();
				}	
				else // Normal one-byte vif
				{
					vibSelection = VIB.VIF;
					VIF = LookUpVIB(vib, vifs).ToString();
				}
				
			}
			catch{}
		}
		
		/// <summary>
		/// Parses the code as hex and passes defaultVIF to LookUpValue as the fallback; a parse
		/// error also yields defaultVIF.
		/// </summary>
		private HexStringPair LookUpVIB(XAttribute vib, object[] array)
		{
			try
			{
				int integer = int.Parse(vib.Value, System.Globalization.NumberStyles.HexNumber);
				// Find vib-index
				return LookUpValue<HexStringPair>(integer, array, defaultVIF);
			}
			catch
			{
				return defaultVIF;
			}
		}
#endregion VIB
		
#region ModbusFunction
		/// <summary>
		/// Matches the attribute value against each function's Hex code, e.g. "4" selects "Read
		/// input register"; an unmatched value keeps the default "3" function string.
		/// </summary>
		private string LoadModbusFunction()
		{
			XAttribute function = XML.Attribute("ModbusFunction");
			
			string returnStr = defaultModbusFunction.ToString();
			
			// Loop funtions
			foreach (HexStringPair pair in modbusFunctions)
			{
				if (pair.Hex == function.Value) 
				{
					returnStr = pair.ToString();
					break;
				}
			}
			
			return returnStr;
		}
#endregion
		
#region Defaults
		/// <summary>
		/// Resets all three VIF strings, not just the active one, so switching VIB later shows
		/// defaults.
		/// </summary>
		private void DefaultVIB()
		{
			vibSelection = VIB.VIF;
			vif = defaultVIF.ToString();
			vifFB = defaultVIF_FB.ToString();
			vifFD = defaultVIF_FD.ToString();
		}
		
		/// <summary>
		/// JBus registers start at 0 and every other protocol at 1, matching the lower bounds the
		/// register setters accept for JBus and Modbus.
		/// </summary>
		private void DefaultRegister()
		{
			DeviceNode deviceNode = Owner.Parent.Parent as DeviceNode;
			// Fetch properties
			DeviceProperties p = (deviceNode.Properties as DeviceProperties);
			if (p.Protocol == Protocol.JBus) 
			{
				registerRead = 0;
				registerWrite = 0;
			}
			else
			{
				registerRead = 1;
				registerWrite = 1;
			}
		}
#endregion

		// Fetch properties for SAVE
		public override IEnumerable FetchProperties()
		{
			// The formats pair with the loader: DeviceId, Function and MBusDT as two-digit hex,
			// ModbusDT as the enum name, ModbusFunction as its hex code, and the rest as plain
			// values.
			List<XAttribute> list = new List<XAttribute>();
			
			list.Add(new XAttribute("ObjectId", objectId));
			list.Add(new XAttribute("DeviceId", deviceId.ToString("X2")));
			list.Add(new XAttribute("Name", Owner.Header));
			
			list.Add(new XAttribute("TelegramNr", telegramNr));
			list.Add(FetchVIB());
			
			list.Add(new XAttribute("SubUnit", subUnit));
			list.Add(new XAttribute("Tariff", tariff));
			list.Add(new XAttribute("Storage", storage));
			
			list.Add(new XAttribute("Function", ((int)function).ToString("X2")));
			
			list.Add(new XAttribute("MBusDT", ((int)mbusDT).ToString("X2")));
			
			// The stored display string is converted back to a HexStringPair to get the code to
			// save.
			HexStringPair pair = (HexStringPair)ModbusFunction;
			list.Add(new XAttribute("ModbusFunction", pair.Hex));
			list.Add(new XAttribute("RegisterRead", registerRead));
			list.Add(new XAttribute("RegisterWrite", registerWrite));
			list.Add(new XAttribute("ModbusDT", modbusDT));
			list.Add(new XAttribute("Ratio", ratio));
			list.Add(new XAttribute("Bias", bias));
			
			return list.ToArray();
		}
		
#region VIB
		/// <summary>
		/// Inverse of LoadVIB: the one-byte kind saves the plain hex code, the others prefix "FB"
		/// or "FD", e.g. code "05" under VIF_FB saves "FB05". A failed conversion is rethrown
		/// naming the VIB kind.
		/// </summary>
		private XAttribute FetchVIB()
		{	
			XAttribute vibXML = new XAttribute("Vib", defaultVIF.Value);
			
			try
			{
				// Single VIB => Write just as a value
				if(vibSelection == VIB.VIF)
				{
					HexStringPair pair = (HexStringPair)VIF;
					vibXML.Value = pair.Hex;
				}
				else if(vibSelection == VIB.VIF_FB) // Two vif - FB
				{
					HexStringPair pair = (HexStringPair)VIF;
					vibXML.Value = "FB" + pair.Hex;
				}
				else if(vibSelection == VIB.VIF_FD) // Two vif - FD
				{
					HexStringPair pair = (HexStringPair)VIF;
					vibXML.Value = "FD" + pair.Hex;
				}
			}
			catch (Exception e)
			{
				throw new Exception("Invalid value of " + vibSelection.ToString(),e);
			}
			
			return vibXML;
		}
#endregion
		
#region Length
		// Calculate length of data (for EEPROM)
		private void CalculateObjectLength()
		{
			// Length of DIB
			int dibLength = Functions.DibLength(
				(byte)function, (byte)mbusDT,
				storage, tariff, subUnit);
			
			// Length of VIB
			int vibLength = (vibSelection == VIB.VIF) ? 1 : 2;
			
			// Length of data
			int dataLength = Functions.ObjectDataLength(mbusDT);
			
			// Sum of the record parts: e.g. if DibLength returns 2 and ObjectDataLength returns 4,
			// a VIF_FB object with its 2 VIB bytes gets 2+2+4 = 8.
			length = dibLength + vibLength + dataLength;			
		}
		
		#endregion
		
		
		#region Encapsulation
		
		[PropertyOrder(0)]
		public string Name
		{
			get{ return name;}
			set 
			{
				// Only a changed name is copied to Owner.Header.
				if(name != value)
				{
					name = value;
					Owner.Header = name;
				}
			}
		}
		
		[Browsable(false)]
		[PropertyOrder(1)]
		public ushort DeviceId
		{
			get{ return deviceId;}
			set {  deviceId = value;}
		}
		
		[ReadOnly(true)]
		[PropertyOrder(2)]
		public byte ObjectId
		{
			get{ return objectId;}
			set 
			{
				// Ids outside 0..100, as checked by Functions.WithinLimits, are dropped silently
				// and the old id stays.
				if(Functions.WithinLimits(value,0,100))
				{
					objectId = value;
				}
			}
		}
		
		[PropertyOrder(3)]
		[ReadOnly(true)]
		public int Length
		{
			get{ return length;}
		}
		
		[Browsable(false)]
		[PropertyOrder(4)]
		public byte TelegramNr
		{
			get{ return telegramNr;}
		}
		
		[PropertyOrder(5)]
		public VIB VIB
		{
			get{ return vibSelection;}
			set
			{
				// Only the selection changes; each kind keeps its own VIF string, so switching
				// back restores the earlier choice. Length changes because the VIB is 1 byte for
				// VIF and 2 otherwise.
				if(vibSelection != value)
				{
					vibSelection = value; // VIB-choice effects to VIF, VIF-FB and VIF-FD as one vIF stream
					CalculateObjectLength(); // Recalculate length
				}
			}
		}
		
		[PropertyOrder(6)]
		[TypeConverter(typeof(VIBLists))]
		public string VIF
		{
			get{
				// Reads and writes use the string of the active VIB kind; an unknown kind reads as
				// empty, and a write to it is dropped though Length is still recomputed.
				switch(vibSelection)
				{
					case VIB.VIF:
						return vif;
					case VIB.VIF_FB:
						return vifFB;
					case VIB.VIF_FD:
						return vifFD;
					default:
						return "";			
				}
			}
			set
			{
				switch(vibSelection)
				{
					case VIB.VIF:
						vif = value;
						break;
					case VIB.VIF_FB:
						vifFB = value;
						break;
					case VIB.VIF_FD:
						vifFD = value;					
						break;
				}
				CalculateObjectLength();
			}
		}
		
		[PropertyOrder(7)]
		public ushort SubUnit
		{
			get{ return subUnit;}
			set 
			{
				// Out-of-range values here and in Tariff and Storage are ignored, and Length is
				// not recomputed for them.
				if(Functions.WithinLimits(value, 0,1023))
				{
					subUnit = value;
					CalculateObjectLength();
				}
			}
		}
		
		[PropertyOrder(8)]
		public uint Tariff
		{
			get{ return tariff;}
			set 
			{
				if(Functions.WithinLimits(value, 0, 1048575))
				{
					tariff = value;
					CalculateObjectLength();
				}
			}
		}
		
		[PropertyOrder(9)]
		public ulong Storage
		{
			get{ return storage;}
			set 
			{
				if(Functions.WithinLimits(value, 0, 2199023255551))
				{
					storage = value;
					CalculateObjectLength();
				}
			}
		}

		[PropertyOrder(10)]
		public DifFunction Function
		{
			get{ return function;}
			set 
			{
				function = value;
				CalculateObjectLength();
			}
		}
		
		/// <summary>
		/// MBusDT changes only through ModbusDT, which maps it with Functions.ModbusToMBus.
		/// </summary>
		[PropertyOrder(11)]
		public MBusDataTypes MBusDT
		{
			get{ return mbusDT;}
			// no setter
		}

		
		[PropertyOrder(12)]
		[TypeConverter(typeof(ModbusFunctionsListConverter))]
		public string ModbusFunction
		{
			get{ return modbusFunction;}
			set{ modbusFunction = value;}
		}
		
		[PropertyOrder(13)]
		public uint RegisterRead
		{
			get{ return registerRead;}
			set 
			{
				// The accepted range depends on the device protocol: JBus allows 0..65535, Modbus
				// 1..65536, and any other protocol rejects every value; e.g. 0 under Modbus is
				// ignored.
				DeviceNode deviceNode = Owner.Parent.Parent as DeviceNode;
				
				// Fetch properties
				DeviceProperties p = (deviceNode.Properties as DeviceProperties);
				
				// JBUS
				if (p.Protocol == Protocol.JBus && Functions.WithinLimits(value, 0, 65535)) 
				{
					registerRead = value;
				} 
				else if(p.Protocol == Protocol.Modbus && Functions.WithinLimits(value, 1, 65536)) 
				{ // Modbus
					registerRead = value;
				}
			}
		}
		
		[PropertyOrder(14)]
		public uint RegisterWrite
		{
			get{ return registerWrite;}
			set 
			{
				// Same protocol-dependent range as RegisterRead.
				DeviceNode deviceNode = Owner.Parent.Parent as DeviceNode;
				
				// Fetch properties
				DeviceProperties p = (deviceNode.Properties as DeviceProperties);
				
				// JBUS
				if (p.Protocol == Protocol.JBus && Functions.WithinLimits(value, 0, 65535)) 
				{
					registerWrite = value;
				} 
				else if(p.Protocol == Protocol.Modbus && Functions.WithinLimits(value, 1, 65536)) 
				{ // Modbus
					registerWrite = value;
				}
			}
		}
		
		[PropertyOrder(15)]
		public ModbusDataTypes ModbusDT
		{
			get{ return modbusDT;}
			set
			{
				modbusDT = value;
				// Changing the Modbus type also sets the M-Bus type, which changes the data
				// length.
				mbusDT = Functions.ModbusToMBus(modbusDT);
				CalculateObjectLength();
			}
		}
		
		/// <summary>
		/// Ratio and Bias are hidden and read-only; they are only set from XML and written back on
		/// save.
		/// </summary>
		[Browsable(false)]
		[PropertyOrder(16)]
		public float Ratio
		{
			get{ return ratio;}
		}

		[Browsable(false)]
		[PropertyOrder(17)]
		public float Bias
		{
			get{ return bias;}
		}

		/// <summary>
		/// LoadVIB looks saved codes up in these lists, so they should be assigned before objects
		/// are loaded from XML.
		/// </summary>
		static public HexStringPair[] VIFs
		{
			get{ return vifs;}
			set{ vifs = value;}
		}
		
		static public HexStringPair[] VifFBs
		{
			get{ return vifFBs;}
			set{ vifFBs = value;}
		}
		
		static public HexStringPair[] VifFDs
		{
			get{ return vifFDs;}
			set{ vifFDs = value;}
		}
		
		static public HexStringPair[] ModbusFunctions
		{
			get{return modbusFunctions;}
		}
		
		#endregion
	}
}
