using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

using UnityEngine;

public partial class FGOTreeManager {
	/// <summary>
	/// Lists the prefab and anim defs a recipe needs by running its build method in enumeration
	/// mode, where every helper records names and builds nothing. Results are added to the caller's
	/// sets; an unknown name or a throwing recipe adds nothing.
	/// </summary>
	public static void EnumerateObject(string name, ref HashSet<string> prefabs, ref HashSet<FAnimDef> anims) {
		if (!mBuilders.ContainsKey(name)) {
			return;
		}
		FGOTreeBuilder temp_builder = mBuilders[name];
		if (temp_builder == null || temp_builder.BuildMethod == null) {
			return;
		}

		try {
			// Execute build method with blank values, this will end up
			// listing out all the inner prefab names with no output
			// into the game object.
			mEnumeratedPrefabs.Clear();
			mEnumeratedAnimDefs.Clear();
			// Must be set before the build method runs; Build returns null in this mode, so nested
			// recipes are not entered and their contents are not listed.
			mEnumerationMode = true;
			FGOTreeEnumerationItem tempItem = new FGOTreeEnumerationItem();
			tempItem.CrystalVanityID = 0;
			tempItem.Relationship = Relationship.Player;
			temp_builder.BuildMethod(tempItem);

			// Copy them out so later calls don't confuse the results
			prefabs.UnionWith(mEnumeratedPrefabs);
			anims.UnionWith(mEnumeratedAnimDefs);
			// Cleared before copying out would make later helpers touch a null tree; the catch
			// also clears the flag so one bad recipe cannot leave the manager stuck in
			// enumeration.
			mEnumerationMode = false;

			// Clean up for sanity
			mEnumeratedPrefabs.Clear();
			mEnumeratedAnimDefs.Clear();
		}
		catch (Exception) {
			mEnumerationMode = false;
		}
	}

	public static void Init() {
		// Runs every static method of this class marked GOTreeInit, in reflection order; each is
		// expected to call Define. Methods are invoked with no arguments.
		MethodInfo[] allMethods = typeof(FGOTreeManager).GetMethods(BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public);
		foreach (var method in allMethods) {
			if (method.GetCustomAttributes(typeof(GOTreeInit), false).Length > 0) {
				method.Invoke(null, null);
			}
		}
	}

	/// <summary>
	/// First definition wins; a second Define with the same name is silently ignored.
	/// </summary>
	public static void Define(string name, FGOTreeBuilder.BuildMethodDelegate buildMethod) {
		if (mBuilders.Get(name) != null) {
			return;
		}
		mBuilders.Add(name, new FGOTreeBuilder(buildMethod));
	}

	public static FGOTreeBuilder GetBuilder(string name) {
		FGOTreeBuilder temp_builder = mBuilders.Get(name);
		return temp_builder;
	}

	public static bool IsLeftFacing() {
		if (mTempItem == null) {
			return false;
		}
		return mTempItem.IsLeftFacing;
	}

	/// <summary>
	/// Throws when the prefab is missing, which makes Build return null. With mirrorX the clone
	/// sits under an unmirrored holder, so Base is the holder and NonHolderBase the flipped model;
	/// attachments and post-processing use NonHolderBase.
	/// </summary>
	public static GameObject Base(string name, bool mirrorX = false, string attachToMeshName = null) {
		if (mEnumerationMode) {
			mEnumeratedPrefabs.Add(name);
			return null;
		}

		mTempTreeInstance.BasePrefab = FUtil.LoadPrefab(name);

		// Alert that we can't possibly build a tree with a missing prefab
		if (mTempTreeInstance.BasePrefab == null) {
			throw new Exception("Can't build GOTree with missing prefab: " + name);
		}

		// Clone prefab into scene
		if (mirrorX) {
			// Create the holder and transform it
			mTempTreeInstance.Base = new GameObject();
			mTempTreeInstance.Base.transform.position = mPosition;

			// Clone it and add it into game world
			GameObject temp_clone = mTempTreeInstance.BasePrefab.Clone();
			temp_clone.transform.parent = mTempTreeInstance.Base.transform;
			mTempTreeInstance.Base.name = temp_clone.name + " holder";
			mTempTreeInstance.NonHolderBase = temp_clone;

			// Now mirror it
			Vector3 temp_scale = temp_clone.transform.localScale;
			// Negative X scale mirrors the model, for example (1,1,1) becomes (-1,1,1), while the
			// holder keeps the world position.
			temp_clone.transform.localScale = new Vector3(-temp_scale.x, temp_scale.y, temp_scale.z);
			temp_clone.transform.localPosition = Vector3.zero;
		}
		else {
			mTempTreeInstance.Base = mTempTreeInstance.BasePrefab.Clone(mPosition);
			mTempTreeInstance.NonHolderBase = mTempTreeInstance.Base;
		}

		// Grab default mesh name so that attachments will be positioned correctly
		SkinnedMeshRenderer temp_renderer = mTempTreeInstance.BasePrefab.GetComponentInChildrenWithInactive<SkinnedMeshRenderer>(attachToMeshName);
		if (temp_renderer != null) {
			mDefaultMeshName = temp_renderer.name;
		}

		// Return the base game object
		return mTempTreeInstance.Base;
	}

