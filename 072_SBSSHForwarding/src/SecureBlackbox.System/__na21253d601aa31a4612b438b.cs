using System;

namespace SecureBlackbox.System
{
	/// <summary>
	/// The base of the library's class references (Pascal's "class of" types): a reference
	/// names a class (FInstanceTypeHandle) and its parent's reference, and creates instances.
	/// Descendants override the creating method for the constructors their class has.
	/// </summary>
	public class __na21253d601aa31a4612b438b
	{
		protected RuntimeTypeHandle FInstanceTypeHandle;
		protected __na21253d601aa31a4612b438b FClassParent;

		public __na21253d601aa31a4612b438b()
		{
		}

		internal __na21253d601aa31a4612b438b(Type T)
		{
			FInstanceTypeHandle = T.TypeHandle;
		}

		/// <summary>
		/// The class referred to.
		/// </summary>
		public Type InstanceType
		{
			get { return Type.GetTypeFromHandle(FInstanceTypeHandle); }
		}

		public __na21253d601aa31a4612b438b ClassParent
		{
			get
			{
				if (FClassParent == null && InstanceType != null && InstanceType.BaseType != null)
					FClassParent = new __na21253d601aa31a4612b438b(InstanceType.BaseType);
				return FClassParent;
			}
		}

		/// <summary>
		/// A new instance through the class's parameterless constructor.
		/// </summary>
		public virtual object __n44d8890f883820620ec58307()
		{
			return Activator.CreateInstance(InstanceType);
		}

		public virtual object __n44d8890f883820620ec58307(string Message)
		{
			return Activator.CreateInstance(InstanceType, Message);
		}

		public virtual object __n44d8890f883820620ec58307(string Message, Exception InnerException)
		{
			return Activator.CreateInstance(InstanceType, Message, InnerException);
		}
	}
}
