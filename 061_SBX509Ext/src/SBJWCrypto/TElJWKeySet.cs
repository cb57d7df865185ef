using System;
using System.Collections;
using SBUtils;
using SBStrUtils;
using SBJSON;
using SBStringList;

namespace SBJWCrypto
{
	/// <summary>
	///  <para>The component collects single <see cref="SBJWCrypto.TElJWKey"/> objects into named groups, containing keys, that are to be used in a certain situation. 
	/// Each group is addressed by key set id, and each key within it has an ID identifying it within the set.</para>
	///  <para>To load keys into the key set, use the LoadFromJSON and LoadFromString methods. To add a single key, 
	/// use the AddKey method.</para>
	/// </summary>
	public class TElJWKeySet : TSBDisposableBase
	{
		private TElJWCryptoBase FCrypto;
		private TElStringList FKeys;

		private int GetCount() {
			return ((ArrayList)this.FKeys).Count;
		}
		
		public  TElJWKeySet(TElJWCryptoBase Crypto) {
			this.FCrypto = Crypto;
			this.FKeys = new TElStringList();
		}
		
		public override void  Destroy() {
			// Keys are freed before the list that refers to them.
			this.Clear();
			object tempObj = this.FKeys;
			SBUtils.__Global.FreeAndNil(ref tempObj);
			this.FKeys = ((TElStringList)(tempObj));
			base.Destroy();
		}
		
		/// <summary>
		/// Removes all keys from the set.
		/// </summary>
		/// 
		public void  Clear() {
			int i;
			TElJWKey LKey;
			{
				int stop = ((ArrayList)this.FKeys).Count - 1;
				i = 0;
				if (i <= stop) {
					stop++;
					do {
						// Each key is freed and its slot nulled before the list is cleared, since
						// the set owns the keys it holds.
						LKey = this.GetKey(i);
						object tempObj = LKey;
						SBUtils.__Global.FreeAndNil(ref tempObj);
						LKey = ((TElJWKey)(tempObj));
						this.FKeys.set_Objects(i, ((object)(null)));
						i++;
					} while(i != stop);
				}
			}
			this.FKeys.Clear();
		}
		
		public void  LoadFromJSON(TElJsonObject JSON, TSBJWKeyUse KeyUse) {
			int i;
			TElJsonArray keys;
			TElJWKey key;
			keys = JSON.GetArrayIfExists("keys");
			
			// A "keys" array takes priority; a bare object with "kty" is read as one key, and
			// anything else is rejected.
			if ((object)keys != null) {
				{
					int stop = keys.Length - 1;
					i = 0;
					if (i <= stop) {
						stop++;
						do {
							key = new TElJWKey(FCrypto);
							// A key that fails to parse is freed before the exception goes on;
							// keys added earlier in the loop stay in the set.
							try {
								key.LoadFromJSON(SBJWCrypto.__Global.GetJSONObject(keys[i], false), KeyUse, TSBJWKeyType.jwkUnknown);
							} 
							catch (System.Exception) {
								object tempObj = key;
								SBUtils.__Global.FreeAndNil(ref tempObj);
								key = ((TElJWKey)(tempObj));
								throw;
							}
							// AddKey can throw on a duplicate, and then the new key is neither
							// stored nor freed here.
							this.AddKey(key);
							i++;
						} while(i != stop);
					}
				}
			}
			 else if (JSON.ValueExists("kty"))
			{
				key = new TElJWKey(FCrypto);
				try {
					key.LoadFromJSON(JSON, KeyUse, TSBJWKeyType.jwkUnknown);
				} 
				catch (System.Exception) {
					object tempObj2 = key;
					SBUtils.__Global.FreeAndNil(ref tempObj2);
					key = ((TElJWKey)(tempObj2));
					throw;
				}
				this.AddKey(key);
			}
			 else
			{
				throw new EElJWCryptoError(String.Format("Required array \"{0}\" not found in JSON", "keys"));
			}
		}
		
		public TElJsonObject SaveToJSON(bool OnlyPublic, bool Minimal) {
			TElJsonObject result;
      result = null;
			int i;
			TElJsonArray keys;

			result = new TElJsonObject();
			try {
				keys = new TElJsonArray();
				try {
					{
						int stop = ((ArrayList)this.FKeys).Count - 1;
						i = 0;
						if (i <= stop) {
							stop++;
							do {
								keys.Append(this.GetKey(i).SaveToJSON(OnlyPublic, Minimal));
								i++;
							} while(i != stop);
						}
					}
					// After SetArray the array belongs to the result; if anything fails earlier,
					// both objects are freed and the error is rethrown.
					result.SetArray("keys", keys);
				} 
				catch (System.Exception) {
					object tempObj = keys;
					SBUtils.__Global.FreeAndNil(ref tempObj);
					keys = ((TElJsonArray)(tempObj));
					throw;
				}
			}
			catch (System.Exception) {
				object tempObj2 = result;
				SBUtils.__Global.FreeAndNil(ref tempObj2);
				result = ((TElJsonObject)(tempObj2));
				throw;
			}
			return result;
		
        }
		