	public static void ReplaceTexture(string oldTexture, string newTexture) {
		if (mEnumerationMode) {
			return;
		}

		GameObject target_obj = mTempTreeInstance.Base;
		mTempReplaceTextures.Add(new FReplaceTextureEntry(target_obj, oldTexture, newTexture, string.Empty));
	}

	public static void ReplaceMaterial(string oldMaterial, string newMaterial) {
		if (mEnumerationMode) {
			return;
		}

		GameObject target_obj = mTempTreeInstance.Base;
		mTempReplaceMaterials.Add(new FReplaceMaterialEntry(target_obj, oldMaterial, newMaterial, string.Empty));
	}

	public static GameObject Attachment(string attachPointName, string attachmentName) {
		if (mEnumerationMode) {
			return null;
		}

		return mTempTreeInstance.NonHolderBase.AddAttachment(attachPointName, attachmentName, mTempTreeInstance.BasePrefab, false);
	}

	public static GameObject SkinnedAttachmentOrBase(string attachmentName, string attachToMeshName = null) {
		if (mEnumerationMode) {
			mEnumeratedPrefabs.Add(attachmentName);
			return null;
		}
		// Outside enumeration this replaces the tree's Base, so it must come before anything that
		// uses Base.
		return Base(attachmentName, false, null);
	}

	public static GameObject SkinnedAttachment(string attachmentName, string attachToMeshName, params string[] tags) {
		if (mEnumerationMode) {
			mEnumeratedPrefabs.Add(attachmentName);
			return null;
		}

		// NOTE: If we didn't pass in the name of a Skinned Mesh to attach to, fall back to
		//       the default mesh.
		if (attachToMeshName == null) {
			attachToMeshName = mDefaultMeshName;
		}

		GameObject temp_obj = null;
		bool loadFromGOTree = false;

		List<string> boneNameList = null;
		string skinningSlot = null;

		// Look for our special LoadFromGOTree tag, which gives it special
		// powers on how to load the goTree subsets within for storing the
		// bonelist.
		if (tags != null && tags.Length > 1) {
			for (int i = 0; i < tags.Length; ++i) {
				if (tags[i] == "LoadFromGOTree") {
					loadFromGOTree = true;
					break;
				}
			}

			// Is this the secret ninja technique?
			if (loadFromGOTree && tags != null && tags.Length > 0) {
				// Replace various state that initiates this new GOTree build
				FVisGear temp_gear = new FVisGear();
				FGOTreeInstance backupTempTreeInstance = mTempTreeInstance;
				FGOTreeItemInterface backupTempItem = mTempItem;
				string backupDefaultMeshName = mDefaultMeshName;
				string backupBaseSlotName = mBaseSlotName;
				bool backupAttachmentPhase = mAttachmentPhase;
				Vector3 backupPosition = mPosition;
				// This nested Build resets mTempTreeInstance and the other temporaries and nulls
				// them on exit, so each one is saved above and restored here before the outer
				// build goes on.
				FGOTreeInstance innerGOTree = Build(attachmentName, temp_gear, FRandom.Generic);
				mTempTreeInstance = backupTempTreeInstance;
				mTempItem = backupTempItem;
				mDefaultMeshName = backupDefaultMeshName;
				mBaseSlotName = backupBaseSlotName;
				mAttachmentPhase = backupAttachmentPhase;
				mPosition = backupPosition;

				// If we didn't load an inner GOTree, abort because we have no base
				if (innerGOTree == null) {
					return null;
				}

				// From now on, we only know about the root Base
				temp_obj = innerGOTree.Base;

				// Look up the slot bone names registered on the base, if any.
				FSlotBoneNames temp_slotbonenames = mTempTreeInstance.Base.GetComponent<FSlotBoneNames>();
				if (temp_slotbonenames != null) {
					// Start by comparing with the most exact tags they can specify first
					for (int i = 0; i < tags.Length; ++i) {
						string possibleSkinningSlot = tags[i];
						boneNameList = temp_slotbonenames.GetBoneNamesForSlot(possibleSkinningSlot);
						if (boneNameList != null) {
							skinningSlot = possibleSkinningSlot;
							break;
						}
					}
				}

				// Looks like we have a skinning slot to containerize the child prefab's
				// bones with.
				if (skinningSlot != null && boneNameList != null && loadFromGOTree) {
					mTempTreeInstance.NonHolderBase.AddSkinnedAttachment(temp_obj, attachToMeshName, skinningSlot, boneNameList);
				}
			}
		}

		// NOTE: Another possibility is that we're trying to create an inner GOTree
		//       and then fall-back to creating it as a prefab. This would be the case
		//       of an FVisGear where it knows it's in the GOTree and is has Artist Defined
		//       data, but the item contains an FGolem or FDroid which are not yet supporting
		//       an FGOTree implementation.
		if (temp_obj == null && !loadFromGOTree) {
			temp_obj = mTempTreeInstance.NonHolderBase.AddSkinnedAttachment(attachmentName, attachToMeshName, skinningSlot, boneNameList);
		}

		// It didn't work either way so bail out
		if (temp_obj == null) {
			return null;
		}

		// Now go through the tags they provided and add them to the skinned attachment
		if (tags != null) {
			foreach (string tag in tags) {
				temp_obj.AddSkinnedAttachmentTag(tag);
			}

			// We have a non-empty list of tags, so we can go ahead and use it to come up
			// with a slot name to register the attachment to the outermost NonHolderBase
			// object.
			if (attachToMeshName.Valid() && tags.Length > 0) {
				string firstTag = tags[0];
				FSlotBoneNames temp_slotbonenames = mTempTreeInstance.NonHolderBase.GetOrCreateComponent<FSlotBoneNames>();
				if (temp_slotbonenames != null) {
					temp_slotbonenames.AddSlotMeshName(firstTag, attachToMeshName);
				}
			}
		}

		return temp_obj;
	}
	public static GameObject SlotBoneNames(string slotName, params string[] boneNameList) {
		if (mEnumerationMode) {
			return null;
		}

		// Get or create an auto-rigging-slot bone name list, which tags
		// the incoming bonenames with a slot name, so that later attachments
		// may use this specific bone name list.
		FSlotBoneNames temp_slotbonenames = mTempTreeInstance.Base.GetOrCreateComponent<FSlotBoneNames>();
		if (temp_slotbonenames != null) {
			temp_slotbonenames.AddSlotInfo(slotName, boneNameList);
		}
		return null;
	}

