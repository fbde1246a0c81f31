/*
 * Marks an InvalidProperty as a warning through both base constructors and prints it with a fixed
 * "Warning:" prefix instead of the localized TypeString.
 */
using System.ComponentModel;

namespace FenneRa
{
	public class WarnedProperty : InvalidProperty
	{
		#region Constructors
		public WarnedProperty(BranchNode branch, PropertyDescriptor property, object value, string message):base(branch, property, value, message, InvalidType.Warning)
		{
		}
		
		// Helper to use when making adding property directly
		public WarnedProperty(BaseProperties properties, string propertyName, string errorText) : base(properties, propertyName, errorText, InvalidType.Warning)
		{
		}
		
		#endregion Constructors

		
		public override string ToString()
		{
			// Fetch branch header
			string branchHeader = Branch.GetFullHeader();
			
			
			// Same format as the base ToString, with the prefix added.
			return string.Format("Warning: {0}.{1} = {2}. {3}", branchHeader, Property.DisplayName, Value.ToString(), Message);
		}
		
	}
}
