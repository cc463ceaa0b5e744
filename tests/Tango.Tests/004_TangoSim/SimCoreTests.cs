/*
 * Checks the building blocks beneath the simulation one at a time. These are Fix64 arithmetic, the
 * FRandom stream and its saved state, FBinWriter and FBinReader round trips with chunks and enums,
 * savegame references that keep object identity, the keyed encrypt and decrypt pair, and spell,
 * effect and int objects kept through a savegame. Each test writes with one side and reads with
 * the other in the same process. The tests therefore check that the two sides agree, not that they
 * produce a fixed byte layout.
 */
using System;
using System.Collections.Generic;
using System.Text;
using BXPCoreUtil;
using Xunit;

namespace Tango.Tests
{
    /// <summary>
    /// The rules the simulation's determinism, savegames and network framing rest on.
    /// </summary>
    public class SimCoreTests
    {
        [Fact]
        public void Fix64IsExactFixedPoint()
        {
            // 1.5 × 2.25 = 3.375 is exact in binary fractions, so the fixed-point product must
            // equal the converted constant with no tolerance.
            Assert.Equal((Fix64)3.375, (Fix64)1.5 * (Fix64)2.25);
            Assert.Equal((Fix64)(-0.75), (Fix64)1.5 / (Fix64)(-2));
            // Floor rounds toward negative infinity, so -1.5 gives -2 rather than the -1 that
            // truncation would give.
            Assert.Equal(-2, Fix64.FloorToInt((Fix64)(-1.5)));
            Assert.Equal(2, Fix64.CeilToInt((Fix64)1.25));
            Assert.Equal((Fix64)4, Fix64.Sqrt((Fix64)16));
            // One third has no exact fixed-point value, so multiplying it back by 3 does not give
            // exactly one.
            Assert.NotEqual(Fix64.One, Fix64.One / (Fix64)3 * (Fix64)3);
            // Division by zero throws as integer division does, instead of yielding an infinity as
            // floats would.
            Assert.Throws<DivideByZeroException>(() => Fix64.One / Fix64.Zero);
        }

        [Fact]
        public void FRandomRepeatsItsStreamAndResumesFromASave()
        {
            var a = new FRandom(42);
            var b = new FRandom(42);
            for (int i = 0; i < 50; ++i)
                Assert.Equal(a.NextInt(), b.NextInt());

            var writer = new FBinWriter();
            a.Save(writer);
            // The resumed generator starts from a different seed, so any match afterwards can come
            // only from the loaded state.
            var resumed = new FRandom(7);
            resumed.Load(new FBinReader(writer.GetBytes()));
            var seen = new HashSet<int>();
            for (int i = 0; i < 200; ++i)
            {
                // Both bounds are inclusive: over 200 draws the set check below requires 1, 2 and
                // 3 to appear and nothing else.
                int value = a.RangeInt(1, 3);
                Assert.Equal(value, resumed.RangeInt(1, 3));
                seen.Add(value);
            }
            Assert.Equal(new HashSet<int> { 1, 2, 3 }, seen);
        }

        /// <summary>
        /// Red sits at index 0 here but at index 2 in ColorsReordered, so reading back Red shows
        /// that ReadEnum matches by name and not by position.
        /// </summary>
        enum Colors { Red, Green }
        enum ColorsReordered { Blue, Green, Red }

        [Fact]
        public void BinaryReaderReadsWhatTheWriterWrote()
        {
            var writer = new FBinWriter();
            // A null string reads back as null.
            writer.Write((string)null);
            writer.Write("héllo");
            // A null list reads back as an empty list, not as null.
            writer.Write((List<int>)null);
            writer.WriteEnum(Colors.Red);
            writer.BeginChunk("Extra");
            writer.Write(123);
            writer.Write(456);
            writer.EndChunk("Extra");
            writer.Write(new FPoint2(3, 4));

            var reader = new FBinReader(writer.GetBytes());
            Assert.Null(reader.ReadString());
            Assert.Equal("héllo", reader.ReadString());
            Assert.Empty(reader.ReadIntList(false));
            Assert.Equal(ColorsReordered.Red, reader.ReadEnum(ColorsReordered.Blue));
            // A chunk of another name returns false and consumes nothing, since the next call
            // still finds Extra.
            Assert.False(reader.BeginChunk("Other", false));
            Assert.True(reader.BeginChunk("Extra"));
            Assert.Equal(123, reader.ReadInt());
            // This skips the unread 456, so the next read lands on the point written after
            // EndChunk.
            reader.SkipRestOfChunk("Extra");
            Assert.Equal(new FPoint2(3, 4), reader.ReadFPoint2());
        }

        /// <summary>
        /// GetVersion in LoadInternal is asserted to return this 3 while loading.
        /// </summary>
        [SaveVersion(3)]
        public class Node : ISaveRef
        {
            public string Name;
            public Node Next;
            public Node Shared;

