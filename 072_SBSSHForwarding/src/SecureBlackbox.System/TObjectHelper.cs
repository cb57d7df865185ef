using System;
using System.Reflection;

namespace SecureBlackbox.System
{
	/// <summary>
	/// Pascal's TObject methods for any .NET object, over reflection.
	/// </summary>
	public static class TObjectHelper
	{
		const BindingFlags AnyInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

		public static void Free(object Obj)
		{
			IDisposable D = Obj as IDisposable;
			if (D != null)
				D.Dispose();
		}

		public static TClassReference ClassType(object Obj)
		{
			return new TClassReference(Obj.GetType());
		}

		public static string ClassName(object Obj)
		{
			return Obj.GetType().Name;
		}

		public static bool ClassNameIs(object Obj, string Name)
		{
			return string.Equals(Obj.GetType().Name, Name, StringComparison.OrdinalIgnoreCase);
		}

		public static TClassReference ClassParent(object Obj)
		{
			return ClassType(Obj).ClassParent;
		}

		public static Type ClassInfo(object Obj)
		{
			return Obj.GetType();
		}

		/// <summary>
		/// True when Obj's class is AClass's class or descends from it.
		/// </summary>
		public static bool InheritsFrom(object Obj, TClassReference AClass)
		{
			return AClass != null && AClass.InstanceType != null && AClass.InstanceType.IsAssignableFrom(Obj.GetType());
		}

		public static MemberInfo MethodAddress(object Obj, string AName)
		{
			return Obj.GetType().GetMethod(AName, AnyInstance | BindingFlags.Static);
		}

		public static string MethodName(object Obj, MemberInfo ACode)
		{
			return ACode == null ? "" : ACode.Name;
		}

		/// <summary>
		/// The value of Obj's field AName, or null when it has none.
		/// </summary>
		public static object FieldAddress(object Obj, string AName)
		{
			FieldInfo F = Obj.GetType().GetField(AName, AnyInstance);
			return F == null ? null : F.GetValue(Obj);
		}

		/// <summary>
		/// Pascal message dispatch: the classes here have no message methods, so the message
		/// goes to the default handler, which leaves it as it is.
		/// </summary>
		public static void Dispatch(object Obj, ref object Message)
		{
		}
	}
}
