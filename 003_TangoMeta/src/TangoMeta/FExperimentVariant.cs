/*
 * Describes one weighted variant of an experiment, whose value may be one of several primitive,
 * string or list types. BinWrite writes version 1, the names, the weight, the value's type full
 * name and then the value with the matching writer. BinRead resolves that name with Type.GetType
 * and dispatches to the matching reader, so both sides must list the same supported types in step.
 * GetVariantValue hands the boxed value back as the type a caller asks for.
 */
using System;
using System.Collections.Generic;

namespace TangoMeta
{
    public class FExperimentVariant : IBinReadWrite
    {
        public uint Version { get; set; }        
        public string ExperimentName { get; set; }
        public string VariantName { get; set; }
        public uint VariantWeight { get; set; }
        /// <summary>
        /// Boxed value; its run-time type decides how it is serialized, so only the types listed in
        /// BinRead and BinWrite round-trip.
        /// </summary>
        public object VariantValue { get; set; }

        /// <summary>
        /// 0 is undefined in-client and won't get forced.
        /// This variant will only be forced if the player is running a Meta_Min_Build_Number which is lower than the passed in value.
        /// </summary>
        public int ForceIfMinBuildNumberBelow { get; set; }

        public const uint cCurrentVersion = 1;

        public FExperimentVariant()
        {
        }

        /// <summary>
        /// Sets Version to the current version; the parameterless constructor leaves it 0 until
        /// BinRead fills it.
        /// </summary>
        public FExperimentVariant(string _experimentName, string _variantName, uint _variantWeight, object _variantValue, int _forceIfMinBuildNumberBelow = 0)
        {
            Version = cCurrentVersion;
            ExperimentName = _experimentName;
            VariantName = _variantName;
            VariantWeight = _variantWeight;
            VariantValue = _variantValue;
            ForceIfMinBuildNumberBelow = _forceIfMinBuildNumberBelow;
        }

        /// <summary>
        /// Returns true with the value cast directly when its type matches T; otherwise it tries
        /// Convert.ChangeType, so an int 5 read as float gives 5f. A failed conversion returns
        /// false with the supplied default. Examples are text that does not parse as the requested
        /// number, or a list asked for as any other type.
        /// </summary>
        public bool GetVariantValue<T>(out T variantValue, T defaultVariantValue = default(T))
        {
            Type expectedType = typeof(T);
            Type variantValueType = VariantValue.GetType();

            // Quick out, the value is already stored as the same type so no conversion is necessary.
            if (expectedType == variantValueType)
            {
                variantValue = (T)VariantValue;
                return true;
            }

            try
            {
                T convertedValue = (T)Convert.ChangeType(VariantValue, typeof(T));
                variantValue = convertedValue;
                return true;
            }
            catch
            {
                variantValue = defaultVariantValue;
                return false;
            }
        }

