/*
 * Marks a method with a description string, which GetDescription returns to code that reads the
 * attribute.
 */
using System;

namespace FENLEREN.Debugging
{
	[AttributeUsage(AttributeTargets.Method)]
	public class DebugFunctionAttribute : Attribute
	{
		string m_Description;

		public DebugFunctionAttribute(string description)
		{
			this.m_Description = description;
		}

		public string GetDescription()
		{
			return m_Description;
		}
	}
}
