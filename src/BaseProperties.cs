using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace FenneRa
{
    /// <summary>
    /// Base of the properties of a node. Hands out its properties as LocalizedPropertyDescriptor,
    /// so that they show with the texts of the current language.
    /// </summary>
    public abstract class BaseProperties : ICustomTypeDescriptor
    {
        #region Private members

        private BaseNode owner;
        private XElement xml;

        #endregion

        #region Constructors

        /// <summary>
        /// Leaves owner and xml null. The try-based readers then fall back to their defaults.
        /// </summary>
        public BaseProperties() { }

        /// <summary>
        /// Constructor for the properties of a new node.
        /// </summary>
        /// <param name="owner">Node owning the properties.</param>
        public BaseProperties(BaseNode owner)
        {
            this.owner = owner;
        }

        /// <summary>
        /// Constructor for the properties of a node loaded from XML.
        /// </summary>
        /// <param name="xml">XML element holding the properties as attributes.</param>
        /// <param name="owner">Node owning the properties.</param>
        public BaseProperties(XElement xml, BaseNode owner)
        {
            this.xml = xml;
            this.owner = owner;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Sets the default values of a new node.
        /// </summary>
        public virtual void DefaultValues() { }

        /// <summary>
        /// The properties as XML attributes, for saving.
        /// </summary>
        public virtual IEnumerable FetchProperties()
        {
            return new XAttribute[0];
        }

        /// <summary>
        /// Reads the named XML attribute, or gives the default where it is missing or unreadable.
        /// </summary>
        protected T InitProperty<T>(string attribute, T defaultValue)
        {
            try
            {
                // A missing attribute makes .Value throw, which is caught and gives the default.
                // Parsing is culture-invariant, so "1.5" reads the same under any UI language.
                return (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromInvariantString(XML.Attribute(attribute).Value);
            }
            catch
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Reads the named XML attribute as a hex number.
        /// </summary>
        protected T InitHexProperty<T>(string attribute, T defaultValue)
        {
            try
            {
                // The text is plain hex without a "0x" prefix, so "1A" gives 26. Too big for T,
                // like "100" into a byte (256), throws OverflowException and gives the default.
                ulong value = ulong.Parse(XML.Attribute(attribute).Value, NumberStyles.HexNumber);
                return (T)Convert.ChangeType(value, typeof(T));
            }
            catch
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Reads the named XML attribute as the hex number of an enum value.
        /// </summary>
        protected T InitHexToEnumProperty<T>(string attribute, T defaultValue) where T : struct
        {
            try
            {
                object value = Enum.ToObject(typeof(T), int.Parse(XML.Attribute(attribute).Value, NumberStyles.HexNumber));
                // A number that is no member of T, including an undefined flag combination, gives
                // the default rather than an unnamed value.
                return Enum.IsDefined(typeof(T), value) ? (T)value : defaultValue;
            }
            catch
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Reads the named XML attribute as the name of an enum value.
        /// </summary>
        protected T InitStringToEnumProperty<T>(string attribute, T defaultValue) where T : struct
        {
            XAttribute xAttribute = XML.Attribute(attribute);
            T value;
            // Enum.TryParse is case-sensitive here and also accepts numbers. IsDefined then
            // rejects numbers and combinations that name no member.
            if (xAttribute != null && Enum.TryParse<T>(xAttribute.Value, out value) && Enum.IsDefined(typeof(T), value))
                return value;
            return defaultValue;
        }

        /// <summary>
        /// The HexStringPair of the array whose hex equals the value, else the default.
        /// </summary>
        protected T LookUpValue<T>(int value, object[] array, T defaultValue)
        {
            // Every element must be a HexStringPair with valid hex, or the cast or the parse
            // throws. Neither exception is caught. The first match wins.
            foreach (HexStringPair pair in array)
            {
                if (int.Parse(pair.Hex, NumberStyles.HexNumber) == value)
                    return (T)(object)pair;
            }
            return defaultValue;
        }

        /// <summary>
        /// Generates a name from the owner's header and a number that no sibling uses.
        /// </summary>
        protected string AutomaticGenerateName()
        {
            // The owner must already hang under a BranchNode. Otherwise parent is null and the
            // next line throws.
            BranchNode parent = Owner.Parent as BranchNode;
            // Starts at the sibling count plus one and counts up past any name in use. With header
            // "Device", 2 siblings and "Device 3" taken, this gives "Device 4".
            int number = parent.Branches.Count + 1;
            while (parent.Branches.Any(b => b.Header == string.Format("{0} {1}", Owner.Header, number)))
                number++;
            return string.Format("{0} {1}", Owner.Header, number);
        }

        private PropertyDescriptorCollection Localize(PropertyDescriptorCollection properties)
        {
            List<PropertyDescriptor> localized = new List<PropertyDescriptor>();
            foreach (PropertyDescriptor property in properties)
                localized.Add(new LocalizedPropertyDescriptor(property));
            return new PropertyDescriptorCollection(localized.ToArray());
        }

        #endregion

        #region Properties

        /// <summary>
        /// Hidden from the property grid, like XML below.
        /// </summary>
        [Browsable(false)]
        public BaseNode Owner
        {
            get { return owner; }
        }

        [Browsable(false)]
        public XElement XML
        {
            get { return xml; }
        }

        #endregion

        #region ICustomTypeDescriptor

        /// <summary>
        /// Passing true skips the custom descriptor, so these calls don't come back into this class
        /// and recurse without end.
        /// </summary>
        public AttributeCollection GetAttributes() { return TypeDescriptor.GetAttributes(this, true); }
        public string GetClassName() { return TypeDescriptor.GetClassName(this, true); }
        public string GetComponentName() { return TypeDescriptor.GetComponentName(this, true); }
        public TypeConverter GetConverter() { return TypeDescriptor.GetConverter(this, true); }
        public EventDescriptor GetDefaultEvent() { return TypeDescriptor.GetDefaultEvent(this, true); }
        public PropertyDescriptor GetDefaultProperty() { return TypeDescriptor.GetDefaultProperty(this, true); }
        public object GetEditor(Type editorBaseType) { return TypeDescriptor.GetEditor(this, editorBaseType, true); }
        public EventDescriptorCollection GetEvents() { return TypeDescriptor.GetEvents(this, true); }
        public EventDescriptorCollection GetEvents(Attribute[] attributes) { return TypeDescriptor.GetEvents(this, attributes, true); }
        /// <summary>
        /// Only the property list is wrapped. Attributes, events and the rest come back as
        /// TypeDescriptor gives them.
        /// </summary>
        public PropertyDescriptorCollection GetProperties() { return Localize(TypeDescriptor.GetProperties(this, true)); }
        public PropertyDescriptorCollection GetProperties(Attribute[] attributes) { return Localize(TypeDescriptor.GetProperties(this, attributes, true)); }
        public object GetPropertyOwner(PropertyDescriptor pd) { return this; }

        #endregion
    }
}
