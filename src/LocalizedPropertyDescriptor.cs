/*
 * Wraps an existing PropertyDescriptor so that display name, description and category come from
 * localized text, while value and type access go to the wrapped descriptor. Each text lookup takes
 * the property Name, optionally with "Description" or "Category" appended. It reads an integer
 * index from a resource table chosen by the component type, then hands that index to
 * ResourceLanguageHandler.getValue. SetValue passes HexStringPair values on in their string form.
 */
using System;
using System.ComponentModel;
using System.Text;
using Velnoza.Wpf.Localization;
using FenneRa.PropertyContainers.Misc;
using System.Resources;

namespace FenneRa
{
    public class LocalizedPropertyDescriptor : PropertyDescriptor
    {
        #region Private properties

        /// <summary>
        /// Wrapped descriptor. Every value, type, reset and read-only query is forwarded to it;
        /// only the three text properties are replaced.
        /// </summary>
        private PropertyDescriptor propertyDescriptor;

        #endregion

        #region Constructor

        public LocalizedPropertyDescriptor(PropertyDescriptor propertyDescriptor): base(propertyDescriptor)
        {
            this.propertyDescriptor = propertyDescriptor;
        }

        #endregion

        #region Public properties

        public override string DisplayName
        {
            get
            {
                return GetLocalizationText(Name);
            }
        }

        public override string Description
        {
            get
            {
                // Example: a property named Length looks up the resource key "LengthDescription".
                string lookUpText = Name + "Description";
                return GetLocalizationText(lookUpText);
            }
        }

        public override string Category
        {
            get
            {
                string lookUpText = Name + "Category";
                return GetLocalizationText(lookUpText);
            }
        }

        #endregion

        #region Private methods

        private string GetLocalizationText(string lookUpText)
        {
            ResourceManager rm = GetLocalizationTable(ComponentType);
            // The resource entry must hold an integer. A missing key makes GetString return null,
            // and a null or non-numeric entry makes int.Parse throw, so each wrapped property
            // needs Name, NameDescription and NameCategory entries.
            return ResourceLanguageHandler.getValue(int.Parse(rm.GetString(lookUpText)));
        }

        private ResourceManager GetLocalizationTable(Type type)
        {
            // A new instance is created on every lookup only to test its type, so ComponentType
            // needs a public parameterless constructor. Any type other than the three listed
            // raises ArgumentException.
            object obj = Activator.CreateInstance(type);

            if (obj is DeviceProperties)
            {
                return IndicesDeviceProperties.ResourceManager;
            }
            else if (obj is TelegramProperties)
            {
                return IndicesTelegramProperties.ResourceManager;
            }
            else if (obj is ObjectProperties)
            {
                return IndicesObjectProperties.ResourceManager;
            }
            else
            {
                throw new ArgumentException("Unknown type to look up localization text");
            }
        }

        #endregion

        #region Property Descriptor inherited methods

        public override bool CanResetValue(object component)
        {
            return propertyDescriptor.CanResetValue(component);
        }

        public override Type ComponentType
        {
            get { return propertyDescriptor.ComponentType; }
        }

        public override object GetValue(object component)
        {
            return propertyDescriptor.GetValue(component);
        }

        public override bool IsReadOnly
        {
            get { return propertyDescriptor.IsReadOnly; }
        }

        public override Type PropertyType
        {
            get { return propertyDescriptor.PropertyType; }
        }

        public override void ResetValue(object component)
        {
            propertyDescriptor.ResetValue(component);
        }

        public override void SetValue(object component, object value)
        {
            // A HexStringPair reaches the wrapped property as the result of its ToString, not as
            // the pair itself.
            if (value is HexStringPair)
            {
                propertyDescriptor.SetValue(component, value.ToString());
            }
            else
            {
                propertyDescriptor.SetValue(component, value);
            }
        }

        public override bool ShouldSerializeValue(object component)
        {
            return propertyDescriptor.ShouldSerializeValue(component);
        }

        #endregion
    }
}
