/*
 * Holds a named value of one of a fixed set of primitive, string or list types, and round-trips it
 * as version, name, the runtime type's full name and then the value. BinRead resolves the written
 * type name with Type.GetType and dispatches on it to the matching reader call, while BinWrite
 * uses the same chain of types on Value.GetType(). GetValue<T> returns the stored object either by
 * a direct cast or through Convert.ChangeType, and falls back to a caller-supplied default.
 */
using System;
using System.Collections.Generic;

namespace TangoMeta
{
    /// <summary>
    /// Holds a value that can be set/tuned server side without a code push.
    /// You must be able to binary serialize/deserialize the value you are tuning
    /// FYI - Int64 and Double are a waste of space on the int32/float lists
    /// </summary>
    public class FServerTunedVariable : IBinReadWrite
    {
        /// <summary>
        /// BinRead rejects any stream whose version is higher than this.
        /// </summary>
        public const uint cCurrentVersion = 0;

        public uint Version
        {
            get;
            set;
        }

        public string Name
        {
            get;
            set;
        }

        /// <summary>
        /// Must be non-null for GetValue and BinWrite, both of which call Value.GetType().
        /// </summary>
        public object Value
        {
            get;
            set;
        }

        public FServerTunedVariable()
        {
        }

        public FServerTunedVariable(string _name, object _value)
        {
            Version = cCurrentVersion;
            Name = _name;
            Value = _value;
        }

        /// <summary>
        /// Gets and converts this _value to the type passed.  Returns true if success is a success, returns false and the default value if the conversion fails.
        /// </summary>
        public bool GetValue<T>(out T value, T defaultValue = default(T))
        {
            // Example: Value Int32 5 with T long gives 5L and true; Value string "abc" with T int
            // makes ChangeType throw, so value gets defaultValue and the method returns false.
            Type castType = typeof(T);
            Type actualType = Value.GetType();

            // Exact match, or convertable
            if (castType == actualType)
            {
                // An exact type match is cast directly; this is the only path that works for the
                // list types, because ChangeType needs IConvertible and would throw for a List.
                value = (T)Value;
                return true;
            }
            else
            {
                try
                {
                    // ChangeType can change the value, for example a stored double 3.7 read as int
                    // yields 4.
                    T tmpValue = (T)Convert.ChangeType(Value, typeof(T));
                    value = tmpValue;
                    return true;
                }
                catch
                {
                    value = defaultValue;
                    return false;
                }
            }
        }

        public bool BinRead(FBinReader reader)
        {
            try
            {
                Version = reader.ReadUInt();
                // Returns false before Name and Value are touched, so both keep their previous
                // contents.
                if (Version > cCurrentVersion)
                {
                    FCoreUtil.Warning("FServerTunedVariable packet version ({0}) is a higher than we understand ({1})", Version, cCurrentVersion);
                    return false;
                }
                Name = reader.ReadString();

                string typeString = reader.ReadString();
                // The string is the FullName written by BinWrite; with throwOnError true, a name
                // that does not resolve throws, and the catch below turns that into false.
                Type t = Type.GetType(typeString, true);

                if (t == typeof(Int32))
                {
                    Value = reader.ReadInt();
                }
                else if (t == typeof(Int16))
                {
                    Value = reader.ReadShort();
                }
                else if (t == typeof(Int64))
                {
                    Value = reader.ReadLong();
                }
                else if (t == typeof(float))
                {
                    Value = reader.ReadFloat();
                }
                else if (t == typeof(double))
                {
                    Value = reader.ReadDouble();
                }
                else if (t == typeof(bool))
                {
                    Value = reader.ReadBool();
                }
                else if (t == typeof(string))
                {
                    Value = reader.ReadString();
                }
                else if (t == typeof(List<float>))
                {
                    Value = reader.ReadFloatList(false);
                }
                else if (t == typeof(List<double>))
                {
                    Value = reader.ReadDoubleList(false);
                }
                else if (t == typeof(List<Int32>))
                {
                    Value = reader.ReadIntList(false);
                }
                else if (t == typeof(List<Int16>))
                {
                    Value = reader.ReadShortList(false);
                }
                else if (t == typeof(List<Int64>))
                {
                    Value = reader.ReadLongList(false);
                }
                else if (t == typeof(List<bool>))
                {
                    Value = reader.ReadBoolList(false);
                }
                else if (t == typeof(List<string>))
                {
                    Value = reader.ReadStringList(false);
                }
                else
                {
                    // A resolved type outside the supported set is rejected; the name and type
                    // string have already been read from the stream by this point.
                    return false;
                }
            }
            catch
            {
                // Any reader or type-resolution exception becomes false, so callers only see
                // success or failure.
                return false;
            }
            return true;
        }

        public void BinWrite(FBinWriter writer)
        {
            writer.Write(cCurrentVersion);
            writer.Write(Name);

            // This chain of types must mirror the one in BinRead; adding a supported type means
            // adding a branch to both.
            Type type = Value.GetType();
            // FullName is what BinRead passes to Type.GetType to choose the reader call.
            writer.Write(type.FullName);

            if (type == typeof(Int32))
            {
                writer.Write((int)Value);
            }
            else if (type == typeof(Int16))
            {
                writer.Write((Int16)Value);
            }
            else if (type == typeof(Int64))
            {
                writer.Write((Int64)Value);
            }
            else if (type == typeof(float))
            {
                writer.Write((float)Value);
            }
            else if (type == typeof(double))
            {
                writer.Write((double)Value);
            }
            else if (type == typeof(bool))
            {
                writer.Write((bool)Value);
            }
            else if (type == typeof(string))
            {
                writer.Write((string)Value);
            }
            else if (type == typeof(List<float>))
            {
                writer.Write((List<float>)Value);
            }
            else if (type == typeof(List<double>))
            {
                writer.Write((List<double>)Value);
            }
            else if (type == typeof(List<Int32>))
            {
                writer.Write((List<int>)Value);
            }
            else if (type == typeof(List<Int16>))
            {
                writer.Write((List<Int16>)Value);
            }
            else if (type == typeof(List<Int64>))
            {
                writer.Write((List<Int64>)Value);
            }
            else if (type == typeof(List<bool>))
            {
                writer.Write((List<bool>)Value);
            }
            else if (type == typeof(List<string>))
            {
                writer.Write((List<string>)Value);
            }
        }
    }
}
