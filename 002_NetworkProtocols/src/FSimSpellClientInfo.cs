/*
 * Holds a spell's client-side sound, buff effect and projectile names. Init sets each of them to
 * an empty string, and LoadXml overrides those whose attributes are present. DeepCopy makes a
 * separate copy, which is also reachable through IClientInfo.
 */
using System;
using System.Xml;
using UnityEngine;
using TangoSim;


    public class FSimSpellClientInfo : IClientInfo {
        public string SpellInvokeSoundSet { get; protected set; }
        public string SpellInvokeSoundSetVO { get; protected set; }
        public string BuffEffect { get; protected set; }
        public string BuffEffectTag { get; protected set; }
        public string CustomProjectile { get; protected set; }

        public void Init() {
            SpellInvokeSoundSet = String.Empty;
            SpellInvokeSoundSetVO = String.Empty;
            BuffEffect = String.Empty;
            BuffEffectTag = String.Empty;
            CustomProjectile = String.Empty;
        }

        public void LoadXml( XmlElement root ) {
            if ( root == null ) {
                return;
            }

            // The attributes are named SpellInvokeSound and SpellInvokeSoundVO, without the
            // properties' Set suffix. A missing attribute keeps the current value, so Init should
            // run first.
            SpellInvokeSoundSet = root.GetAttrib( "SpellInvokeSound", SpellInvokeSoundSet );
            SpellInvokeSoundSetVO = root.GetAttrib( "SpellInvokeSoundVO", SpellInvokeSoundSetVO );
            BuffEffect = root.GetAttrib( "BuffEffect", BuffEffect );
            BuffEffectTag = root.GetAttrib( "BuffEffectTag", BuffEffectTag );
            CustomProjectile = root.GetAttrib( "CustomProjectile", CustomProjectile );
        }

        /// <summary>
        /// Copies all five properties; a new property has to be added here too.
        /// </summary>
        public FSimSpellClientInfo DeepCopy() {
            return new FSimSpellClientInfo() {
                SpellInvokeSoundSet = SpellInvokeSoundSet,
                SpellInvokeSoundSetVO = SpellInvokeSoundSetVO,
                BuffEffect = BuffEffect,
                BuffEffectTag = BuffEffectTag,
                CustomProjectile = CustomProjectile
            };
        }

        IClientInfo IClientInfo.DeepCopy() {
            return DeepCopy();
        }
    }
