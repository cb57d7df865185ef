using System;
using SBUtils;
using SBXMLCore;
using SBXMLDefs;



namespace SBXMLPath
{
	/// <summary>
	/// Class intended to perform variables mapping into the xpath queries.
	/// </summary>
	public class TElXMLVarMap : TSBDisposableBase
	{
		
		///  List of the variables names.
		protected internal ArrayList FNames;
		
		///  List of the variables values.
		protected internal ArrayList FValues;
		
		public TElXMLVarMap() : 
			base()
		{
			FNames = new ArrayList();
			FValues = new ArrayList();
		}
		
		public override void  Destroy()
		{
			Clear();
			object o = FNames;
			SBUtils.__Global.FreeAndNil(ref o);
            FNames = (ArrayList)o;
			o = FValues;
			SBUtils.__Global.FreeAndNil(ref o);
            FValues = (ArrayList)o;
			base.Destroy();
		}

		/// <summary>
		/// Add new mapping info to the object.
		/// </summary>
        ///<param name="VarName"> Variable name. </param>
        ///<param name="Value">  Variable value. </param>
		public void  Add(string VarName, object Value)
		{
			// Only the four xpath value types are accepted; anything else, or null, throws.
			if ((Value == null) || (!(Value is TElXMLNodeSet) && !(Value is TElBoolean) && !(Value is TElNumber) && !(Value is TElString)))
			{
				throw new EElXMLPathError(725083, "Incorrect value");
			}

			int i;
			int stop1 = FNames.Count - 1;
			i = 0;
			if (i <= stop1)
			{
				stop1++;
				do
				{
					// Names are compared case-sensitively with ordinal string equality.
					if ((string)FNames[i] == VarName)
					{
						// An existing name has its old value disposed and replaced in place, so
						// names stay unique and the map owns every value it holds.
						if (FValues[i] is System.IDisposable)
						{
							(FValues[i] as IDisposable).Dispose();
						}
						FValues[i] = Value;
						return ;
					}
					i++;
				} while (i != stop1);
			}
			FNames.Add(VarName);
			FValues.Add(Value);
		}
		
		/// <summary>
		///  Add NodeSet mapping info to the object.
		/// </summary>
        ///<param name="VarName">  Variable name.</param>
        ///<param name="Value">  Variable value.</param>
		public void AddNodeList(string VarName, TElXMLNodeSet Value)
		{
			// The map takes ownership of the node set and disposes it on replace, delete or clear.
			Add(VarName, Value);
		}
		
		/// <summary>
		///  Add Boolean mapping info to the object.
		/// </summary>
        ///<param name="VarName"> Variable name.</param>
        ///<param name="Value"> Variable value.</param>
		public void AddBoolean(string VarName, bool Value)
		{
			TElBoolean o = new TElBoolean();
			o.m_bValue = Value;
			o.m_bIsNaN = false;
			Add(VarName, o);
		}
		
		/// <summary>
		///  Add Number mapping info to the object.
		/// </summary>
        ///<param name="VarName">  Variable name. </param>
        ///<param name="Value"> Variable value. </param>
		public void AddNumber(string VarName, double Value)
		{
			TElNumber o = new TElNumber();
			o.SetReal(Value);
			Add(VarName, o);
		}
		
		/// <summary>
		///  Add String mapping info to the object.
		/// </summary>
        ///<param name="VarName"> Variable name. </param>
        ///<param name="Value"> Variable value. </param>
		public void AddString(string VarName, string Value)
		{
			TElString o = new TElString();
			o.m_sValue = Value;
			o.m_bIsNaN = false;
			Add(VarName, o);
		}

		/// <summary>
		/// Clear all mapping variables.
		/// </summary>
		public void Clear()
		{
			int i;
			int stop1 = FValues.Count - 1;
			i = 0;
			if (i <= stop1)
			{
				stop1++;
				do
				{
					// Values are disposed before both lists are emptied so no reference survives
					// to a disposed object.
					if (FValues[i] is System.IDisposable)
					{
						(FValues[i] as IDisposable).Dispose();
					}
					FValues[i] = null;
					i++;
				} while (i != stop1);
			}
			FValues.Clear();
			FNames.Clear();
		}

		/// <summary>
		/// Remove variable from the list.
		/// </summary>
        ///<param name="VarName">  Name of the variable to remove.</param>
		public void Delete(string VarName)
		{
			int i;
			int stop1 = FNames.Count - 1;
			i = 0;
			if (i <= stop1)
			{
				stop1++;
				do
				{
					if ((string)FNames[i] == VarName)
					{
						if (FValues[i] is System.IDisposable)
						{
							(FValues[i] as IDisposable).Dispose();
						}
						// Value and name are removed at the same index to keep the two lists
						// aligned; an unknown name does nothing.
						FValues.RemoveAt(i);
						FNames.RemoveAt(i);
						break; 
					}
					i++;
				} while (i != stop1);
			}
		}

		/// <summary>
		/// Return variable value.
		/// </summary>
        ///<param name="VarName">  Variable name.</param>
		///<returns>   Variable value. </returns>
		public object GetValue(string VarName)
		{
			int i;
			object Result = null;
			int stop1 = FNames.Count - 1;
			i = 0;
			if (i <= stop1)
			{
				stop1++;
				do
				{
					// Returns the stored object itself, not a copy; null means the name is not
					// mapped.
					if ((string)FNames[i] == VarName)
					{
                        Result = FValues[i];
                        break;
					}
					i++;
				} while (i != stop1);
			}
			return Result;
		}
	}
}
