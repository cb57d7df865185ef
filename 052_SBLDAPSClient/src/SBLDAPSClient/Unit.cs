/*
 * Provides the default LDAP port, a tick counter, and the Split helper that breaks LDAP URL parts
 * into string lists.
 */
namespace SBLDAPSClient
{
	using System;

	using SBStringList;

	public class __Global 
	{
		public const int SB_LDAP_PORT = 389; 
		internal static long G_TickCounter = 0;

		internal static void TickCounter()
		{
			G_TickCounter++;
		}

		/// <summary>
		/// Appends to List without clearing it. Characters in Skip are dropped before the delimiter
		/// test, and a delimiter always ends a piece, so a,,b, gives a, an empty piece and b.
		/// </summary>
		internal static void Split(string InStr, char Delim, char[] Skip, ref TElStringList List)
		{
			string B;
			int I, J;
			B = "";
			if (InStr == null)
				J = 0;
			else
				J = InStr.Length;
			for (I = 0; I <= J - 1; I ++)
			{
				if (InArray(InStr[I], Skip))
					continue;

				if (InStr[I] == Delim)
				{
					List.Add(B);
					B = "";
				}
				else
				{
					B = B + new String(InStr[I], 1);
					if (I == J - 1)
					{
						List.Add(B);
						B = "";
					}
				}
			}
		}

		private static bool InArray(char C, char[] Arr)
		{
			int i;
			bool __InArray;
			__InArray = false;
			if (Arr != null)
			{
				for (i = 0; i != Arr.Length; i ++)
				{
					if (Arr[i] == C)
					{
						__InArray = true;
						break;
					}
				}
			}
			return __InArray;
		}

	}


	public class Unit : __Global
	{
	}
}