		public void  LoadFromString(string Value, string Password, TSBJWKeyUse KeyUse) {
			TElJsonObject o;
			TElJWKey key;
			// Any opening brace marks the value as JSON, either a key set or a single key;
			// everything else goes to the single key's own string parser.
			if (SBStrUtils.__Global.StringIndexOf(Value, '{') >= 0) {
				o = SBJWCrypto.__Global.GetJSONObject(TElJsonEntity.Read(Value), true);
				try {
					this.LoadFromJSON(o, KeyUse);
				} finally {
					object tempObj = o;
					SBUtils.__Global.FreeAndNil(ref tempObj);
					o = ((TElJsonObject)(tempObj));
				}
			}
			 else if ((int)SBJWCrypto.__Global.IsCompactSerialized(Value) != 5 || SBStrUtils.__Global.StringIsEmpty(Password))
			{
				key = new TElJWKey(FCrypto);
				try {
					key.LoadFromString(Value, Password, KeyUse, TSBJWKeyType.jwkUnknown);
				} catch (System.Exception) {
					object tempObj2 = key;
					SBUtils.__Global.FreeAndNil(ref tempObj2);
					key = ((TElJWKey)(tempObj2));
					throw;
				}
				this.AddKey(key);
			}
		}
		
		/// <summary>
		/// Adds a key into the set.
		/// </summary>
		/// <remarks>
		/// Adds a key into the set. If a compatible key with the same type and ID exists in the set, an EElJWCryptoError exception is raised.
		/// </remarks>
		/// <param name="Key">The key to add.</param>
		/// 
		public void  AddKey(TElJWKey Key) {
			TElJWKey mk;
			// Duplicate check: a lookup with the new key's ID, type and size and an unknown use
			// finds any compatible key already stored under the same ID, so a second one is
			// rejected instead of shadowing the first.
			mk = this.GetBetterKey(Key.KeyID, TSBJWKeyUse.jwuseUnknown, Key.KeyType, Key.Bits, 0);
			if ((object)mk == null)
				FKeys.AddObject(Key.KeyID, Key);
			else
				throw new EElJWCryptoError("Key set cannot contains few keys with same ID and type");
		}
		
		/// <summary>
		/// Deletes a key from the set.
		/// </summary>
		/// <remarks>
		/// Deletes a key from the set. Use Count and Key properties to determine the index of the key to delete.
		/// </remarks>
		/// <param name="Index">Index of the key to delete.</param>
		/// 
		public void  DeleteKey(int Index) {
			TElJWKey key;
			key = this.GetKey(Index);
			// The key is freed and its slot cleared before the list entry is removed, so the list
			// never holds a pointer to a freed key.
			object tempObj = key;
			SBUtils.__Global.FreeAndNil(ref tempObj);
			key = ((TElJWKey)(tempObj));
			FKeys.set_Objects(Index, ((object)(null)));
			((ArrayList)this.FKeys).RemoveAt(Index);
		}
		
		/// <summary>
		/// Returns a matching key having required features from the set.
		/// </summary>
		/// <remarks>
		/// Returns a key from the set matching the provided conditions. The function may return few keys matching the conditions. 
		/// Use Index to retrieve next keys if you want to get more then one matching key.
		/// </remarks>
		/// <param name="KeyID">Identifier of the key. May be empty string. In this case the set may return arbitrary key (may be used only when some default key exists).</param>
		/// <param name="KeyUse">Use of the key</param>
		/// <param name="KeyType">Type of the key</param>
		/// <param name="Bits">Key size in bits, required by algorithm</param>
		/// <param name="Index">Index of the matching key to return.</param>
		/// <returns>
		/// The key, or null if no matching key is found
		/// </returns>
		/// 
		public TElJWKey GetBetterKey(string KeyID, TSBJWKeyUse KeyUse, TSBJWKeyType KeyType, int Bits, int Index) {
			TElJWKey result;
      result = null;
			TElJWKey key;
			int i, cnt;
			int[] inds = null;
			cnt=0;
			// Sized to the full count so that every key could match; only the first cnt entries
			// are filled.
			SBUtils.__Global.SetLength(ref inds, this.GetCount());
  		{
  			int stop = this.GetCount() - 1;
  			i = 0;
  			if (i <= stop) {
  				stop++;
  				do {
  					key = this.GetKey(i);
  					if (key.IsCompatible(KeyUse, KeyType, Bits))
  						if (SBStrUtils.__Global.StringIsEmpty(KeyID) || KeyID == key.KeyID) {
  							inds[cnt] = i;
  							cnt++;
  						}
  					i++;
  				} while(i != stop);
  			}
  		}
			// Index picks among the matches in set order, so 0 is the first match and an index at
			// or past the match count gives null rather than an error.
			if (Index < cnt)
				result = this.GetKey(inds[Index]);
			else
				result = null;
			SBUtils.__Global.ReleaseArray(ref inds);
			return result;
		
        }

		public TElJWKey GetKey(int Index) {
			return (TElJWKey)FKeys.get_Objects(Index);
		}
		
		/// <summary>
		/// Number of the keys in the set
		/// </summary>
		public int Count { get {
			return this.GetCount();
		} }
		
		/// <summary>
		/// Returns a key entry with specific index
		/// </summary>
        [System.Runtime.CompilerServices.IndexerName("Key")]
		public TElJWKey this[int Index] { get {
			return this.GetKey(Index);
		} }
	}
}
