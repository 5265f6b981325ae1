/*
 * Declares two memberless marker attributes that can be placed only on properties or fields.
 */
using System;

namespace Util {
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
	public class PrimaryKeyAttribute : Attribute {

	}
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
	public class MemberIgnoreAttribute : Attribute {

	}
}
