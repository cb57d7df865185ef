using System;

namespace SBTypes
{
	/// <summary>
	/// Marks a component whose synchronous methods are to have asynchronous twins generated;
	/// Populate tells whether to generate them.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, Inherited = true)]
	public sealed class PopulateAsyncMethodsAttribute : Attribute
	{
		readonly bool FPopulate;

		public PopulateAsyncMethodsAttribute(bool Populate)
		{
			FPopulate = Populate;
		}

		public bool Populate
		{
			get { return FPopulate; }
		}
	}
}
