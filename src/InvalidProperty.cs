/*
 * Records one property value that failed a check: the branch node it belongs to, its
 * PropertyDescriptor, the value, a message and whether it is an error or a warning. Subclasses fix
 * the InvalidType; ToString renders a one-line report and TypeString a localized label.
 */
using System;
using System.ComponentModel;
using Velnoza.Wpf.Localization;


namespace FenneRa
{
	public abstract class InvalidProperty
	{
		private BranchNode branch;
		private PropertyDescriptor property;
		private string message;
		private string branchName;
		private InvalidType type;
		private object value;
		

		#region Constructors
		public InvalidProperty(BranchNode branch, PropertyDescriptor property, object value, string message, InvalidType type)
		{
			this.branch = branch;
			this.property = property;
			this.value = value;
			this.message = message;
			this.type = type;
			// The branch name is taken up to the enclosing ChannelNode here, but up to the
			// DeviceNode in the other constructor.
			this.branchName = branch.GetHeaderToParent(typeof(ChannelNode));
		}
		
		// Helper to use when making adding property directly
		public InvalidProperty(BaseProperties properties, string propertyName, string message, InvalidType type)
		{
			this.branch = (properties.Owner as BranchNode);
			// Find matches the name case-sensitively, and the value is read once, here, so later
			// edits to the properties object don't change it.
			this.property = TypeDescriptor.GetProperties(properties).Find(propertyName, false);
			this.value = property.GetValue(properties);
			this.message = message;
			this.type = type;
			this.branchName = branch.GetHeaderToParent(typeof(DeviceNode));
		}
		
		#endregion Constructors
		
		public override string ToString()
		{
			// Fetch branch header
			string branchHeader = branch.GetFullHeader();
			
			return string.Format("{0}.{1} = {2}. {3}", branchHeader, property.DisplayName, value.ToString(), message);
		}
		
		
		#region Encapsulation
		
		public BranchNode Branch
		{
			get{ return branch;}
		}
		
		public string BranchName
		{
			get{ return branchName;}
		}
		
		public PropertyDescriptor Property
		{
			get{ return property;}
		}
		
		public object Value
		{
			get{ return value;}
		}
		
		public string Message
		{
			get{ return message;}
		}
		
		public InvalidType Type
		{
			get{return type;}
		}
		
		public string TypeString
		{
			get
			{
				// Any type other than Error and Warning gets an empty label.
				switch(type)
				{
					case InvalidType.Error:
						return ResourceLanguageHandler.getValue(2706);
					case InvalidType.Warning:
						return ResourceLanguageHandler.getValue(2707);
					default:
						return "";
				}
			}
		}
		
		#endregion Encapsulation
	}
}
