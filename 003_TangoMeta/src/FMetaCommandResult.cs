/*
 * Holds the outcome of one command: a validity, an optional player delta, experiment and
 * server-tuned variable data with flags saying whether to apply them, a detail string and lines of
 * text output. Subclasses add their own fields through ChildBinRead and ChildBinWrite, and a type
 * hash in the header lets BinRead recreate the right subclass. The writer always emits the version
 * 3 base layout, while the reader accepts versions 0 to 3 and skips fields that older versions did
 * not have. mResultSource exists only at runtime: the command's Execute sets it on clients,
 * PostExecute reads it, and it is not part of the wire format.
 */
using System;
using System.Collections.Generic;
using System.Text;
using TangoSim;
using TangoMeta;


    public class FMetaCommandResult
    {
        /// <summary>
        /// Header version always written by BinWrite; BinRead rejects anything higher and returns
        /// null.
        /// </summary>
        private const ushort cCurrentBaseBinaryVersion = 3;
        /// <summary>
        /// Version thresholds used by BinRead: update flags appear from version 3, the variant
        /// dictionaries from version 2, and the player stats document is present only below version
        /// 1.
        /// </summary>
        private const ushort cAddUpdateFlags = 3;
        private const ushort cAddSTVAndExperimentsVersion = 2;
        private const ushort cRemovePlayerStatsVersion = 1;

        protected MetaResultSource mResultSource;
        /// <summary>
        /// Version the result was read with, stored by BinRead; BinWrite still writes the current
        /// version.
        /// </summary>
        protected ushort mBaseBinaryVersion;

        //  ------------------------------------------------------------------
        /// <summary>
        /// A new successful result.
        /// </summary>
        /// <returns></returns>
        //  ------------------------------------------------------------------
        public static FMetaCommandResult Success
        {
            get
            {
                // A new instance on every access, so callers can change it, as
                // FMetaCommand.Success does with PlayerDelta, without affecting other results.
                return new FMetaCommandResult(FMetaCommandValidity.Success);
            }
        }

        //  ------------------------------------------------------------------
        /// <summary>
        /// A new result whose outcome is left to the server.
        /// </summary>
        /// <returns></returns>
        //  ------------------------------------------------------------------
        public static FMetaCommandResult Unpredictable
        {
            get
            {
                // Also a fresh instance per access, for the same reason as Success.
                return new FMetaCommandResult(FMetaCommandValidity.Unpredictable);
            }
        }

        //  ------------------------------------------------------------------
        //  ------------------------------------------------------------------
        public FMetaCommandValidity Validity { get; set; }

        //  ------------------------------------------------------------------
        //  ------------------------------------------------------------------
        public FMetaCommandDelta PlayerDelta { get; set; }

        //  ------------------------------------------------------------------
        //  ------------------------------------------------------------------
        public bool UpdateExperimentVariants { get; set; }

        //  ------------------------------------------------------------------
        //  ------------------------------------------------------------------
        public bool UpdateServerTunedVariables { get; set; }

        //  ------------------------------------------------------------------
        //  ------------------------------------------------------------------
        public Dictionary<string, FExperimentVariant> ExperimentVariants { get; set; }


        //  ------------------------------------------------------------------
        //  ------------------------------------------------------------------
        public Dictionary<string, FServerTunedVariable> ServerTunedVariables { get; set; }

        //  ------------------------------------------------------------------
        //  ------------------------------------------------------------------
        public string Detail { get; set; }

        //  ------------------------------------------------------------------
        //  ------------------------------------------------------------------
        public List<string> GenericOutput { get; set; }

        //  ------------------------------------------------------------------
        //  ------------------------------------------------------------------
        public FMetaCommandResult()
        {
            // GenericOutput starts as an empty list, so lines can be added without creating it
            // first.
            GenericOutput = new List<string>();
        }

        //  ------------------------------------------------------------------
        //  ------------------------------------------------------------------
        public FMetaCommandResult(FMetaCommandValidity validity, string detail = null, Dictionary<string, FExperimentVariant> experimentVariants = null, 
            Dictionary<string, FServerTunedVariable> serverTunedVariables = null)
            : this()
        {
            Detail = detail;
            Validity = validity;
            // Each update flag mirrors whether its dictionary was supplied: an empty dictionary
            // still sets the flag, while null leaves it false.
            UpdateServerTunedVariables = serverTunedVariables != null;
            UpdateExperimentVariants = experimentVariants != null;
            ExperimentVariants = experimentVariants;
            ServerTunedVariables = serverTunedVariables;
        }

        public bool WasSuccessful()
        {
            // Success is decided by the validity object; a null Validity throws
            // NullReferenceException here, which FMetaCommand.Execute avoids by replacing null
            // with InternalError.
            return Validity.IsSuccess;
        }

        //  ------------------------------------------------------------------
        //  ------------------------------------------------------------------
        public void SetSource(MetaResultSource source)
        {
            mResultSource = source;
        }

        public MetaResultSource GetSource()
        {
            return mResultSource;
        }

        //  ------------------------------------------------------------------
        //  ------------------------------------------------------------------
        public FMetaCommandDelta GetOrCreatePlayerDelta()
        {
            // Created on demand, so a result carries a delta only once something asks for one.
            if (PlayerDelta == null)
            {
                PlayerDelta = new FMetaCommandDelta();
            }

            return PlayerDelta;
        }

        //  ------------------------------------------------------------------
        //  ------------------------------------------------------------------
        public byte[] ToByteArray()
        {
            // Serializes the full result, header and subclass payload included; FromByteArray
            // reverses it.
            FBinWriter writer = new FBinWriter();
            BinWrite(writer);

            return writer.GetBytes();
        }

        //  ------------------------------------------------------------------
        //  ------------------------------------------------------------------
        public static FMetaCommandResult FromByteArray(byte[] bytes)
        {
            // Returns null under the same conditions as BinRead.
            FBinReader reader = new FBinReader(bytes);
            return BinRead(reader);
        }

        //  ------------------------------------------------------------------
        //  ------------------------------------------------------------------
        public static List<FMetaCommandResult> BinReadList(FBinReader reader, bool nullForEmpty = false)
        {
            if (reader == null)
            {
                return null;
            }

            List<FMetaCommandResult> list;
            int count = reader.ReadInt();
            // With nullForEmpty, a zero or negative count gives null; otherwise such a count gives
            // an empty list.
            if (count <= 0 && nullForEmpty == true)
            {
                list = null;
            }
            else
            {
                list = new List<FMetaCommandResult>();
                for (Int32 i = 0; i < count; ++i)
                {
                    FMetaCommandResult child = BinRead(reader);
                    list.Add(child);
                }
            }

            return list;
        }
        //  ------------------------------------------------------------------
        //  ------------------------------------------------------------------
        public static void BinWriteList(FBinWriter writer, List<FMetaCommandResult> list)
        {
            if (writer == null)
            {
                return;
            }

            // A null list is written as count 0 and reads back as empty, or as null with
            // nullForEmpty.
            int count = (list == null) ? 0 : list.Count;
            writer.Write(count);

            for (Int32 i = 0; i < count; ++i)
            {
                list[i].BinWrite(writer);
            }
        }

        //  ------------------------------------------------------------------
        //  ------------------------------------------------------------------
        public static FMetaCommandResult BinRead(FBinReader reader)
        {
            // Header: ushort version, then a ulong type hash that picks the concrete subclass to
            // create, then the base fields.
            ushort baseBinaryVersion = reader.ReadUshort();
            if (baseBinaryVersion > cCurrentBaseBinaryVersion)
            {
                FCoreUtil.Warning("FServerHello packet version ({0}) is a higher than we understand ({1})", baseBinaryVersion, cCurrentBaseBinaryVersion);
                return null;
            }

            ulong hash = reader.ReadUlong();
            FMetaCommandResult result = TypeHashManager.Create<FMetaCommandResult>(hash);
            // The version read is kept on the instance; BinWrite ignores it and always writes
            // version 3.
            result.mBaseBinaryVersion = baseBinaryVersion;
            result.Validity = reader.ReadBinaryObject<FMetaCommandValidity>();
            result.PlayerDelta = reader.ReadBinaryObject<FMetaCommandDelta>(true);

            // Update flag added in version 3:
            if (baseBinaryVersion >= cAddUpdateFlags)
            {
                // Below version 3 the flags are not in the stream, so they keep the values of the
                // freshly created instance.
                result.UpdateExperimentVariants = reader.ReadBool();
                result.UpdateServerTunedVariables = reader.ReadBool();
            }

            // Experiment variant data added in version 2
            if (baseBinaryVersion >= cAddSTVAndExperimentsVersion)
            {
                // Versions 0 and 1 carry no dictionaries, so these properties are left unset.
                result.ExperimentVariants = reader.ReadStringBinaryObjectDictionary<FExperimentVariant>(true);
                result.ServerTunedVariables = reader.ReadStringBinaryObjectDictionary<FServerTunedVariable>(true);
            }
            result.Detail = reader.ReadNullableString();
            result.GenericOutput = reader.ReadStringList();


            // Only version 0 streams still contain a player stats document. It is read to keep the
            // stream aligned and handed on only to results implementing
            // IMetaCommandResultStateProvider; otherwise it is dropped.
            if (baseBinaryVersion < cRemovePlayerStatsVersion)
            {
                TangoPlayerStatsDocument stats = reader.ReadBinaryObject<TangoPlayerStatsDocument>(true);
                // Not our problem because this is for stats, currently server to client and client ignores it
                if (result is IMetaCommandResultStateProvider)
                {
                    ((IMetaCommandResultStateProvider)result).PlayerStats = stats;
                }
            }

            // The subclass payload is read last, and a false return discards the whole result.
            if (result.ChildBinRead(reader) == false)
            {
                return null;
            }

            return result;
        }

        //  ------------------------------------------------------------------
        //  ------------------------------------------------------------------
        public void BinWrite(FBinWriter writer)
        {
            // Order must match the version 3 path of BinRead: version, hash, validity, delta, both
            // update flags, both dictionaries, detail, output, then the subclass payload.
            writer.Write(cCurrentBaseBinaryVersion);
            ulong hash = TypeHashManager.GetHashForType(typeof(FMetaCommandResult), GetType());
            writer.Write(hash);

            writer.Write(Validity);
            writer.Write(PlayerDelta, true);

            // update flag added in version 3
            writer.Write(UpdateExperimentVariants);
            writer.Write(UpdateServerTunedVariables);

            // Experiment variant data added in version 2
            writer.WriteStringBinaryObjectDictionary(ExperimentVariants, false);
            writer.WriteStringBinaryObjectDictionary(ServerTunedVariables, false);

            writer.WriteNullableString(Detail);
            writer.Write(GenericOutput);
            
            ChildBinWrite(writer);
        }

        /// <summary>
        /// The default reads nothing. Subclasses with extra fields override both methods and call
        /// these base versions first, as the season rollover result does.
        /// </summary>
        protected virtual bool ChildBinRead(FBinReader reader)
        {
            return true;
        }

        protected virtual void ChildBinWrite(FBinWriter writer)
        {
        }
    }
