/*
 * Marks generic parameters only; neither constructor stores anything, including the Type argument.
 */
using System;

namespace ExtraConstraints
{
	[AttributeUsage(AttributeTargets.GenericParameter)]
	public class DelegateConstraintAttribute : Attribute
	{
		public DelegateConstraintAttribute()
		{
		}

		public DelegateConstraintAttribute(Type type)
		{
		}
	}
}
