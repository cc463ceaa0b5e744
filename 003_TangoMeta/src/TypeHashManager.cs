using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;

/// <summary>
/// Maintains a map from known final types implementing
/// a base class with a specific name to their STATIC type hash values.
/// We call this hash the final type hash, to distinguish it from
/// the hash of the type of an instance of a derived class. Thus,
/// all derived classes (except for new classes defined in the future
/// that we've never seen before) will be able to be correctly serialized
/// and de-serialized between any client and server versions.
/// New derived classes will be given hash 0 on an older client, and
/// will be deserialized to type null, allowing the recipient to
/// recognize the class is not implemented and ignore it.
/// </summary>
public class TypeHashManager
{
    private static object sTypeMapLock = new object();
    /// <summary>
    /// Map from base type to a map of hashes to known final derived types
    /// </summary>
	private static volatile Dictionary<Type, Dictionary<ulong, Type>> sHashTypeMap;
    /// <summary>
    /// Map from base type to a map of final derived types to their
    /// final type hashes
    /// </summary>
    private static volatile Dictionary<Type, Dictionary<Type, ulong>> sTypeHashMap;

    /// <summary>
    /// Searches the assembly of baseType for non-abstract classes that are baseType
    /// or derive from it.
    /// Hashes each such type into a ulong, records it in a dictionary.
    /// </summary>
    private static void EnsureTypeMap(Type baseType)
    {
        // Checked once without the lock so later calls skip locking; the lock itself repeats the
        // check because another thread may have built the map meanwhile.
        if (sHashTypeMap == null || !sHashTypeMap.ContainsKey(baseType))
        {
            lock (sTypeMapLock)
            {
                if (sHashTypeMap == null)
                {
                    sHashTypeMap = new Dictionary<Type, Dictionary<ulong, Type>>();
                    sTypeHashMap = new Dictionary<Type, Dictionary<Type, ulong>>();
                }
                
                if (!sHashTypeMap.ContainsKey(baseType))
                {
                    Dictionary<Type, ulong> typeHashMap = new Dictionary<Type, ulong>();
                    Dictionary<ulong, Type> hashTypeMap = new Dictionary<ulong, Type>();

                    // Only the base type's own assembly is searched; derived classes defined in
                    // other assemblies get no hash.
                    var allTypes = from type in baseType.Assembly.GetTypes()
                                    where type.IsClass && !type.IsAbstract
                                    && (type.IsSubclassOf(baseType) || type == baseType)
                                    select type;
                    
                    foreach (var type in allTypes)
                    {
                        // Only the short type name is hashed, so classes with the same name in
                        // different namespaces collide, and renaming a class changes its hash and
                        // breaks binary compatibility.
                        ulong hash = TypeHashManager.HashType(type);
                        //Check for hash clashes
                        Type clashingType;
                        // On a clash the first type found keeps the hash and the later one is left
                        // out of both maps, so GetHashForType returns 0 for it.
                        if (hashTypeMap.TryGetValue(hash, out clashingType))
                        {
                            FCoreUtil.Warning("MetaCommand hash clash! Types {0} and {1} both map to hash {2}", type.Name, clashingType.Name, hash);
                        }
                        else
                        {
                            hashTypeMap.Add(hash, type);
                            typeHashMap.Add(type, hash);
                        }
                    }

                    // Both maps are added only after they are fully filled, so a reader never sees
                    // a half-built map for a base type.
                    // New outer maps are built and then swapped in, so readers outside the lock
                    // never see a dictionary while it is being changed.
                    var newTypeHashMap = new Dictionary<Type, Dictionary<Type, ulong>>(sTypeHashMap);
                    var newHashTypeMap = new Dictionary<Type, Dictionary<ulong, Type>>(sHashTypeMap);
                    newTypeHashMap.Add(baseType, typeHashMap);
                    newHashTypeMap.Add(baseType, hashTypeMap);
                    sTypeHashMap = newTypeHashMap;
                    sHashTypeMap = newHashTypeMap;
                }
            }
        }
    }

    /// <summary>
    /// Looks up the type derived from T that the type hash provided maps to
    /// and calls its default constructor.
    /// </summary>
    /// <typeparam name="T">Base type.</typeparam>
    /// <returns>An instance of the specific type that typeHash hashes to.</returns>
    public static T Create<T>(ulong typeHash)
    {
        Type baseType = typeof(T);
        // Called only to build the maps before the lookup; its return value is ignored.
        GetHashTypeMap(baseType);
        T metaCommand = default(T);
        Type t = GetTypeForHash(baseType, typeHash);
        if (t != null)
        {
            try 
            { 
                // Needs a public parameterless constructor; if it throws, the error is logged and
                // default(T) is returned instead.
                metaCommand = (T)Activator.CreateInstance(t); 
            }
            catch (Exception e) 
            { 
                FCoreUtil.Error("Exception creating {0} instance of {1}({2}) - {3}", baseType.Name, t.Name, typeHash, e.ToString());
            }
        }
        else
        {
            FCoreUtil.Warning("Could not find mapped {0} type for type hash {1}", baseType.Name, typeHash);
        }
        
        return metaCommand;
    }
    
    /// <summary>
    /// Maps type hash back to correct type for the specified base type.
    /// Returns null if unknown type.
    /// </summary>
    public static Type GetTypeForHash(Type baseType, ulong hash)
    {
        Dictionary<ulong, Type> hashTypeMap = GetHashTypeMap(baseType);   
        Type t = null;

        if (!hashTypeMap.TryGetValue(hash, out t))
        {
            FCoreUtil.Warning("Could not resolve {0} for hash {1} in given binary data", baseType.Name, hash);
        }

        return t;
    }

    public static ulong GetHashForType(Type baseType, Type type)
    {
        Dictionary<Type, ulong> typeHashMap = GetTypeHashMap(baseType);
        // 0 stands for an unknown type, so a type whose real hash is 0 cannot be told apart from
        // an unmapped one.
        ulong hash = 0;
        if (!typeHashMap.TryGetValue(type, out hash))
        {
            FCoreUtil.Warning("Could not resolve {0} hash for type {1}", baseType.Name, type.Name);
        }

        return hash;
    }

    public static Dictionary<ulong, Type> GetHashTypeMap(Type baseType)
    {
        EnsureTypeMap(baseType);
        return sHashTypeMap[baseType];
    }

    public static Dictionary<Type, ulong> GetTypeHashMap(Type baseType)
    {
        EnsureTypeMap(baseType);
        return sTypeHashMap[baseType];
    }

    /// <summary>
    /// Hashes the name of the provided type with SHA1 into a ulong.
    /// </summary>
    public static ulong HashType(Type type)
    {
        // The hash is the first 8 bytes of the SHA1 digest, read in machine byte order by
        // BitConverter.
        ulong result = 0;
        
        using (SHA1 hasher = new SHA1CryptoServiceProvider())
        {
            using (MemoryStream memStream = new MemoryStream())
            {
                // StreamWriter writes UTF-8 by default; on .NET Framework a new StreamWriter
                // writes no byte order mark, so the digest depends only on the name's bytes.
                using (StreamWriter sr = new StreamWriter(memStream))
                {
                    sr.Write(type.Name);
					// Flush is required before hashing; otherwise the name may still sit in the
					// writer's buffer and the stream would be empty.
					sr.Flush();
                    // Rewind so ComputeHash reads from the start of the written bytes.
                    memStream.Position = 0;
                    byte[] output = hasher.ComputeHash(memStream);
				    result = BitConverter.ToUInt64(output, 0);
                }
            }
        }
        
        return result;
    }
}