	public static void Anchor(float x, float y, float z) {
		if (mEnumerationMode) {
			return;
		}

		// GOTreeReference objects are a part of a different build phase, ignore it.
		if (mAttachmentPhase) {
			return;
		}

		// Stored negated: Anchor(0, 1, 0) gives an offset of (0, -1, 0).
		mTempTreeInstance.AnchorOffset = new Vector3(-x, -y, -z);
	}

	public static void CanonicalSize(float x, float y, float z) {
		if (mEnumerationMode) {
			return;
		}

		// GOTreeReference objects are a part of a different build phase, ignore it.
		if (mAttachmentPhase) {
			return;
		}

		mTempTreeInstance.CanonicalSize = new Vector3(x, y, z);
	}

	public static void TransformColor1(Color color, GameObject root = null, string materialName = null) {
		if (mEnumerationMode) {
			return;
		}

		// GOTreeReference objects are a part of a different build phase, ignore it.
		if (mAttachmentPhase) {
			return;
		}

		mTempTransformColors.Add(new FTransformColorEntry(1, color, root, materialName));
	}

	public static void TransformColor2(Color color, GameObject root = null, string materialName = null) {
		if (mEnumerationMode) {
			return;
		}

		// GOTreeReference objects are a part of a different build phase, ignore it.
		if (mAttachmentPhase) {
			return;
		}

		mTempTransformColors.Add(new FTransformColorEntry(2, color, root, materialName));
	}

	public static void TransformColor3(Color color, GameObject root = null, string materialName = null) {
		if (mEnumerationMode) {
			return;
		}

		// GOTreeReference objects are a part of a different build phase, ignore it.
		if (mAttachmentPhase) {
			return;
		}

		mTempTransformColors.Add(new FTransformColorEntry(3, color, root, materialName));
	}

