/*
 * Models a telegram in the node tree: a BranchNode holding TelegramProperties and ObjectNode
 * children. A new telegram gets default property values. One loaded from XML reads its properties
 * from the element and turns each child element into an ObjectNode. Validation reports a Length
 * above 261 as an error and adds whatever Functions.CheckForDuplication returns for RegisterRead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Imaging;
using System.Xml.Linq;
using Velnoza.Wpf.Localization;

namespace FenneRa
{
    /// <summary>
    /// Class defines Telegram node
    /// Inherits from BranchNode
    /// </summary>
    public class TelegramNode : BranchNode
    {
        #region Constructor

        /// <summary>
        /// Constructor using no information to define Telegram node
        /// </summary>
        /// <param name="parent">Parent node for Telegram node.</param>
        public TelegramNode(BaseNode parent)
            : base
            (
                ResourceLanguageHandler.getValue(2002),
                new BitmapImage(new Uri("pack://application:,,,/FenneRa;component/Images/Telegram.png")),
                parent
            )
        {
            Properties = new TelegramProperties(this);
            // Defaults are applied only here; the XML constructor takes its values from the
            // element instead.
            Properties.DefaultValues();
        }

        /// <summary>
        /// Constructor using defining XML element.
        /// </summary>
        /// <param name="xml">Defining XML element for Telegram node.</param>
        /// <param name="parent">Parent node for Telegram node.</param>
        public TelegramNode(XElement xml, BaseNode parent)
            : base
            (
                ResourceLanguageHandler.getValue(2002),
                new BitmapImage(new Uri("pack://application:,,,/FenneRa;component/Images/Telegram.png")),
                parent
            )
        {
            Properties = new TelegramProperties(xml, this);

            // Every child element becomes an ObjectNode, whatever its name.
            foreach (var obXML in xml.Elements())
            {
                Branches.Add(new ObjectNode(obXML, this));
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Only one parent level is included. Example: a parent headed "Dev1" and this header "T"
        /// give "Dev1.T".
        /// </summary>
        public override string GetFullHeader()
        { return (string.Format("{0}.{1}", Parent.Header, Header));}
        
        public override bool AllowNewNode()
        {
            TelegramProperties properties = (base.Properties as TelegramProperties);
            // Adding stops once Length reaches 261, while InvalidLength reports only lengths above
            // 261. A length of exactly 261 therefore blocks new children yet passes validation.
            return (properties.Length < 261);
        }

        public override InvalidProperty[] InvalidProperties()
        {
            List<InvalidProperty> invalidProperties = new List<InvalidProperty>();

            InvalidLength(ref invalidProperties);

            invalidProperties.AddRange(Functions.CheckForDuplication<uint>(
                "RegisterRead",
                this,
                ResourceLanguageHandler.getValue(2605)));

            return invalidProperties.ToArray();
        }

        #endregion

        #region Invalid properties -methods

        private void InvalidLength(ref List<InvalidProperty> invalidProperties)
        {
            // The cast assumes Properties is always a TelegramProperties, which both constructors
            // set.
            TelegramProperties tProperties = (base.Properties as TelegramProperties);

            if (tProperties.Length > 261)
            {
                InvalidProperty invalid = new ErroredProperty(tProperties, "Length", ResourceLanguageHandler.getValue(2607));
                
                invalidProperties.Add(invalid);
            }
        }

        #endregion
    }
}
