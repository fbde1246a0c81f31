/*
 * Represents a property check that failed at Error severity. Both constructors forward their
 * arguments to InvalidProperty with InvalidType.Error. ToString joins the branch's full header,
 * the property display name, the value and the message.
 */
using System;
using System.ComponentModel;
using System.Windows;

namespace FenneRa
{
    public class ErroredProperty : InvalidProperty
    {
        public ErroredProperty(BranchNode branch, PropertyDescriptor property, Object value, string message):
            base(branch, property, value, message, InvalidType.Error){}

        public ErroredProperty(BaseProperties properties, string propertyName, string errorText):
            base(properties, propertyName, errorText, InvalidType.Error){}

        public override string ToString()
        {
            string branchHeader = Branch.GetFullHeader();

            return string.Format("Error: {0}.{1} = {2}. {3}", branchHeader, Property.DisplayName, Value.ToString(), Message);
        }
    }
}
