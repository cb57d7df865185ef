using System;

namespace SecureBlackbox.System
{
	/// <summary>
	/// The base of the library's class references (Pascal's "class of" types): a reference
	/// names a class (FInstanceTypeHandle) and its parent's reference, and creates instances.
	/// Descendants override the creating method for the constructors their class has.
	/// </summary>
	public class TClassReference
	{
		protected RuntimeTypeHandle FInstanceTypeHandle;
		protected TClassReference FClassParent;

		public TClassReference()
		{
		}

		internal TClassReference(Type T)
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

		public TClassReference ClassParent
		{
			get
			{
				if (FClassParent == null && InstanceType != null && InstanceType.BaseType != null)
					FClassParent = new TClassReference(InstanceType.BaseType);
				return FClassParent;
			}
		}

		/// <summary>
		/// A new instance through the class's parameterless constructor.
		/// </summary>
		public virtual object CreateInstance()
		{
			return Activator.CreateInstance(InstanceType);
		}

		public virtual object CreateInstance(string Message)
		{
			return Activator.CreateInstance(InstanceType, Message);
		}

		public virtual object CreateInstance(string Message, Exception InnerException)
		{
			return Activator.CreateInstance(InstanceType, Message, InnerException);
		}
	}
}
