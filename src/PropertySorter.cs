/*
 * Orders the properties a PropertyGrid shows for types marked with this converter: each property's
 * PropertyOrderAttribute gives its rank, and ties fall back to the property name.
 */
using System;
using System.Collections;
using System.ComponentModel;

namespace FenneRa
{
	public class PropertySorter : ExpandableObjectConverter 
	{
		public override bool GetPropertiesSupported(ITypeDescriptorContext context)
		{
			return true;
		}
		
		public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes)
		{
			PropertyDescriptorCollection pdc = TypeDescriptor.GetProperties(value, attributes);
			ArrayList orderedProperties = new ArrayList();
			
			// Create property-name -> PropertyOrderPair pairs and sort values by order
			foreach (PropertyDescriptor pd in pdc)
			{
				Attribute attribute = pd.Attributes[typeof(PropertyOrderAttribute)];
				// Properties without the attribute rank as order 0, so in ObjectProperties they
				// would sort alphabetically alongside Name, which also has order 0.
				if(attribute != null)
				{
					// Has order
					PropertyOrderAttribute poa = (PropertyOrderAttribute) attribute;
					orderedProperties.Add(new PropertyOrderPair(pd.Name, poa.Order));
				}
				else
				{
					// No order - sorted as order 0
					orderedProperties.Add(new PropertyOrderPair(pd.Name, 0));
				}
			}
			orderedProperties.Sort();
			
			// Sorted array of names sent to PropertyDescriptorCollection.Sort
			ArrayList names = new ArrayList();
			foreach (PropertyOrderPair pop in orderedProperties)
			{
				names.Add(pop.Name);
			}
			// PropertyDescriptorCollection.Sort returns a new collection arranged in the order of
			// the given names.
			return pdc.Sort((string[])names.ToArray(typeof(string)));
		} 
	}
	
	[AttributeUsage(AttributeTargets.Property)]
	public class PropertyOrderAttribute : Attribute
	{
		private int order;
		
		public PropertyOrderAttribute(int order)
		{
			this.order = order;
		}
		
		public int Order
		{
			get{ return order;}
		}
	}
	
	public class PropertyOrderPair : IComparable
	{
		private int order;
		private string name;
		
		public string Name
		{
			get { return name;}
		}
		
		public PropertyOrderPair(string name, int order)
		{
			this.order = order;
			this.name = name;
		}
		
		/// <summary>
		/// Lower Order sorts first, and equal orders are decided by string.Compare on the names,
		/// e.g. (2,"B") precedes (2,"C") and both follow (1,"Z"). The cast throws if obj is not a
		/// PropertyOrderPair.
		/// </summary>
		public int CompareTo(object obj)
		{
			int objOrder = ((PropertyOrderPair) obj).order;
			
			if(objOrder == order)
			{
				string objName = ((PropertyOrderPair) obj).name;
				return string.Compare(name, objName);
			}
			else if(objOrder > order)
			{
				return -1;
			}					
			return 1;
		}
		
		
	}
	
	
}