        public bool BinRead(FBinReader reader)
        {
            // Declared outside the try so the catch can log the type name read before the failure.
            string valueTypeFullName = "";
            try
            {
                Version = reader.ReadUInt();

                // Newer versions are refused; version 0 data is accepted and simply carries no
                // build threshold.
                if (Version > cCurrentVersion)
                {
                    FCoreUtil.Warning("FExperimentVariant packet version ({0}) is a higher than we understand ({1})", Version, cCurrentVersion);
                    return false;
                }

                ExperimentName = reader.ReadString();
                VariantName = reader.ReadString();
                VariantWeight = reader.ReadUInt();
                valueTypeFullName = reader.ReadString();
                // The type comes from the stream's own name, so a name that cannot be resolved
                // fails here with an error and false.
                Type valueType = Type.GetType(valueTypeFullName);

                if (valueType == null)
                {
                    FCoreUtil.Error("Experiment variant could not create type: " + valueTypeFullName);
                    return false;
                }

                // The checks compare exact types, so each branch here must mirror a branch in
                // BinWrite, in the same reader and writer pairing.
                if(valueType == typeof(int))
                {
                    VariantValue = reader.ReadInt();
                }
                else if(valueType == typeof(short))
                {
                    VariantValue = reader.ReadShort();
                }
                else if(valueType == typeof(long))
                {
                    VariantValue = reader.ReadLong();
                }
                else if(valueType == typeof(float))
                {
                    VariantValue = reader.ReadFloat();
                }
                else if(valueType == typeof(double))
                {
                    VariantValue = reader.ReadDouble();
                }
                else if(valueType == typeof(bool))
                {
                    VariantValue = reader.ReadBool();
                }
                else if(valueType == typeof(string))
                {
                    VariantValue = reader.ReadString();
                }
                else if(valueType == typeof(List<float>))
                {
                    VariantValue = reader.ReadFloatList(false);
                }
                else if(valueType == typeof(List<double>))
                {
                    VariantValue = reader.ReadDoubleList(false);
                }
                else if(valueType == typeof(List<int>))
                {
                    VariantValue = reader.ReadIntList(false);
                }
                else if(valueType == typeof(List<short>))
                {
                    VariantValue = reader.ReadShortList(false);
                }
                else if(valueType == typeof(List<long>))
                {
                    VariantValue = reader.ReadLongList(false);
                }
                else if(valueType == typeof(List<bool>))
                {
                    VariantValue = reader.ReadBoolList(false);
                }
                else if(valueType == typeof(List<string>))
                {
                    VariantValue = reader.ReadStringList(false);
                }
                else
                {
                    // A resolvable but unlisted type stops the read with false before the build
                    // threshold is read.
                    FCoreUtil.Error("Unsupported type in experiment variant: " + valueType);
                    return false;
                }

                // Force if min build number is available in v1
                if (Version >= 1)
                {
                    ForceIfMinBuildNumberBelow = reader.ReadInt();
                }
                else
                {
                    // Version 0 data has no threshold, and 0 means the variant is never forced.
                    ForceIfMinBuildNumberBelow = 0;
                }
            }
            catch (Exception exception)
            {
                // Any exception from the reader or the casts is turned into a logged false, so
                // callers see one failure signal.
                FCoreUtil.Error("Exception reading experiment variant: " + exception);
                FCoreUtil.Error("valueTypeFullName: " + valueTypeFullName);
                return false;
            }

            return true;
        }

        public void BinWrite(FBinWriter writer)
        {
            writer.Write(cCurrentVersion);

            writer.Write(ExperimentName);
            writer.Write(VariantName);
            writer.Write(VariantWeight);

            // The boxed run-time type picks the branch; for example a value stored as short is
            // written and read back as short, not int.
            Type valueType = VariantValue.GetType();

            // FullName is what BinRead hands to Type.GetType, so the two must agree on the naming.
            writer.Write(valueType.FullName);

            if(valueType == typeof(int))
            {
                writer.Write((int)VariantValue);
            }
            else if (valueType == typeof(short))
            {
                writer.Write((short)VariantValue);
            }
            else if (valueType == typeof(long))
            {
                writer.Write((long)VariantValue);
            }
            else if (valueType == typeof(float))
            {
                writer.Write((float)VariantValue);
            }
            else if (valueType == typeof(double))
            {
                writer.Write((double)VariantValue);
            }
            else if (valueType == typeof(bool))
            {
                writer.Write((bool)VariantValue);
            }
            else if (valueType == typeof(string))
            {
                writer.Write((string)VariantValue);
            }
            else if (valueType == typeof(List<float>))
            {
                writer.Write((List<float>)VariantValue);
            }
            else if (valueType == typeof(List<double>))
            {
                writer.Write((List<double>)VariantValue);
            }
            else if (valueType == typeof(List<int>))
            {
                writer.Write((List<int>)VariantValue);
            }
            else if (valueType == typeof(List<short>))
            {
                writer.Write((List<short>)VariantValue);
            }
            else if (valueType == typeof(List<long>))
            {
                writer.Write((List<long>)VariantValue);
            }
            else if (valueType == typeof(List<bool>))
            {
                writer.Write((List<bool>)VariantValue);
            }
            else if (valueType == typeof(List<string>))
            {
                writer.Write((List<string>)VariantValue);
            }
            else
            {
                // For an unlisted type nothing follows the type name, neither a value nor the
                // threshold; BinRead then rejects that name as unsupported.
                return;
            }

            // Force if min build is available in v1. NB: Server does not write the variant to the client, but it's fine to have this here.
            writer.Write(ForceIfMinBuildNumberBelow);
        }
    }
}
