/*
 * Declares two marker attributes that can only be put on generic type parameters; every
 * constructor drops its optional Type argument, so the attributes carry no data.
 */
using System;
// ExtraConstraints

namespace ExtraConstraints{
	[AttributeUsage (AttributeTargets.GenericParameter)]
	public class DelegateConstraintAttribute : Attribute {
	    public DelegateConstraintAttribute () {

	    }
	    public DelegateConstraintAttribute (Type type) {

	    }
	}

	[AttributeUsage (AttributeTargets.GenericParameter)]
	public class EnumConstraintAttribute : Attribute {
	    public EnumConstraintAttribute () {

	    }
	    public EnumConstraintAttribute (Type type) {
	        
	    }
	}
}