	/// <summary>
	/// The string overloads check the flags themselves too, since GetColorByNameOrHex would
	/// otherwise run its lookup needlessly.
	/// </summary>
	public static void TransformColor1(string hexColor, GameObject root = null, string materialName = null) {
		if (mEnumerationMode) {
			return;
		}

		// GOTreeReference objects are a part of a different build phase, ignore it.
		if (mAttachmentPhase) {
			return;
		}

		TransformColor1(GetColorByNameOrHex(hexColor), root, materialName);
	}

	public static void TransformColor2(string hexColor, GameObject root = null, string materialName = null) {
		if (mEnumerationMode) {
			return;
		}

		// GOTreeReference objects are a part of a different build phase, ignore it.
		if (mAttachmentPhase) {
			return;
		}
		TransformColor2(GetColorByNameOrHex(hexColor), root, materialName);
	}

	public static void TransformColor3(string hexColor, GameObject root = null, string materialName = null) {
		if (mEnumerationMode) {
			return;
		}

		// GOTreeReference objects are a part of a different build phase, ignore it.
		if (mAttachmentPhase) {
			return;
		}
		TransformColor3(GetColorByNameOrHex(hexColor), root, materialName);
	}

	public static Color GetColorByNameOrHex(string str) {
		if (mEnumerationMode) {
			return Color.clear;
		}
		if (str == "PlayerColor") {
			if (mTempItem != null) {
				return mTempItem.PlayerColor;
			}
			// Color is effectively required, use a default player color as a fallback
			return FVisWorld.cDefaultPlayerColors[1];
		}
		if (str == "PlayerColorB") {
			if (mTempItem != null) {
				return mTempItem.PlayerColorB;
			}
			// Color is effectively required, use a default player color as a fallback
			return FVisWorld.cDefaultPlayerColorsB[1];
		}
		return FUtil.ColorFromHex(str);
	}

	public static void AnimDef(string animDefName) {
		if (mEnumerationMode) {
			FAnimDef temp_animdef = FAnimDefManager.GetAnimDef(animDefName);
			if (temp_animdef != null) {
				mEnumeratedAnimDefs.Add(temp_animdef);
			}
			return;
		}

		// GOTreeReference objects are a part of a different build phase, ignore it.
		if (mAttachmentPhase) {
			return;
		}

		mTempTreeInstance.AnimDef = FAnimDefManager.GetAnimDef(animDefName);
	}

	public static void ScaleRelative(float scale) {
		if (mEnumerationMode) {
			return;
		}

		GameObject target_obj = mTempTreeInstance.Base;
		Vector3 temp_scale = target_obj.transform.localScale;
		// Multiplies the current scale, so ScaleRelative(2) after ScaleAbsolute(0.5) gives 1; on a
		// mirrored tree this scales the holder, keeping the flip.
		target_obj.transform.localScale = scale * temp_scale;
	}

	public static void ScaleAbsolute(float scale) {
		if (mEnumerationMode) {
			return;
		}

		GameObject target_obj = mTempTreeInstance.Base;
		// Overwrites any earlier scale on Base, including ScaleRelative results.
		target_obj.transform.localScale = new Vector3(scale, scale, scale);
	}

	public static FGOTreeInstance Build(string name, FGOTreeItemInterface item, FRandom random, Vector3 position = default(Vector3), int playAnimType = 0, float startAnimTimeNormalized = 0.0f) {
		if (mEnumerationMode) {
			return null;
		}

		FGOTreeBuilder temp_builder = GetBuilder(name);
		if (temp_builder == null) {
			return null;
		}
		return Build(temp_builder, item, random, position, playAnimType, startAnimTimeNormalized);
	}