            public void SaveInternal(FSavegameWriter writer)
            {
                writer.Write(Name);
                // References go through WriteRef, so the cycle between a and b and the shared node
                // come back as references, as the test below checks.
                FSaveRef.WriteRef(writer, Next);
                FSaveRef.WriteRef(writer, Shared);
            }

            public void LoadInternal(FSavegameReader reader)
            {
                Assert.Equal(3, reader.GetVersion(typeof(Node)));
                Name = reader.ReadString();
                Next = FSaveRef.ReadRef<Node>(reader);
                Shared = FSaveRef.ReadRef<Node>(reader);
            }
        }

        [Fact]
        public void SavegameRefsComeBackAsTheSameObjects()
        {
            var shared = new Node { Name = "shared" };
            var a = new Node { Name = "a", Shared = shared };
            var b = new Node { Name = "b", Next = a, Shared = shared };
            // a and b now point at each other, and both also hold shared.
            a.Next = b;

            var writer = new FBinWriter();
            using (var savegame = new FSavegameWriter(writer, false, "Test", FSavegameCompressionMode.None))
                FSaveRef.WriteRefList(savegame, new List<Node> { a, b, shared });

            // A reader expecting a different savegame name rejects the data with
            // InvalidDataException.
            Assert.Throws<System.IO.InvalidDataException>(() => new FSavegameReader(new FBinReader(writer.GetBytes()), true, "Other"));
            List<Node> nodes;
            using (var savegame = new FSavegameReader(new FBinReader(writer.GetBytes()), true, "Test"))
                nodes = FSaveRef.ReadRefList<Node>(savegame);

            Assert.Equal("a", nodes[0].Name);
            // Same checks object identity, so the cycle and the shared node must resolve to the
            // loaded objects themselves and not to copies.
            Assert.Same(nodes[1], nodes[0].Next);
            Assert.Same(nodes[0], nodes[1].Next);
            Assert.Same(nodes[2], nodes[0].Shared);
            Assert.Same(nodes[2], nodes[1].Shared);
        }

        [Fact]
        public void SimpleDecryptUndoesSimpleEncryptAndRefusesAnythingElse()
        {
            byte[] key = Encoding.UTF8.GetBytes("client key");
            byte[] auth = Encoding.UTF8.GetBytes("auth key");
            byte[] message = Encoding.UTF8.GetBytes("a game server message longer than one key block");

            byte[] sealedBytes = FCoreUtil.SimpleEncrypt(message, key, auth);
            Assert.Equal(message, FCoreUtil.SimpleDecrypt(sealedBytes, key, auth));
            // A wrong auth key makes decrypt return null instead of a wrong plaintext.
            Assert.Null(FCoreUtil.SimpleDecrypt(sealedBytes, key, Encoding.UTF8.GetBytes("other")));
            // Flipping a single bit of the sealed bytes also makes decrypt return null.
            sealedBytes[3] ^= 1;
            Assert.Null(FCoreUtil.SimpleDecrypt(sealedBytes, key, auth));
        }

        [Fact]
        public void SavedSpellEffectAndIntKeepTheirFieldsThroughASavegame()
        {
            var spellXml = new System.Xml.XmlDocument();
            spellXml.LoadXml("<Spell Name=\"Ward\" BuffEffectTag=\"Shielded\" BuffEffect=\"ShieldGlow\"/>");
            var spell = new TangoSim.FSimSpell();
            Assert.True(spell.LoadXml(spellXml.DocumentElement, "Tile", TangoSim.FSimSpell.OwnerTypes.None, null));
            var xml = new System.Xml.XmlDocument();
            xml.LoadXml("<Effect Variable=\"Count\" Value=\"2\" Op=\"Add\"/>");
            var effect = new TangoSim.FSimEffectModifyVariable();
            Assert.True(effect.LoadXml(xml.DocumentElement));
            var writer = new FBinWriter();
            using (var savegame = new FSavegameWriter(writer, false, "Test", FSavegameCompressionMode.None))
            {
                // All three objects go into one savegame and are read back in the same order, each
                // read typed to match its write.
                FSaveRef.WriteRef(savegame, spell);
                FSaveRef.WriteRef(savegame, effect);
                FSaveRef.WriteRef(savegame, new TangoSim.FSimInt("BaseDamage", 2, 0, null));
            }

            using (var savegame = new FSavegameReader(new FBinReader(writer.GetBytes()), true, "Test"))
            {
                var loadedSpell = FSaveRef.ReadRef<TangoSim.FSimSpell>(savegame);
                Assert.Equal("Shielded", loadedSpell.BuffEffectTag);
                Assert.Equal("ShieldGlow", loadedSpell.BuffEffect);
                Assert.Equal(TangoSim.FSimEffect.Ops.Add, FSaveRef.ReadRef<TangoSim.FSimEffectModifyVariable>(savegame).Op);
                var loaded = FSaveRef.ReadRef<TangoSim.FSimInt>(savegame);
                Assert.Equal(0, loaded.AddAdd(null, TangoSim.FSimID.Invalid, -5));
            }
        }
    }
}
