/*
 * Holds per-unit presentation settings for the client: prefab tree names, projectile look, UI and
 * stat display, movement and idle timing, rotation and placement, and effect and sound names. Init
 * fills every property with a default, and LoadXml then overrides any property whose attribute is
 * present on the element. DeepCopy produces a separate instance with the same values. Setters are
 * protected, so outside code changes values only through these methods or a derived class. The
 * explicit IClientInfo.DeepCopy lets code holding only the interface make a copy.
 */
using System.Xml;
using UnityEngine;
using TangoSim;


    public class FSimProtoUnitClientInfo : IClientInfo {

        /// <summary>
        /// A shared static value, separate from the per-instance MovementSpeed that Init sets to 3.
        /// </summary>
        public static float DefaultMovementSpeed = 2.5f;

        public string GOTreeName { get; protected set; }
        public string ProjectileGOTree { get; protected set; }
        public float ProjectileSpeed { get; protected set; }
        public float ProjectileParabolicHeight { get; protected set; }
        public float ProjectilePreUpdate { get; protected set; }
        public bool HasUINode { get; protected set; }
        public bool HideStats { get; protected set; }
        public bool ForceStats { get; protected set; }
        public float MovementSpeed { get; protected set; }
        public bool DefaultMovementSpeedScaling { get; protected set; }
        public float BoredTimeout { get; protected set; }
        public float BoredTimeoutVariance { get; protected set; }
        public bool RandomRotation { get; protected set; }
        public bool NoRotation { get; protected set; }
        public FixVector3 FixedRotation { get; protected set; }
        public bool CenterOnTile { get; protected set; }
        public string DeathFX { get; protected set; }
        public string ExecuteFX { get; protected set; }
        public string DamageTakenSoundSet { get; protected set; }

        /// <summary>
        /// Must run before LoadXml for these defaults to apply, because LoadXml falls back to the
        /// current values. Among the strings, only DamageTakenSoundSet defaults to null rather than
        /// a name or an empty string.
        /// </summary>
        public void Init() {
            GOTreeName = string.Empty;
            ProjectileGOTree = string.Empty;
            ProjectileSpeed = 3f;
            ProjectileParabolicHeight = 1.25f;
            ProjectilePreUpdate = 0.1f;
            HasUINode = true;
            HideStats = false;
            ForceStats = false;
            MovementSpeed = 3f;
            DefaultMovementSpeedScaling = true;
            BoredTimeout = 60.0f;
            BoredTimeoutVariance = 20.0f;
            RandomRotation = false;
            NoRotation = false;
            FixedRotation = FixVector3.zero;
            CenterOnTile = false;
            DeathFX = "GenericDeathPoof";
            ExecuteFX = "GenericExecutePoof";
            DamageTakenSoundSet = null;
        }

        /// <summary>
        /// A null element leaves every value as it is. Each GetAttrib receives the current value as
        /// its fallback, so a missing attribute keeps it: with no ProjectileSpeed attribute, the 3
        /// set by Init stays.
        /// </summary>
        public void LoadXml( XmlElement root ) {
            if ( root == null ) {
                return;
            }

            // Attribute names match the property names except here, where the attribute is GOTree.
            GOTreeName = root.GetAttrib( "GOTree", GOTreeName );
            ProjectileGOTree = root.GetAttrib( "ProjectileGOTree", ProjectileGOTree );
            ProjectileSpeed = root.GetAttrib( "ProjectileSpeed", ProjectileSpeed );
            ProjectileParabolicHeight = root.GetAttrib( "ProjectileParabolicHeight", ProjectileParabolicHeight );
            ProjectilePreUpdate = root.GetAttrib( "ProjectilePreUpdate", ProjectilePreUpdate );
            HasUINode = root.GetAttrib( "HasUINode", HasUINode );
            HideStats = root.GetAttrib( "HideStats", HideStats );
            ForceStats = root.GetAttrib( "ForceStats", ForceStats );
            MovementSpeed = root.GetAttrib( "MovementSpeed", MovementSpeed );
            DefaultMovementSpeedScaling = root.GetAttrib( "DefaultMovementSpeedScaling", DefaultMovementSpeedScaling );
            BoredTimeout = root.GetAttrib( "BoredTimeout", BoredTimeout );
            BoredTimeoutVariance = root.GetAttrib( "BoredTimeoutVariance", BoredTimeoutVariance );
            RandomRotation = root.GetAttrib( "RandomRotation", RandomRotation );
            NoRotation = root.GetAttrib( "NoRotation", NoRotation );
            FixedRotation = root.GetAttrib( "FixedRotation", FixedRotation );
            CenterOnTile = root.GetAttrib( "CenterOnTile", CenterOnTile );
            DeathFX = root.GetAttrib( "DeathFX", DeathFX );
            ExecuteFX = root.GetAttrib( "ExecuteFX", ExecuteFX );
            DamageTakenSoundSet = root.GetAttrib( "DamageTakenSoundSet", DamageTakenSoundSet );
        }

        /// <summary>
        /// Copies all 19 properties. A new property has to be added here as well as to Init and
        /// LoadXml, or copies will lose it.
        /// </summary>
        public FSimProtoUnitClientInfo DeepCopy() {
            return new FSimProtoUnitClientInfo() {
                GOTreeName = GOTreeName,
                ProjectileGOTree = ProjectileGOTree,
                ProjectileSpeed = ProjectileSpeed,
                ProjectilePreUpdate = ProjectilePreUpdate,
                ProjectileParabolicHeight = ProjectileParabolicHeight,
                HasUINode = HasUINode,
                HideStats = HideStats,
                ForceStats = ForceStats,
                MovementSpeed = MovementSpeed,
                DefaultMovementSpeedScaling = DefaultMovementSpeedScaling,
                BoredTimeout = BoredTimeout,
                BoredTimeoutVariance = BoredTimeoutVariance,
                RandomRotation = RandomRotation,
                NoRotation = NoRotation,
                FixedRotation = FixedRotation,
                CenterOnTile = CenterOnTile,
                DeathFX = DeathFX,
                ExecuteFX = ExecuteFX,
                DamageTakenSoundSet = DamageTakenSoundSet
            };
        }

        /// <summary>
        /// The explicit interface form returns the typed copy as an IClientInfo.
        /// </summary>
        IClientInfo IClientInfo.DeepCopy() {
            return DeepCopy();
        }
    }