	/// <summary>
	/// Single-threaded build: all per-build state lives in static fields, so a nested Build (see
	/// SkinnedAttachment) overwrites them and the caller must save and restore them around it.
	/// Returns null if the build method throws, and the partly built objects stay in the scene.
	/// </summary>
	protected static FGOTreeInstance Build(FGOTreeBuilder builder, FGOTreeItemInterface item, FRandom random, Vector3 position = default(Vector3), int playAnimType = 0, float startAnimTimeNormalized = 0.0f) {
		if (mEnumerationMode) {
			return null;
		}

		// Set temporary values
		mTempTreeInstance = new FGOTreeInstance();
		mAttachmentPhase = false;
		mDefaultMeshName = null;
		mTempItem = item;
		mPosition = position;
		mBaseSlotName = null;

		// Build it
		try {
			builder.BuildMethod(mTempItem);
		}
		catch (Exception) {
			return null;
		}

		// Copy the instance locally and perform post-processing
		FGOTreeInstance temp_instance = mTempTreeInstance;
		if (temp_instance != null && temp_instance.Base != null) {
			// Add FTrailScalerHelper
			FTrailScalerHelper.AddTrailScalerRecursive(mTempTreeInstance.NonHolderBase);


			// XXX: This doesn't work unless we do it in the next frame, thanks Unity
			GameObject baseObj = mTempTreeInstance.NonHolderBase;
			// Particle and trail reset is deferred to end of frame because it has no effect when
			// done right away.
			FGameUtil.ExecuteAtEndOfFrame(delegate () {
				baseObj.ResetParticleSystemsAndTrailsRecursive(false);
			});

			// Execute material and texture replacements
			foreach (FReplaceMaterialEntry temp_entry in mTempReplaceMaterials) {
				GameObject target_obj = temp_entry.Root;
				if (target_obj == null) {
					target_obj = mTempTreeInstance.NonHolderBase;
				}
				target_obj.ReplaceMaterialRecursive(temp_entry.OldMaterial, temp_entry.NewMaterial);
			}
			mTempReplaceMaterials.Clear();
			foreach (FReplaceTextureEntry temp_entry in mTempReplaceTextures) {
				GameObject target_obj = temp_entry.Root;
				if (target_obj == null) {
					target_obj = mTempTreeInstance.NonHolderBase;
				}
				target_obj.ReplaceTextureRecursive(temp_entry.OldTexture, temp_entry.NewTexture);
			}
			mTempReplaceTextures.Clear();

			// Apply transform colors
			foreach (FTransformColorEntry temp_entry in mTempTransformColors) {
				// Decode index
				string transformColor;
				// Only indexes 1 to 3 map to the _Xform1.._Xform3 material properties and
				// SetXform1..3 messages; anything else is skipped.
				switch (temp_entry.TransformIndex) {
				case 1:
					transformColor = "Xform1";
					break;
				case 2:
					transformColor = "Xform2";
					break;
				case 3:
					transformColor = "Xform3";
					break;
				default:
					continue;
				}

				// Apply changes
				GameObject target_obj = temp_entry.Root;
				if (target_obj == null) {
					target_obj = mTempTreeInstance.NonHolderBase;
				}
				target_obj.SetMaterialColorRecursive("_" + transformColor, temp_entry.TransformColor, temp_entry.MaterialName);
				target_obj.BroadcastMessage("Set" + transformColor, temp_entry.TransformColor, SendMessageOptions.DontRequireReceiver);
			}
			mTempTransformColors.Clear();

			// Play the animation if we have one specified
			if (mTempTreeInstance.AnimDef != null) {
				bool has_summon_anim = mTempTreeInstance.AnimDef.HasAnim(FAnimDefManager.GetAnimTypeID("Summon"));
				// Falls back to anim type 0 when the requested type has none.
				FAnimEntry temp_anim = mTempTreeInstance.AnimDef.SelectForType(playAnimType, random);

				// Fall back to the default anim type when the requested one doesn't exist
				if (temp_anim == null && playAnimType != 0) {
					temp_anim = mTempTreeInstance.AnimDef.SelectForType(0, random);
				}

				if (temp_anim != null) {
					mTempTreeInstance.NonHolderBase.PlayAnimRecursive(temp_anim.Name, 1.0f, false, startAnimTimeNormalized);
					Animation[] animations = mTempTreeInstance.NonHolderBase.GetComponentsInChildren<Animation>();
					foreach(Animation animation in animations){
						// Sampling applies the first pose at once so the model does not show its
						// bind pose for a frame.
						animation.Sample();
					}

					// Trees with a Summon anim skip the end-of-frame replay, so the summon is not
					// restarted.
					if (!has_summon_anim) {
						// Replay at end of frame to prevent spasm, this was to address
						// the GameObject deactivate/reactivate issue.
						FPluginRelay.Instance.StartCoroutine(PlayAnimAtEndOfFrame(mTempTreeInstance.NonHolderBase, temp_anim.Name, startAnimTimeNormalized));
					}
				}
			}
		}

		// Restore the temporary values
		mTempTreeInstance = null;
		mTempItem = null;
		mDefaultMeshName = null;
		mBaseSlotName = null;
		mAttachmentPhase = false;

		return temp_instance;
	}

	public static IEnumerator PlayAnimAtEndOfFrame(GameObject target, string anim, float startAnimTimeNormalized) {
		// NOTE: Ordering is critical, we can't call gameObject.SetActive(false) then gameObject.SetActive(true) 
		// within the same stack trace or the Animator will fail to work, this stupid hack is like, The Fix.
		yield return new WaitForEndOfFrame();

		if (target != null) {
			target.PlayAnimRecursive(anim, 1.0f, false, startAnimTimeNormalized);
		}
	}
}
