/*
 * Looks up symmetric cipher implementations by algorithm OID or numeric id, using a list of
 * metaclasses that each say which algorithms they handle. The constructor creates the list and
 * fills it with the default classes; callers may append more with RegisterClass. Every lookup
 * method walks the list in registration order and stops at the first metaclass whose
 * IsAlgorithmSupported accepts the id. That class then builds the instance or supplies the default
 * lengths. When no class accepts the id, the create methods return null and the other lookups
 * return false.
 */
using System.Collections;
using System.Runtime.InteropServices;

namespace SBCryptoProvBuiltInSym
{
    /// <summary>Factory that can instantiate the correct symmetric algorithm by OID / numeric id.</summary>
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public class TElBuiltInSymmetricCryptoFactory
    {
        /// <summary>
        /// Registered metaclasses in lookup order. It is typed as a plain ArrayList, so each read
        /// casts back to TElBuiltInSymmetricCrypto.MetaClass.
        /// </summary>
        protected internal ArrayList FRegisteredClasses;

        // -------- default registration ----------
        protected internal virtual void RegisterDefaultClasses()
        {
            // Order decides the winner when two classes accept the same id, because every lookup
            // stops at the first match. Since this is virtual and called from the constructor, an
            // override runs before a derived class's own constructor body.
            RegisterClass(TElBuiltInAESSymmetricCrypto.MetaClass.Instance);
            RegisterClass(TElBuiltInIdentitySymmetricCrypto.MetaClass.Instance);
            RegisterClass(TElBuiltInBlowfishSymmetricCrypto.MetaClass.Instance);
            RegisterClass(TElBuiltInTwofishSymmetricCrypto.MetaClass.Instance);
            RegisterClass(TElBuiltInCAST128SymmetricCrypto.MetaClass.Instance);
            RegisterClass(TElBuiltInRC2SymmetricCrypto.MetaClass.Instance);
            RegisterClass(TElBuiltInRC4SymmetricCrypto.MetaClass.Instance);
            RegisterClass(TElBuiltInSEEDSymmetricCrypto.MetaClass.Instance);
            RegisterClass(TElBuiltInRabbitSymmetricCrypto.MetaClass.Instance);
            RegisterClass(TElBuiltInDESSymmetricCrypto.MetaClass.Instance);
            RegisterClass(TElBuiltIn3DESSymmetricCrypto.MetaClass.Instance);
            RegisterClass(TElBuiltInCamelliaSymmetricCrypto.MetaClass.Instance);
            RegisterClass(TElBuiltInSerpentSymmetricCrypto.MetaClass.Instance);
        }

        /// <summary>
        /// Reads the list directly, so an Index outside 0 to count-1 makes ArrayList throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        protected internal TElBuiltInSymmetricCrypto.MetaClass GetRegisteredClass(int Index) =>
            FRegisteredClasses[Index] as TElBuiltInSymmetricCrypto.MetaClass;

        protected internal int GetRegisteredClassCount() => FRegisteredClasses.Count;

        // -------- ctor ----------
        public TElBuiltInSymmetricCryptoFactory()
        {
            // The list must exist before RegisterDefaultClasses runs, because that method appends
            // to it.
            FRegisteredClasses = new ArrayList();
            RegisterDefaultClasses();
        }

        /// <summary>
        /// Appends to the end and does not check for duplicates. A class added here is consulted
        /// only after every default class, so it cannot take over an id a default class already
        /// accepts.
        /// </summary>
        public void RegisterClass(TElBuiltInSymmetricCrypto.MetaClass Cls) => FRegisteredClasses.Add(Cls);

        public TElBuiltInSymmetricCrypto CreateInstance(byte[] OID,
                                                        TSBBuiltInSymmetricCryptoMode Mode = TSBBuiltInSymmetricCryptoMode.cmDefault)
        {
            TElBuiltInSymmetricCrypto result = null;
            for (int i = 0; i < FRegisteredClasses.Count; i++)
            {
                var cls = FRegisteredClasses[i] as TElBuiltInSymmetricCrypto.MetaClass;
                if (cls.IsAlgorithmSupported(OID))
                {
                    result = (TElBuiltInSymmetricCrypto)cls.@new(OID, Mode);
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Same first-match search as the OID overload, but keyed by the numeric algorithm id.
        /// </summary>
        public TElBuiltInSymmetricCrypto CreateInstance(int Alg,
                                                        TSBBuiltInSymmetricCryptoMode Mode = TSBBuiltInSymmetricCryptoMode.cmDefault)
        {
            TElBuiltInSymmetricCrypto result = null;
            for (int i = 0; i < FRegisteredClasses.Count; i++)
            {
                var cls = FRegisteredClasses[i] as TElBuiltInSymmetricCrypto.MetaClass;
                if (cls.IsAlgorithmSupported(Alg))
                {
                    result = (TElBuiltInSymmetricCrypto)cls.@new(Alg, Mode);
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Reports true as soon as any registered class accepts OID, and false for an empty list.
        /// </summary>
        public bool IsAlgorithmSupported(byte[] OID)
        {
            bool res = false;
            for (int i = 0; i < FRegisteredClasses.Count; i++)
                if ((FRegisteredClasses[i] as TElBuiltInSymmetricCrypto.MetaClass).IsAlgorithmSupported(OID))
                {
                    res = true;
                    break;
                }
            return res;
        }

        public bool IsAlgorithmSupported(int Alg)
        {
            bool res = false;
            for (int i = 0; i < FRegisteredClasses.Count; i++)
                if ((FRegisteredClasses[i] as TElBuiltInSymmetricCrypto.MetaClass).IsAlgorithmSupported(Alg))
                {
                    res = true;
                    break;
                }
            return res;
        }

        /// <summary>
        /// Delegates to the first class that accepts Alg. The return value only records that such a
        /// class was found. When none is found, KeyLen and BlockLen are not touched here, so the
        /// caller keeps its original values.
        /// </summary>
        public bool GetDefaultKeyAndBlockLengths(int Alg, ref int KeyLen, ref int BlockLen)
        {
            bool found = false;
            for (int i = 0; i < FRegisteredClasses.Count; i++)
                if ((FRegisteredClasses[i] as TElBuiltInSymmetricCrypto.MetaClass).IsAlgorithmSupported(Alg))
                {
                    (FRegisteredClasses[i] as TElBuiltInSymmetricCrypto.MetaClass)
                        .GetDefaultKeyAndBlockLengths(Alg, ref KeyLen, ref BlockLen);
                    found = true;
                    break;
                }
            return found;
        }

        public bool GetDefaultKeyAndBlockLengths(byte[] OID, ref int KeyLen, ref int BlockLen)
        {
            bool found = false;
            for (int i = 0; i < FRegisteredClasses.Count; i++)
                if ((FRegisteredClasses[i] as TElBuiltInSymmetricCrypto.MetaClass).IsAlgorithmSupported(OID))
                {
                    (FRegisteredClasses[i] as TElBuiltInSymmetricCrypto.MetaClass)
                        .GetDefaultKeyAndBlockLengths(OID, ref KeyLen, ref BlockLen);
                    found = true;
                    break;
                }
            return found;
        }

        /// <summary>
        /// IndexerName gives the compiled indexer the name RegisteredClasses instead of the default
        /// Item.
        /// </summary>
        [System.Runtime.CompilerServices.IndexerName("RegisteredClasses")]
        public TElBuiltInSymmetricCrypto.MetaClass this[int Index] => GetRegisteredClass(Index);
        public int RegisteredClassCount => GetRegisteredClassCount();
    }
}
