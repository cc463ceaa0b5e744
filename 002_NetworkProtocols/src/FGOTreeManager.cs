/*
 * Builds named trees of game objects. Each name maps to a recipe delegate registered through
 * Define. Build runs that recipe against static scratch state, so helpers such as Base,
 * SkinnedAttachment, SlotBoneNames, TransformColor2 and AnimDef can add to one instance without
 * passing it around. Every recipe here calls Base before any helper that reads the built object.
 * Color, material and texture changes are only queued, and Build applies them after the recipe
 * returns, then starts the animation. EnumerateObject runs the same recipes with mEnumerationMode
 * set, so the helpers record prefab names and animation definitions instead of touching the scene,
 * and Init registers the recipe table by reflection.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Xml.XPath;
using BXPCoreUtil;

public partial class FGOTreeManager
{
	/// <summary>
	/// When true, Anchor, CanonicalSize, every TransformColor overload and AnimDef return without
	/// effect. Base, the attachment helpers, SlotBoneNames, the scale helpers and the Replace calls
	/// still run. Build clears the flag at the start and end of every build, and the nested build
	/// inside SkinnedAttachment restores the caller's value afterwards.
	/// </summary>
	public static bool mAttachmentPhase;

	/// <summary>
	/// World position used by the next Base call: the clone, or the mirror holder, is placed here.
	/// Build sets it from its position argument and never resets it, so outside a build it keeps
	/// the last value. SkinnedAttachment saves and restores it because the nested Build there
	/// overwrites it with the origin.
	/// </summary>
	public static Vector3 mPosition;

	/// <summary>
	/// Item whose tree is being built. IsLeftFacing reads it to decide mirroring, and
	/// GetColorByNameOrHex reads it for player colors. Build sets it before running the recipe and
	/// nulls it after a completed build, so outside a build those readers fall back to no mirroring
	/// and the default player colors. EnumerateObject never sets it.
	/// </summary>
	public static FGOTreeItemInterface mTempItem;

	/// <summary>
	/// Adds to prefabs and anims everything the named recipe would load, by running the recipe with
	/// mEnumerationMode set so the helpers record names instead of building. Both sets are passed
	/// by ref and must already exist. Results are unioned in, so repeated calls accumulate, and an
	/// unknown name adds nothing. Only the branches the blank item selects are followed, so a
	/// variant chosen by a different VanitySuffix or relationship is not listed. Material and
	/// texture replacement targets are never recorded, because ReplaceMaterial and ReplaceTexture
	/// return early in this mode.
	/// </summary>
	public static void EnumerateObject(string name, ref HashSet<string> prefabs, ref HashSet<FAnimDef> anims) {
		// ContainsKey guards the indexer on the next line, which would throw KeyNotFoundException
		// for a name that was never registered.
		if (!mBuilders.ContainsKey(name)) {
			return;
		}
		FGOTreeBuilder temp_builder = mBuilders[name];
		// The dictionary is public and Define accepts any delegate, so an entry may be null or
		// carry a null BuildMethod. Both cases are skipped quietly rather than thrown.
		if (temp_builder == null || temp_builder.BuildMethod == null) {
			return;
		}

		// An exception from the recipe lands in the catch below, which only clears the mode flag.
		// The caller's sets are then left unchanged, and the scratch sets keep partial results
		// until the next call empties them first.
		try {
			// Execute build method with blank values, this will end up
			// listing out all the inner prefab names with no output
			// into the game object.
			mEnumeratedPrefabs.Clear();
			// Both scratch sets are statics shared by every call. Emptying them before each run
			// keeps an earlier recipe's names out of this result, including names left behind by a
			// run that threw.
			mEnumeratedAnimDefs.Clear();
			// Set before the delegate runs. Every recipe helper checks this flag first, and any
			// Build call made while it is set returns null, so no scene object is created during
			// enumeration.
			mEnumerationMode = true;
			FGOTreeEnumerationItem tempItem = new FGOTreeEnumerationItem();
			// A fresh blank item with vanity ID 0 and the Player relationship decides which
			// crystal variant gets listed. Example: PlayerCrystal with FConfig.CrystalWIP off
			// formats 0 with D03 as 000, falls to the default relationship case, and records
			// Prefabs/Units/Crystal000Blue.
			tempItem.CrystalVanityID = 0;
			tempItem.Relationship = Relationship.Player;
			// The delegate gets the blank item as its argument, but mTempItem is not set.
			// IsLeftFacing therefore reads whatever the last build left, normally null and so
			// false, and Base ignores mirroring in this mode anyway.
			temp_builder.BuildMethod(tempItem);

			// Copy them out so later calls don't confuse the results
			prefabs.UnionWith(mEnumeratedPrefabs);
			// UnionWith ignores duplicates. A prefab used by several recipes, such as
			// Prefabs/Units/Archer01Bow in both BowMaiden and BowMaidenBow, appears once when both
			// names are enumerated into the same set.
			anims.UnionWith(mEnumeratedAnimDefs);
			// Clearing the flag here, and again in the catch, is required: while it stays set,
			// every Build call returns null and every helper records names instead of building.
			mEnumerationMode = false;

			// Clean up for sanity
			mEnumeratedPrefabs.Clear();
			mEnumeratedAnimDefs.Clear();
		}
		catch (Exception) {
			// Restores normal building after a recipe failure. The exception is swallowed, so the
			// caller only sees that nothing was added to its sets.
			mEnumerationMode = false;
		}
	}

	/// <summary>
	/// Runs every static method of this class, public or not, that carries the GOTreeInit
	/// attribute; this is how recipe tables such as InitUnits get registered. Methods are invoked
	/// with no instance and no arguments, so they must be static and parameterless. Reflection
	/// returns methods in no guaranteed order, so one initializer must not depend on another having
	/// run. Define keeps the first builder for a name, so calling Init a second time leaves the
	/// registered recipes as they were.
	/// </summary>
	public static void Init() {
		// Static combined with both Public and NonPublic is what finds private initializers as
		// well. Instance methods are never considered.
		MethodInfo[] allMethods = typeof(FGOTreeManager).GetMethods(BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public);
		foreach (var method in allMethods) {
			// Only the presence of the attribute matters, not any data on it. The inherit argument
			// is false.
			if (method.GetCustomAttributes(typeof(GOTreeInit), false).Length > 0) {
				// An exception thrown inside an initializer comes back wrapped in
				// TargetInvocationException and ends the loop, so later initializers in the array
				// do not run.
				method.Invoke(null, null);
			}
		}
	}

	/// <summary>
	/// Registers the recipe for a name. If a builder is already found under that name, the new
	/// delegate is dropped, so the first definition wins and any later duplicate is a silent no-op.
	/// Recipes that need distinct behavior therefore need distinct names.
	/// </summary>
	public static void Define(string name, FGOTreeBuilder.BuildMethodDelegate buildMethod) {
		if (mBuilders.Get(name) != null) {
			return;
		}
		// Dictionary.Add throws ArgumentException for an existing key, so this line relies on the
		// check above having found nothing under the name.
		mBuilders.Add(name, new FGOTreeBuilder(buildMethod));
	}

	/// <summary>
	/// Returns the registered builder, or whatever mBuilders.Get yields for an unknown name. Build
	/// treats a null result as a failed build and returns null.
	/// </summary>
	public static FGOTreeBuilder GetBuilder(string name) {
		return mBuilders.Get(name);
	}

	/// <summary>
	/// Mirroring choice that body recipes pass to Base as Base(path, IsLeftFacing(), null). Outside
	/// a build mTempItem is normally null, so the answer is false and the body is built unmirrored.
	/// </summary>
	public static bool IsLeftFacing() {
		if (mTempItem == null) {
			return false;
		}
		return mTempItem.IsLeftFacing;
	}

	/// <summary>
	/// Creates the tree's root: it loads the prefab at name, instantiates it at mPosition (mirrored
	/// on X if requested) and records a default skinned mesh name for later SkinnedAttachment
	/// calls. In enumeration mode it only records the name and returns null. A missing prefab
	/// throws, and inside Build that exception is caught, so the whole build returns null. With
	/// mirroring, Base is an empty holder and NonHolderBase is the flipped clone under it; without
	/// mirroring both point to the same object.
	/// </summary>
	public static GameObject Base(string name, bool mirrorX = false, string attachToMeshName = null) {
		if (mEnumerationMode) {
			mEnumeratedPrefabs.Add(name);
			return null;
		}

		// The prefab asset is kept on the instance because Attachment and the skinned mesh lookup
		// at the end of this method read it, not the clone.
		mTempTreeInstance.BasePrefab = FUtil.LoadPrefab(name);

		// Alert that we can't possibly build a tree with a missing prefab
		if (mTempTreeInstance.BasePrefab == null) {
			throw new Exception("Can't build GOTree with missing prefab: " + name);
		}

		// Clone prefab into scene
		if (mirrorX) {
			// Create the holder and transform it
			mTempTreeInstance.Base = new GameObject();
			// The holder carries the world position. The clone is zeroed locally below, so it sits
			// exactly on that point.
			mTempTreeInstance.Base.transform.position = mPosition;

			// Clone it and add it into game world
			GameObject temp_clone = mTempTreeInstance.BasePrefab.Clone();
			// Parenting keeps the negative scale on a child transform. ScaleRelative and
			// ScaleAbsolute act on Base, the holder here, so they can resize the tree without
			// undoing the flip.
			temp_clone.transform.parent = mTempTreeInstance.Base.transform;
			// The holder takes the clone's name plus the suffix holder, which keeps the pair
			// recognizable in the scene hierarchy.
			mTempTreeInstance.Base.name = temp_clone.name + " holder";
			// Attachments, skinned attachments, trail scaling, animation and the fallback target
			// for queued swaps all use NonHolderBase, so they act on the mirrored clone rather
			// than the empty holder.
			mTempTreeInstance.NonHolderBase = temp_clone;

			// Now mirror it
			Vector3 temp_scale = temp_clone.transform.localScale;
			// Only X is negated. Example: a clone whose local scale is (1.5, 1.5, 1.5) ends up at
			// (-1.5, 1.5, 1.5), while Y and Z keep their sign.
			temp_clone.transform.localScale = new Vector3(-temp_scale.x, temp_scale.y, temp_scale.z);
			// Reset after reparenting so the holder's position is the only offset and the clone
			// sits at its origin.
			temp_clone.transform.localPosition = Vector3.zero;
		}
		else {
			// Without mirroring the clone is placed at mPosition directly and serves as both
			// roots. Base and NonHolderBase then name one object, so helpers writing to either
			// land on the same hierarchy.
			mTempTreeInstance.Base = mTempTreeInstance.BasePrefab.Clone(mPosition);
			mTempTreeInstance.NonHolderBase = mTempTreeInstance.Base;
		}

		// Grab default mesh name so that attachments will be positioned correctly
		SkinnedMeshRenderer temp_renderer = mTempTreeInstance.BasePrefab.GetComponentInChildrenWithInactive<SkinnedMeshRenderer>(attachToMeshName);
		// The lookup runs on the prefab asset, not on the clone, and receives attachToMeshName, so
		// a caller can pick which skinned mesh becomes the default. When nothing is found,
		// mDefaultMeshName keeps its previous value, which Build sets to null before every recipe.
		if (temp_renderer != null) {
			// SkinnedAttachment falls back to this name when it is called with a null mesh name.
			mDefaultMeshName = temp_renderer.name;
		}

		// Return the base game object
		return mTempTreeInstance.Base;
	}

	/// <summary>
	/// Queues a texture swap instead of doing it now. Build applies the queue after the recipe
	/// returns by calling ReplaceTextureRecursive on the recorded root. The root captured is the
	/// current Base, which is the holder on a mirrored build, so the clone beneath it lies within
	/// that root.
	/// </summary>
	public static void ReplaceTexture(string oldTexture, string newTexture) {
		if (mEnumerationMode) {
			return;
		}

		GameObject target_obj = mTempTreeInstance.Base;
		mTempReplaceTextures.Add(new FReplaceTextureEntry(target_obj, oldTexture, newTexture, string.Empty));
	}

	/// <summary>
	/// Queues a material swap in the same way; every _Gold branch in InitUnits uses it. Build runs
	/// all material swaps before the texture swaps and the transform colors, whatever order the
	/// recipe called them in. So in a gold ClericOfTheSpire build the replacement material is in
	/// place before the Xform colors are applied.
	/// </summary>
	public static void ReplaceMaterial(string oldMaterial, string newMaterial) {
		if (mEnumerationMode) {
			return;
		}

		GameObject target_obj = mTempTreeInstance.Base;
		mTempReplaceMaterials.Add(new FReplaceMaterialEntry(target_obj, oldMaterial, newMaterial, string.Empty));
	}

	/// <summary>
	/// Adds a non-skinned attachment by passing the attach point and attachment names, with the
	/// base prefab, to AddAttachment on NonHolderBase. Unlike the skinned helpers it records
	/// nothing in enumeration mode, so its attachment name never appears in EnumerateObject
	/// results.
	/// </summary>
	public static GameObject Attachment(string attachPointName, string attachmentName) {
		if (mEnumerationMode) {
			return null;
		}

		// Reading NonHolderBase means Base must already have run in the recipe.
		return mTempTreeInstance.NonHolderBase.AddAttachment(attachPointName, attachmentName, mTempTreeInstance.BasePrefab, false);
	}

	/// <summary>
	/// Builds the named prefab as the tree's unmirrored root; outside enumeration it is exactly
	/// Base(attachmentName, false, attachToMeshName). The weapon recipes use it so that a
	/// standalone weapon tree is built from the same prefab that body recipes attach with
	/// SkinnedAttachment.
	/// </summary>
	public static GameObject SkinnedAttachmentOrBase(string attachmentName, string attachToMeshName = null) {
		if (mEnumerationMode) {
			mEnumeratedPrefabs.Add(attachmentName);
			return null;
		}
		// Enumeration has already returned above, so Base records nothing on this path and only
		// builds.
		return Base(attachmentName, false, attachToMeshName);
	}

	/// <summary>
	/// Adds a skinned attachment to NonHolderBase and returns it, or returns null when nothing
	/// could be added. The usual call passes a prefab path, a mesh name and one tag. The prefab
	/// goes through AddSkinnedAttachment without a slot or bone list, the tags are stored on the
	/// result, and the first tag is recorded against the mesh name. With two or more tags including
	/// LoadFromGOTree, attachmentName is a builder name instead: that tree is built by a nested
	/// Build and, if a tag matches a slot registered earlier by SlotBoneNames, attached with that
	/// slot's bone list.
	/// </summary>
	public static GameObject SkinnedAttachment(string attachmentName, string attachToMeshName, params string[] tags) {
		if (mEnumerationMode) {
			mEnumeratedPrefabs.Add(attachmentName);
			return null;
		}

		// NOTE: If we didn't pass in the name of a Skinned Mesh to attach to, fall back to
		//       the default mesh.
		if (attachToMeshName == null) {
			// mDefaultMeshName is null when Base found no skinned mesh renderer, and that null is
			// then what gets passed on.
			attachToMeshName = mDefaultMeshName;
		}

		GameObject temp_obj = null;
		// These locals carry the outcome of the nested-build path into the shared code below.
		// temp_obj is the object being returned, loadFromGOTree decides whether the plain prefab
		// path may run, and skinningSlot with boneNameList are filled only when a tag names a
		// registered slot.
		bool loadFromGOTree = false;

		List<string> boneNameList = null;
		string skinningSlot = null;

		// Look for our special LoadFromGOTree tag, which gives it special
		// powers on how to load the goTree subsets within for storing the
		// bonelist.
		if (tags != null && tags.Length > 1) {
			for (int i = 0; i < tags.Length; ++i) {
				// The match is exact and case-sensitive. The tag's position in the list does not
				// matter, since the loop checks them all.
				if (tags[i] == "LoadFromGOTree") {
					loadFromGOTree = true;
					break;
				}
			}

			// Is this the secret ninja technique?
			if (loadFromGOTree && tags != null && tags.Length > 0) {
				// Replace various state that initiates this new GOTree build
				FVisGear temp_gear = new FVisGear();
				// The inner Build resets these statics on entry and nulls most of them on exit.
				// Each one is saved here and restored right after; without that, the rest of the
				// outer recipe would run with a null tree and a null item.
				FGOTreeInstance backupTempTreeInstance = mTempTreeInstance;
				FGOTreeItemInterface backupTempItem = mTempItem;
				string backupDefaultMeshName = mDefaultMeshName;
				string backupBaseSlotName = mBaseSlotName;
				bool backupAttachmentPhase = mAttachmentPhase;
				Vector3 backupPosition = mPosition;
				// The inner build runs at the origin with the shared generic random source. It
				// queues, applies and clears its own colors and swaps through the same static
				// lists, which are not saved here. That is why LongshotArcher queues its own
				// colors and gold material only after this call.
				FGOTreeInstance innerGOTree = Build(attachmentName, temp_gear, FRandom.Generic);
				mTempTreeInstance = backupTempTreeInstance;
				mTempItem = backupTempItem;
				mDefaultMeshName = backupDefaultMeshName;
				mBaseSlotName = backupBaseSlotName;
				mAttachmentPhase = backupAttachmentPhase;
				// Once restored, mTempTreeInstance again refers to the outer tree, which the slot
				// lookup and the attachment below depend on.
				mPosition = backupPosition;

				// If we didn't load an inner GOTree, abort because we have no base
				if (innerGOTree == null) {
					// Returns before any tag or slot bookkeeping, so the outer tree is left
					// untouched. Build returns null here for an unknown builder name, for a recipe
					// that threw, or during enumeration.
					return null;
				}

				// From now on, we only know about the root Base
				temp_obj = innerGOTree.Base;

				// Look up the slot bone names registered on the base, if any.
				FSlotBoneNames temp_slotbonenames = mTempTreeInstance.Base.GetComponent<FSlotBoneNames>();
				// The lookup reads the outer tree's Base, so the slot must already have been
				// registered by an earlier SlotBoneNames call in the same recipe; this is why
				// LongshotArcher calls SlotBoneNames(Bow, ...) first. GetComponent does not create
				// the component, so without such a call no slot is found.
				if (temp_slotbonenames != null) {
					// Start by comparing with the most exact tags they can specify first
					for (int i = 0; i < tags.Length; ++i) {
						// Tags are tried in order and the first one with a registered bone list
						// wins. For LongshotArcher, Bow is tried first and matches, so
						// LoadFromGOTree itself is never looked up as a slot.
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
					// This overload of AddSkinnedAttachment receives the inner tree's root object,
					// the slot name and the bone list, rather than a prefab path. Its return value
					// is ignored, and temp_obj stays the inner root either way. Without a matching
					// slot, the inner tree is still tagged and returned but is not attached by
					// this call.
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
			// Plain prefab path. It runs whenever no LoadFromGOTree tag was found, with
			// skinningSlot and boneNameList still null, so the attachment gets no slot bone list.
			// A LoadFromGOTree call never falls back to it, even when the nested build produced
			// nothing usable.
			temp_obj = mTempTreeInstance.NonHolderBase.AddSkinnedAttachment(attachmentName, attachToMeshName, skinningSlot, boneNameList);
		}

		// It didn't work either way so bail out
		if (temp_obj == null) {
			// Reached when AddSkinnedAttachment returned null. The tag and slot bookkeeping is
			// skipped, and since recipes ignore the result, the build carries on without that
			// part.
			return null;
		}

		// Now go through the tags they provided and add them to the skinned attachment
		if (tags != null) {
			// Every tag is stored on the attachment, LoadFromGOTree included when present.
			foreach (string tag in tags) {
				temp_obj.AddSkinnedAttachmentTag(tag);
			}

			// We have a non-empty list of tags, so we can go ahead and use it to come up
			// with a slot name to register the attachment to the outermost NonHolderBase
			// object.
			if (attachToMeshName.Valid() && tags.Length > 0) {
				// Only the first tag becomes the slot name. Example: in CobaltQueen,
				// SkinnedAttachment(..., CobaltQueen01, Bow) records Bow against mesh
				// CobaltQueen01, and the quiver call records Quiver against the same mesh.
				string firstTag = tags[0];
				// This component lives on NonHolderBase, while SlotBoneNames writes to Base. On a
				// mirrored build the mesh names and the bone lists therefore sit on two different
				// objects; on an unmirrored build they share one.
				FSlotBoneNames temp_slotbonenames = mTempTreeInstance.NonHolderBase.GetOrCreateComponent<FSlotBoneNames>();
				if (temp_slotbonenames != null) {
					temp_slotbonenames.AddSlotMeshName(firstTag, attachToMeshName);
				}
			}
		}

		return temp_obj;
	}
	/// <summary>
	/// Registers a list of bone names under a slot name in the FSlotBoneNames component of Base,
	/// obtained through GetOrCreateComponent. A recipe may register several slots; Quartermaster
	/// registers five. The params array may be empty, as in SlotBoneNames(Lance), which passes a
	/// zero-length list. Unlike Anchor or AnimDef, it still runs during the attachment phase.
	/// </summary>
	public static GameObject SlotBoneNames(string slotName, params string[] boneNameList) {
		if (mEnumerationMode) {
			return null;
		}

		// Get or create an auto-rigging-slot bone name list, which tags
		// the incoming bonenames with a slot name, so that later attachments
		// may use this specific bone name list.
		FSlotBoneNames temp_slotbonenames = mTempTreeInstance.Base.GetOrCreateComponent<FSlotBoneNames>();
		// If no component comes back, the slot is simply not registered and the build goes on.
		if (temp_slotbonenames != null) {
			temp_slotbonenames.AddSlotInfo(slotName, boneNameList);
		}
		// The return value is always null whether or not a slot was registered, so callers cannot
		// use it to detect success.
		return null;
	}

	/// <summary>
	/// Stores the point, negated, as the instance's anchor offset. Example: Anchor(0, 1.5, 0) gives
	/// AnchorOffset (0, -1.5, 0). Build does not apply the offset itself; it only travels on the
	/// returned FGOTreeInstance, and a later call replaces an earlier one.
	/// </summary>
	public static void Anchor(float x, float y, float z) {
		if (mEnumerationMode) {
			return;
		}

		// GOTreeReference objects are a part of a different build phase, ignore it.
		if (mAttachmentPhase) {
			return;
		}

		// Each component is negated separately, so a zero component stays zero.
		mTempTreeInstance.AnchorOffset = new Vector3(-x, -y, -z);
	}

	/// <summary>
	/// Stores the size unchanged on the instance. Like the anchor it is not applied by Build, only
	/// carried on the returned instance for its readers, and the last call in a recipe wins.
	/// </summary>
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

	/// <summary>
	/// Queues a color for transform slot 1. Build later sets material property _Xform1 under root,
	/// or under NonHolderBase when root is null, passing materialName along, and then broadcasts
	/// SetXform1 with the color. Entries are applied in queue order, so a later entry for the same
	/// slot and material overwrites an earlier one.
	/// </summary>
	public static void TransformColor1(Color color, GameObject root = null, string materialName = null) {
		if (mEnumerationMode) {
			return;
		}

		// GOTreeReference objects are a part of a different build phase, ignore it.
		if (mAttachmentPhase) {
			return;
		}

		// The numeric index is what Build's switch decodes; 1, 2 and 3 are the only values it acts
		// on.
		mTempTransformColors.Add(new FTransformColorEntry(1, color, root, materialName));
	}

	/// <summary>
	/// Same as TransformColor1 for slot 2. Most unit and weapon recipes here queue PlayerColor into
	/// this slot.
	/// </summary>
	public static void TransformColor2(Color color, GameObject root = null, string materialName = null) {
		if (mEnumerationMode) {
			return;
		}

		// GOTreeReference objects are a part of a different build phase, ignore it.
		if (mAttachmentPhase) {
			return;
		}

		// Index 2 becomes the _Xform2 property and the SetXform2 message when Build drains the
		// queue.
		mTempTransformColors.Add(new FTransformColorEntry(2, color, root, materialName));
	}

	/// <summary>
	/// Same for slot 3, which the recipes here fill with PlayerColorB.
	/// </summary>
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
	/// String overload: resolves a color word or hex string through GetColorByNameOrHex at queue
	/// time, while mTempItem is still the item being built, then forwards to the Color overload.
	/// The flag checks repeat the forwarded overload's checks, so in enumeration or the attachment
	/// phase the string is never resolved at all. A string argument such as
	/// TransformColor2(PlayerColor) in a recipe binds to this overload, not the Color one.
	/// </summary>
	public static void TransformColor1(string hexColor, GameObject root = null, string materialName = null) {
		if (mEnumerationMode) {
			return;
		}

		// GOTreeReference objects are a part of a different build phase, ignore it.
		if (mAttachmentPhase) {
			return;
		}

		// The Color overload checks the same two flags again; with the checks above already
		// passed, it queues unconditionally.
		TransformColor1(GetColorByNameOrHex(hexColor), root, materialName);
	}

	/// <summary>
	/// Slot 2 string overload. NightSkitter uses it with a hex string and a material name, and both
	/// reach the queued entry unchanged.
	/// </summary>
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

	/// <summary>
	/// Slot 3 string overload, resolved and forwarded in the same way.
	/// </summary>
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

	/// <summary>
	/// Turns a color word into a Color. The exact strings PlayerColor and PlayerColorB read the
	/// current item's two player colors, and anything else goes to FUtil.ColorFromHex. The match is
	/// case-sensitive, so playercolor is handed to the hex parser. In enumeration it returns
	/// Color.clear, since no color is queued then anyway.
	/// </summary>
	public static Color GetColorByNameOrHex(string str) {
		if (mEnumerationMode) {
			return Color.clear;
		}
		if (str == "PlayerColor") {
			// Without a current item, for instance when called outside a build, the entry at index
			// 1 of FVisWorld's default player color table is used instead.
			if (mTempItem != null) {
				return mTempItem.PlayerColor;
			}
			// Color is effectively required, use a default player color as a fallback
			return FVisWorld.cDefaultPlayerColors[1];
		}
		// Same choice for the second player color, falling back to index 1 of the B table.
		if (str == "PlayerColorB") {
			if (mTempItem != null) {
				return mTempItem.PlayerColorB;
			}
			// Color is effectively required, use a default player color as a fallback
			return FVisWorld.cDefaultPlayerColorsB[1];
		}
		// Any other string, well-formed or not, is left to FUtil.ColorFromHex to parse.
		return FUtil.ColorFromHex(str);
	}

	/// <summary>
	/// Chooses the animation definition that Build plays once the recipe returns; the last call in
	/// a recipe wins. In enumeration it records the resolved definition instead, and a name that
	/// FAnimDefManager cannot resolve adds nothing. Several recipes share a definition: BookRat
	/// uses Rat, and both bramble recipes use Bramble.
	/// </summary>
	public static void AnimDef(string animDefName) {
		if (mEnumerationMode) {
			// The lookup happens here even in enumeration, so the anim set holds definition
			// objects rather than names and cannot contain an unresolved one.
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

		// A failed lookup stores null, which makes Build skip animation entirely instead of
		// failing.
		mTempTreeInstance.AnimDef = FAnimDefManager.GetAnimDef(animDefName);
	}

	/// <summary>
	/// Multiplies the current local scale of Base by scale. Example: ScaleRelative(2) turns (1, 1,
	/// 1) into (2, 2, 2) and (-1, 1, 1) into (-2, 2, 2). On a mirrored build Base is the holder, so
	/// the clone's negative X under it is untouched. It runs during the attachment phase too.
	/// </summary>
	public static void ScaleRelative(float scale) {
		if (mEnumerationMode) {
			return;
		}

		GameObject target_obj = mTempTreeInstance.Base;
		Vector3 temp_scale = target_obj.transform.localScale;
		// Vector3 times float scales all three axes, so a negative factor would flip every axis at
		// once.
		target_obj.transform.localScale = scale * temp_scale;
	}

	/// <summary>
	/// Overwrites the local scale of Base with one uniform value. Example: on a mirrored build of a
	/// unit-scale prefab, ScaleAbsolute(0.5) makes the holder (0.5, 0.5, 0.5) while the clone keeps
	/// (-1, 1, 1), so the tree still faces the other way. On an unmirrored build, any non-uniform
	/// or negative scale the prefab had is replaced.
	/// </summary>
	public static void ScaleAbsolute(float scale) {
		if (mEnumerationMode) {
			return;
		}

		GameObject target_obj = mTempTreeInstance.Base;
		// Because this replaces rather than multiplies, a ScaleRelative queued earlier in the same
		// recipe has no lasting effect.
		target_obj.transform.localScale = new Vector3(scale, scale, scale);
	}

	/// <summary>
	/// Public entry point: looks up the recipe by name and builds it at position. Returns null
	/// during enumeration, for an unknown name, or when the recipe throws. playAnimType picks the
	/// animation type to start, with type 0 as the fallback, and startAnimTimeNormalized is passed
	/// through to where the animation is played.
	/// </summary>
	public static FGOTreeInstance Build(string name, FGOTreeItemInterface item, FRandom random, Vector3 position = default(Vector3), int playAnimType = 0, float startAnimTimeNormalized = 0.0f) {
		if (mEnumerationMode) {
			return null;
		}

		// Resolved by name on every call, so a recipe registered after this class's initializers
		// ran can still be built.
		FGOTreeBuilder temp_builder = GetBuilder(name);
		if (temp_builder == null) {
			return null;
		}
		// The lookup and the build are split so callers holding a builder can skip the dictionary;
		// all defaults flow through unchanged.
		return Build(temp_builder, item, random, position, playAnimType, startAnimTimeNormalized);
	}

	/// <summary>
	/// Runs one recipe and post-processes the result. It resets the scratch state and runs the
	/// delegate; then, if a Base was created, it adds trail scaling, schedules a particle reset,
	/// applies queued material swaps, texture swaps and transform colors in that order, and starts
	/// the animation. Finally it clears the scratch fields and returns the instance. Because
	/// everything lives in statics, a Build started from inside a recipe overwrites the caller's
	/// state unless the caller saves it, as SkinnedAttachment does.
	/// </summary>
	protected static FGOTreeInstance Build(FGOTreeBuilder builder, FGOTreeItemInterface item, FRandom random, Vector3 position = default(Vector3), int playAnimType = 0, float startAnimTimeNormalized = 0.0f) {
		if (mEnumerationMode) {
			return null;
		}

		// Set temporary values
		mTempTreeInstance = new FGOTreeInstance();
		// Each scratch field is reset so no value from an earlier build, such as a default mesh
		// name or a set attachment phase flag, leaks into this recipe.
		mAttachmentPhase = false;
		mDefaultMeshName = null;
		// Stored before the recipe runs, because IsLeftFacing and the PlayerColor lookups read it
		// while the recipe executes.
		mTempItem = item;
		mPosition = position;
		mBaseSlotName = null;

		// Build it
		try {
			// The recipe gets the same item that mTempItem now holds. A missing prefab in Base
			// surfaces here as the exception Base throws.
			builder.BuildMethod(mTempItem);
		}
		catch (Exception) {
			// Drop what the recipe queued before it threw, so the next build does not apply it.
			mTempReplaceMaterials.Clear();
			mTempReplaceTextures.Clear();
			mTempTransformColors.Clear();
			// The scratch instance and item stay set on this path; the next Build overwrites them
			// on entry.
			return null;
		}

		// Copy the instance locally and perform post-processing
		FGOTreeInstance temp_instance = mTempTreeInstance;
		// A recipe that never reached Base leaves Base null. It then gets no post-processing, but
		// the instance is still returned to the caller.
		if (temp_instance != null && temp_instance.Base != null) {
			// Add FTrailScalerHelper
			FTrailScalerHelper.AddTrailScalerRecursive(mTempTreeInstance.NonHolderBase);


			// XXX: This doesn't work unless we do it in the next frame, thanks Unity
			GameObject baseObj = mTempTreeInstance.NonHolderBase;
			FGameUtil.ExecuteAtEndOfFrame(delegate () {
				baseObj.ResetParticleSystemsAndTrailsRecursive(false);
			});

			// Execute material and texture replacements
			foreach (FReplaceMaterialEntry temp_entry in mTempReplaceMaterials) {
				// The root recorded by ReplaceMaterial is whatever Base was at call time, the
				// holder on a mirrored build. A null root falls back to NonHolderBase.
				GameObject target_obj = temp_entry.Root;
				if (target_obj == null) {
					target_obj = mTempTreeInstance.NonHolderBase;
				}
				// Each queued entry swaps OldMaterial for NewMaterial under its root. Example: a
				// gold Timbaer build queues two entries, grasshammer01 and Mace02Hammer, and both
				// run here in queue order.
				target_obj.ReplaceMaterialRecursive(temp_entry.OldMaterial, temp_entry.NewMaterial);
			}
			// Cleared only after applying, so the list starts empty for the next build; the catch
			// above clears it on the failure path.
			mTempReplaceMaterials.Clear();
			// Texture swaps run after all material swaps, so they act on whatever materials the
			// renderers hold once those swaps are done.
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
				// Decodes the entry's index into the suffix shared by the shader property and the
				// broadcast message. Example: index 2 yields property _Xform2 and message
				// SetXform2. Any other index skips the entry without error.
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
				// Sets the property on materials under the target and passes materialName through.
				// NightSkitter's gold branch uses this to aim its second slot 2 color at
				// GhostSmoke02Xform.
				target_obj.SetMaterialColorRecursive("_" + transformColor, temp_entry.TransformColor, temp_entry.MaterialName);
				// Calls SetXform1, SetXform2 or SetXform3 with the color on every component of the
				// target and its children that defines the method. DontRequireReceiver keeps Unity
				// from logging an error when none does.
				target_obj.BroadcastMessage("Set" + transformColor, temp_entry.TransformColor, SendMessageOptions.DontRequireReceiver);
			}
			// Entries were applied in queue order, so when two entries set the same property on
			// the same material, the later one is the value that remains.
			mTempTransformColors.Clear();

			// Play the animation if we have one specified
			if (mTempTreeInstance.AnimDef != null) {
				// Checked before an animation is selected, because a definition that contains a
				// Summon animation skips the end-of-frame replay below.
				bool has_summon_anim = mTempTreeInstance.AnimDef.HasAnim(FAnimDefManager.GetAnimTypeID("Summon"));
				// Picks an entry of the requested type, using random to choose among candidates.
				// The nested build in SkinnedAttachment passes FRandom.Generic here.
				FAnimEntry temp_anim = mTempTreeInstance.AnimDef.SelectForType(playAnimType, random);

				// Fall back to the default anim type when the requested one doesn't exist
				if (temp_anim == null && playAnimType != 0) {
					// Example: asking for type 4 on a definition with no type 4 entry retries with
					// type 0. A request for type 0 that finds nothing is not retried, and the tree
					// is left unanimated.
					temp_anim = mTempTreeInstance.AnimDef.SelectForType(0, random);
				}

				if (temp_anim != null) {
					// Played on NonHolderBase, so on a mirrored build the clone is animated rather
					// than the empty holder.
					mTempTreeInstance.NonHolderBase.PlayAnimRecursive(temp_anim.Name, 1.0f, false, startAnimTimeNormalized);
					Animation[] animations = mTempTreeInstance.NonHolderBase.GetComponentsInChildren<Animation>();
					foreach(Animation animation in animations){
						// Animation.Sample makes each legacy Animation component evaluate its
						// current state immediately, so the first rendered frame already shows the
						// chosen pose at startAnimTimeNormalized.
						animation.Sample();
					}

					// Trees whose definition contains a Summon animation skip this replay and keep
					// only the immediate play above.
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
		// With the scratch fields nulled, helpers called outside a build see no current tree.
		// mPosition is the one field left as it was.
		mTempItem = null;
		mDefaultMeshName = null;
		mBaseSlotName = null;
		mAttachmentPhase = false;

		// The caller owns the returned instance. Swaps, colors and the first play are already
		// done; only the end-of-frame particle reset and the optional replay are still pending.
		return temp_instance;
	}

	/// <summary>
	/// Coroutine that replays anim on target once the current frame has finished rendering. It is
	/// started through FPluginRelay.Instance because Unity needs a MonoBehaviour to host a
	/// coroutine, and this static class has none.
	/// </summary>
	public static IEnumerator PlayAnimAtEndOfFrame(GameObject target, string anim, float startAnimTimeNormalized) {
		// NOTE: Ordering is critical, we can't call gameObject.SetActive(false) then gameObject.SetActive(true) 
		// within the same stack trace or the Animator will fail to work, this stupid hack is like, The Fix.
		yield return new WaitForEndOfFrame();

		// A destroyed target compares equal to null under Unity's overloaded operator, so a tree
		// destroyed within the same frame is skipped safely.
		if (target != null) {
			target.PlayAnimRecursive(anim, 1.0f, false, startAnimTimeNormalized);
		}
	}

    /// <summary>
    /// Recipe table registered through Init via the GOTreeInit attribute. Each Define pairs a name
    /// with a delegate; the delegate runs later, once per Build or EnumerateObject call, not here.
    /// Weapon recipes build the weapon prefab alone as an unmirrored root, body recipes build a
    /// body mirrored by IsLeftFacing and attach weapons with SkinnedAttachment, and prop,
    /// projectile and effect recipes mostly just call Base. Most unit and weapon recipes follow one
    /// order: root, attachments, two player colors, bone slots, animation definition, then the gold
    /// swap.
    /// </summary>
    [GOTreeInit]
    public static void InitUnits()
    {

        #region StaffList

        // Standalone staff tree: SkinnedAttachmentOrBase makes the staff prefab the unmirrored
        // root at the build position. ClericOfTheSpire and ClericOfThePortal attach the same
        // prefab to their bodies. The gold swap is queued last but is applied before both
        // transform colors.
        Define(
            "ClericOfTheSpireStaff001",
            delegate(FGOTreeItemInterface item)
            {
                // The null mesh name only reaches Base's skinned mesh lookup, which sets the
                // default mesh name for later SkinnedAttachment calls; this recipe makes none.
                SkinnedAttachmentOrBase(
                    "Prefabs/Units/Cleric01Staff",
                    null
                );
                // PlayerColor is resolved at this moment from the item Build received, so the
                // queued entry already holds that item's color.
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );

                // VanitySuffix is compared exactly. Any other suffix, or none, keeps the prefab's
                // own materials.
                if (item.VanitySuffix == "_Gold")
                {
                    // The first argument names the material to look for in the built hierarchy,
                    // and the second is the replacement's resource path. The pair is applied after
                    // the recipe returns.
                    ReplaceMaterial(
                        "cleric01",
                        "Art/Character/Cleric/Materials/ClericG"
                    );
                }
            }
        );

        // Same pattern for the Wizard01Staff prefab. Unlike the generic staves further down, it
        // registers no bone slot.
        Define(
            "MagisterAlbericStaff001",
            delegate(FGOTreeItemInterface item)
            {
                SkinnedAttachmentOrBase(
                    "Prefabs/Units/Wizard01Staff",
                    null
                );
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "wizard01",
                        "Art/Character/Wizard/Materials/WizardG"
                    );
                }
            }
        );

        // Its gold swap targets only Apprentice_Props, whereas the CunningApprentice body recipe
        // swaps both Apprentice_d and Apprentice_Props to the same replacement.
        Define(
            "CunningApprenticeStaff001",
            delegate(FGOTreeItemInterface item)
            {
                SkinnedAttachmentOrBase(
                    "Prefabs/Units/Apprentice_Staff01",
                    null
                );
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "Apprentice_Props",
                        "Art/Character/Apprentice/Materials/ApprenticeG"
                    );
                }
            }
        );

        // Same staff pattern. EmberWeald attaches this prefab to its body with tag Staff.
        Define(
            "EmberWealdStaff",
            delegate(FGOTreeItemInterface item)
            {
                SkinnedAttachmentOrBase(
                    "Prefabs/Units/FireStick01Staff",
                    null
                );
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "Warden_FireStick",
                        "Art/Character/FireStick/Materials/EmberWealdG"
                    );
                }
            }
        );

        // Same staff pattern for the Poletiss staff, which SporeKeeper attaches to its body.
        Define(
            "SporeKeeperStaff",
            delegate(FGOTreeItemInterface item)
            {
                SkinnedAttachmentOrBase(
                    "Prefabs/Units/Poletiss_Staff01",
                    null
                );
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "Poletiss_d",
                        "Art/Character/Poletiss/Materials/PoletissG"
                    );
                }
            }
        );

        // The _Eighties suffix picks a different staff prefab. Since a suffix cannot equal both
        // values, the vanity staff never takes the gold branch.
        Define(
            "NecromancerMaraxStaff001",
            delegate(FGOTreeItemInterface item)
            {
                // Only one of these two calls runs, so EnumerateObject lists a single staff prefab
                // for this name, the one the enumeration item's suffix selects.
                if (item.VanitySuffix == "_Eighties")
                {
                    SkinnedAttachmentOrBase(
                        "Prefabs/Units/MaraxVanityStaff01",
                        null
                    );
                }
                else
                {
                    SkinnedAttachmentOrBase(
                        "Prefabs/Units/Necro01Staff",
                        null
                    );
                }
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "necro_d_final",
                        "Art/Character/Necro/Materials/NecroG"
                    );
                }
            }
        );

        // Same staff pattern; BlindSoothsayer attaches this prefab next to a crutch.
        Define(
            "BlindSoothsayerStaff001",
            delegate(FGOTreeItemInterface item)
            {
                SkinnedAttachmentOrBase(
                    "Prefabs/Units/BlindSeer_Staff01",
                    null
                );
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "BlindSeer_d",
                        "Art/Character/BlindSeer/Materials/BlindSeerG"
                    );
                }
            }
        );

        // Same staff pattern; IcestoneMagus attaches it to mesh Troll.
        Define(
            "IcestoneMagusStaff001",
            delegate(FGOTreeItemInterface item)
            {
                SkinnedAttachmentOrBase(
                    "Prefabs/Units/TongueSpeaker_Staff01",
                    null
                );
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "TongueSpeaker_d",
                        "Art/Character/TongueSpeaker/Materials/TongueSpeakerG"
                    );
                }
            }
        );

        // Same staff pattern for the rat king's staff. Note that VurmenTheRatKing attaches
        // VerminRatKing01Staff, not the VerminRatKing01Staff-based tree built here.
        Define(
            "VurmenTheRatKingStaff001",
            delegate(FGOTreeItemInterface item)
            {
                SkinnedAttachmentOrBase(
                    "Prefabs/Units/VerminRatKing01Staff",
                    null
                );
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "Vermin_RatKing_d",
                        "Art/Character/RatKing/Materials/RatkingG"
                    );
                }
            }
        );

        // Its gold swap targets ClericEye, while the ZephyrShaman body recipe targets Zolin_d with
        // the same replacement material.
        Define(
            "ZephyrShamanStaff",
            delegate(FGOTreeItemInterface item)
            {
                SkinnedAttachmentOrBase(
                    "Prefabs/Units/Ketsali_Zolin_Staff01",
                    null
                );
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "ClericEye",
                        "Art/Character/Zolin/Materials/ZolinGold"
                    );
                }
            }
        );

        // Same staff pattern for CloudBender_Staff01, which the Cloudbender body recipe also
        // attaches.
        Define(
            "CloudbenderStaff",
            delegate(FGOTreeItemInterface item)
            {
                SkinnedAttachmentOrBase(
                    "Prefabs/Units/CloudBender_Staff01",
                    null
                );
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "CloudBender_d",
                        "Art/Character/CloudBender/Materials/CloudBenderGold"
                    );
                }
            }
        );

        // Generic staff: no gold branch. It registers slot Staff with two bone names on this
        // tree's own root.
        Define(
            "WardenWand",
            delegate(FGOTreeItemInterface item)
            {
                SkinnedAttachmentOrBase("Prefabs/Weapons/Staff/Staff01", null);
                TransformColor2("PlayerColor");
                TransformColor3("PlayerColorB");
                // Placed after the colors; that order is harmless because SlotBoneNames writes
                // straight to the component and does not touch the queued entries.
                SlotBoneNames("Staff", "Bone_Staff01", "Bone_Staff");
            }
        );

        // Generic staff like WardenWand, built from Staff02.
        Define(
            "Saturne",
            delegate(FGOTreeItemInterface item)
            {
                SkinnedAttachmentOrBase("Prefabs/Weapons/Staff/Staff02", null);
                TransformColor2("PlayerColor");
                TransformColor3("PlayerColorB");
                SlotBoneNames("Staff", "Bone_Staff01", "Bone_Staff");
            }
        );

        // Generic staff, built from Staff03.
        Define(
            "PokeyScepter",
            delegate(FGOTreeItemInterface item)
            {
                SkinnedAttachmentOrBase("Prefabs/Weapons/Staff/Staff03", null);
                TransformColor2("PlayerColor");
                TransformColor3("PlayerColorB");
                SlotBoneNames("Staff", "Bone_Staff01", "Bone_Staff");
            }
        );

        // Generic staff, built from Staff06.
        Define(
            "ArcaneStaff",
            delegate(FGOTreeItemInterface item)
            {
                SkinnedAttachmentOrBase("Prefabs/Weapons/Staff/Staff06", null);
                TransformColor2("PlayerColor");
                TransformColor3("PlayerColorB");
                SlotBoneNames("Staff", "Bone_Staff01", "Bone_Staff");
            }
        );

        // Generic staff, built from Staff04.
        Define(
            "Terrorgaze",
            delegate(FGOTreeItemInterface item)
            {
                SkinnedAttachmentOrBase("Prefabs/Weapons/Staff/Staff04", null);
                TransformColor2("PlayerColor");
                TransformColor3("PlayerColorB");
                SlotBoneNames("Staff", "Bone_Staff01", "Bone_Staff");
            }
        );

        // Unit staff with a gold branch and no bone slot, the same shape as the cleric's.
        Define(
            "LokiWargWhisperStaff001",
            delegate(FGOTreeItemInterface item)
            {
                SkinnedAttachmentOrBase(
                    "Prefabs/Units/WolfMage01Staff",
                    null
                );
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "viking_wolfMage_d",
                        "Art/Character/WolfMage/Materials/WolfmageG"
                    );
                }
            }
        );

        // Generic staff, built from Staff07.
        Define(
            "TheRatTail",
            delegate(FGOTreeItemInterface item)
            {
                SkinnedAttachmentOrBase("Prefabs/Weapons/Staff/Staff07", null);
                TransformColor2("PlayerColor");
                TransformColor3("PlayerColorB");
                SlotBoneNames("Staff", "Bone_Staff01", "Bone_Staff");
            }
        );

        // Generic staff, built from Staff09.
        Define(
            "CalamitysCandle",
            delegate(FGOTreeItemInterface item)
            {
                SkinnedAttachmentOrBase("Prefabs/Weapons/Staff/Staff09", null);
                TransformColor2("PlayerColor");
                TransformColor3("PlayerColorB");
                SlotBoneNames("Staff", "Bone_Staff01", "Bone_Staff");
            }
        );

        // Generic staff, built from Staff08.
        Define(
            "RuneWriter",
            delegate(FGOTreeItemInterface item)
            {
                SkinnedAttachmentOrBase("Prefabs/Weapons/Staff/Staff08", null);
                TransformColor2("PlayerColor");
                TransformColor3("PlayerColorB");
                SlotBoneNames("Staff", "Bone_Staff01", "Bone_Staff");
            }
        );

        // Unit staff; MarrowgoreMage attaches the same prefab and registers the slot on its own
        // body.
        Define(
            "MarrowgoreMageStaff001",
            delegate(FGOTreeItemInterface item)
            {
                SkinnedAttachmentOrBase(
                    "Prefabs/Units/PhantomSpeaker01Staff",
                    null
                );
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "PhantomSpeaker_d",
                        "Art/Character/PhantomSpeaker/Materials/PhantomSpeakerG"
                    );
                }
            }
        );

        // Has no gold branch, so every suffix builds the same tree.
        Define(
            "MorathStaff001",
            delegate(FGOTreeItemInterface item)
            {
                SkinnedAttachmentOrBase(
                    "Prefabs/Units/Aramex_Staff01",
                    null
                );
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
            }
        );

        #endregion

        #region SwordList

        // Registers slot Sword with the single bone Bone_SwordL; the Footman body recipe makes the
        // identical call.
        Define(
            "FootmanSword",
            delegate(FGOTreeItemInterface item)
            {
                SkinnedAttachmentOrBase(
                    "Prefabs/Units/Footman01Sword",
                    null
                );
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                // Runs in every build, gold or not; it writes no material and does not depend on
                // the swap queued below.
                SlotBoneNames("Sword", "Bone_SwordL");

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "Footman01",
                        "Art/Character/Footman/Materials/FootmanGold"
                    );
                }
            }
        );

        // The _Eighties suffix selects the vanity sword prefab, which the SirBaldric body recipe
        // attaches in its own _Eighties branch.
        Define(
            "SirBaldricSword",
            delegate(FGOTreeItemInterface item)
            {
                if (item.VanitySuffix == "_Eighties")
                {
                    SkinnedAttachmentOrBase(
                        "Prefabs/Units/BaldricHairSword_vanity01",
                        null
                    );
                }
                else
                {
                    SkinnedAttachmentOrBase(
                        "Prefabs/Units/SirBaldric01Sword",
                        null
                    );
                }
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                // Registered for both prefab choices, so the vanity and default swords share one
                // bone list.
                SlotBoneNames("Sword", "Bone_Sword01");

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "Knight_d",
                        "Art/Character/Knight02/Materials/KnightG"
                    );
                }
            }
        );

        // Registers Sword with two bones, as the Centurion body recipe does.
        Define(
            "CenturionSword",
            delegate(FGOTreeItemInterface item)
            {
                SkinnedAttachmentOrBase(
                    "Prefabs/Units/GladGrunt01Sword01",
                    null
                );
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                SlotBoneNames(
                    "Sword",
                    "Bone_Sword01",
                    "Bone_Sword02"
                );

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "Gladiator_Grunt01",
                        "Art/Character/GladiatorGrunt/Materials/GladiatorSoldierG"
                    );
                }
            }
        );

        // Registers its blade under Sword with Bone_SwordR, the same as the Confessor body recipe.
        Define(
            "ConfessorDagger",
            delegate(FGOTreeItemInterface item)
            {
                SkinnedAttachmentOrBase(
                    "Prefabs/Units/Assassin01SwordR01",
                    null
                );
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                SlotBoneNames("Sword", "Bone_SwordR");

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "Assassin01",
                        "Art/Character/Assassin/Materials/AssassinG"
                    );
                }
            }
        );

        // Same as KingBastionne's body registration: Sword with two bones.
        Define(
            "KingBastionneSword",
            delegate(FGOTreeItemInterface item)
            {
                SkinnedAttachmentOrBase(
                    "Prefabs/Units/Prince01Sword",
                    null
                );
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                SlotBoneNames(
                    "Sword",
                    "Bone_Sword01",
                    "Bone_Sword02"
                );

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "Prince01",
                        "Art/Character/Prince/Materials/Prince01G"
                    );
                }
            }
        );

        // Sword slot with a single bone, matching UrsaKnight's body recipe.
        Define(
            "UrsaKnightSword",
            delegate(FGOTreeItemInterface item)
            {
                SkinnedAttachmentOrBase(
                    "Prefabs/Units/Grizzly01Sword",
                    null
                );
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                SlotBoneNames("Sword", "Bone_Sword01");

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "Warden_Grizzley_d",
                        "Art/Character/Grizzly/Materials/GrizzlyG"
                    );
                }
            }
        );

        // Sword slot with a single bone, matching GnomeWrekker's body recipe.
        Define(
            "GnomeWrekkerSword",
            delegate(FGOTreeItemInterface item)
            {
                SkinnedAttachmentOrBase(
                    "Prefabs/Units/GnomeWrekker_Sword01",
                    null
                );
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                SlotBoneNames("Sword", "Bone_Sword01");

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "GnomeWarrior01",
                        "Art/Character/GnomeWrekker/Materials/GnomeWarriorG"
                    );
                }
            }
        );

        // Sword slot with a single bone, matching RoyalAttendant's body recipe.
        Define(
            "RoyalAttendantSword",
            delegate(FGOTreeItemInterface item)
            {
                SkinnedAttachmentOrBase(
                    "Prefabs/Units/Warden_GrovePruner_Sword01",
                    null
                );
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                SlotBoneNames("Sword", "Bone_Sword01");

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "Warden_GrovePruner_d",
                        "Art/Character/GrovePruner/Materials/GrovePrunerG"
                    );
                }
            }
        );

        // Registers Sword with Bone_SwordR, matching ShadowAssassin's body recipe.
        Define(
            "ShadowAssassinSword",
            delegate(FGOTreeItemInterface item)
            {
                SkinnedAttachmentOrBase(
                    "Prefabs/Units/VoidAssassin01SwordRight",
                    null
                );
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                SlotBoneNames("Sword", "Bone_SwordR");

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "voidAssassin_d",
                        "Art/Character/VoidAssassin/Materials/VoidAssassinG"
                    );
                }
            }
        );

        // Sword slot with a single bone, matching RageBringer's body recipe.
        Define(
            "RageBringerSword",
            delegate(FGOTreeItemInterface item)
            {
                SkinnedAttachmentOrBase(
                    "Prefabs/Units/RageBringer_Sword01",
                    null
                );
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                SlotBoneNames("Sword", "Bone_Sword01");

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "rageBringer_d",
                        "Art/Character/RageBringer/Materials/RageBringerG"
                    );
                }
            }
        );

        // Registers Sword with two bones, whereas the BattleBrother body recipe registers only
        // Bone_Sword01.
        Define(
            "BattleBrotherSword",
            delegate(FGOTreeItemInterface item)
            {
                SkinnedAttachmentOrBase(
                    "Prefabs/Units/Butcher01Sword",
                    null
                );
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                SlotBoneNames(
                    "Sword",
                    "Bone_Sword01",
                    "Bone_Sword02"
                );

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "viking_butcher_d",
                        "Art/Character/Butcher/Materials/ButcherG"
                    );
                }
            }
        );

        // Registers Sword with two bones, whereas the LadyAstridDragonfell body recipe registers
        // one.
        Define(
            "LadyAstridDragonfellSword",
            delegate(FGOTreeItemInterface item)
            {
                SkinnedAttachmentOrBase(
                    "Prefabs/Units/Viking_Princess_Sword01",
                    null
                );
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                SlotBoneNames(
                    "Sword",
                    "Bone_Sword01",
                    "Bone_Sword02"
                );

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "viking_princess_d",
                        "Art/Character/VikingPrincess/Materials/VikingPrincessG"
                    );
                }
            }
        );

        // Sword slot with a single bone, matching WarTalon's body recipe.
        Define(
            "WarTalonSword",
            delegate(FGOTreeItemInterface item)
            {
                SkinnedAttachmentOrBase(
                    "Prefabs/Units/Talon01Sword",
                    null
                );
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                SlotBoneNames("Sword", "Bone_Sword01");

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "Talon_d",
                        "Art/Character/Talon/Materials/TalonGold"
                    );
                }
            }
        );

        // Generic swords register Sword with Bone_Sword01 and Bone_Sword02 and have no gold
        // branch, so only the prefab differs between them.
        Define(
            "Butterslayer",
            delegate(FGOTreeItemInterface item)
            {
                SkinnedAttachmentOrBase("Prefabs/Weapons/Sword/Sword01", null);
                TransformColor2("PlayerColor");
                TransformColor3("PlayerColorB");
                SlotBoneNames("Sword", "Bone_Sword01", "Bone_Sword02");
            }
        );

        // Generic sword built from Sword12.
        Define(
            "StandardSword",
            delegate(FGOTreeItemInterface item)
            {
                SkinnedAttachmentOrBase("Prefabs/Weapons/Sword/Sword12", null);
                TransformColor2("PlayerColor");
                TransformColor3("PlayerColorB");
                SlotBoneNames("Sword", "Bone_Sword01", "Bone_Sword02");
            }
        );

        // Generic sword built from Sword02.
        Define(
            "Razordire",
            delegate(FGOTreeItemInterface item)
            {
                SkinnedAttachmentOrBase("Prefabs/Weapons/Sword/Sword02", null);
                TransformColor2("PlayerColor");
                TransformColor3("PlayerColorB");
                SlotBoneNames("Sword", "Bone_Sword01", "Bone_Sword02");
            }
        );

        // Generic sword built from Sword03.
        Define(
            "SirSawsALot",
            delegate(FGOTreeItemInterface item)
            {
                SkinnedAttachmentOrBase("Prefabs/Weapons/Sword/Sword03", null);
                TransformColor2("PlayerColor");
                TransformColor3("PlayerColorB");
                SlotBoneNames("Sword", "Bone_Sword01", "Bone_Sword02");
            }
        );

        // Generic sword built from Sword04.
        Define(
            "LunarSickle",
            delegate(FGOTreeItemInterface item)
            {
                SkinnedAttachmentOrBase("Prefabs/Weapons/Sword/Sword04", null);
                TransformColor2("PlayerColor");
                TransformColor3("PlayerColorB");
                SlotBoneNames("Sword", "Bone_Sword01", "Bone_Sword02");
            }
        );

        // Generic sword built from Sword05.
        Define(
            "RancidBlade",
            delegate(FGOTreeItemInterface item)
            {
                SkinnedAttachmentOrBase("Prefabs/Weapons/Sword/Sword05", null);
                TransformColor2("PlayerColor");
                TransformColor3("PlayerColorB");
                SlotBoneNames("Sword", "Bone_Sword01", "Bone_Sword02");
            }
        );

        // Generic sword built from Sword07.
        Define(
            "Kingmaker",
            delegate(FGOTreeItemInterface item)
            {
                SkinnedAttachmentOrBase("Prefabs/Weapons/Sword/Sword07", null);
                TransformColor2("PlayerColor");
                TransformColor3("PlayerColorB");
                SlotBoneNames("Sword", "Bone_Sword01", "Bone_Sword02");
            }
        );

        // Generic sword built from Sword08.
        Define(
            "NatureEdge",
            delegate(FGOTreeItemInterface item)
            {
                SkinnedAttachmentOrBase("Prefabs/Weapons/Sword/Sword08", null);
                TransformColor2("PlayerColor");
                TransformColor3("PlayerColorB");
                SlotBoneNames("Sword", "Bone_Sword01", "Bone_Sword02");
            }
        );

        // Sword slot with one bone and a gold swap, matching EmpressVentrici's body recipe.
        Define(
            "EmpressVentriciSword",
            delegate(FGOTreeItemInterface item)
            {
                SkinnedAttachmentOrBase(
                    "Prefabs/Units/EmpressVentrici01Sword",
                    null
                );
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                SlotBoneNames("Sword", "Bone_Sword01");

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "EmpressAtria_d",
                        "Art/Character/EmpressVentrici/Materials/EmpressVentriciG"
                    );
                }
            }
        );

        // Registers its bone under slot SwordR, while the CHAMP body recipe registers Bone_SwordR
        // under slot Sword.
        Define(
            "CHAMPSword",
            delegate(FGOTreeItemInterface item)
            {
                SkinnedAttachmentOrBase(
                    "Prefabs/Units/CHAMP_SwordR01",
                    null
                );
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                SlotBoneNames("SwordR", "Bone_Sword01");

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "CHAMP_d",
                        "Art/Character/CHAMP/Materials/_ChampG"
                    );
                }
            }
        );

        // Generic sword built from Sword13.
        Define(
            "Hogdicer",
            delegate(FGOTreeItemInterface item)
            {
                SkinnedAttachmentOrBase("Prefabs/Weapons/Sword/Sword13", null);
                TransformColor2("PlayerColor");
                TransformColor3("PlayerColorB");
                SlotBoneNames("Sword", "Bone_Sword01", "Bone_Sword02");
            }
        );

        // Generic sword built from Sword14.
        Define(
            "GutOpener",
            delegate(FGOTreeItemInterface item)
            {
                SkinnedAttachmentOrBase("Prefabs/Weapons/Sword/Sword14", null);
                TransformColor2("PlayerColor");
                TransformColor3("PlayerColorB");
                SlotBoneNames("Sword", "Bone_Sword01", "Bone_Sword02");
            }
        );

        // Generic sword built from Sword15.
        Define(
            "TalkedTooMuch",
            delegate(FGOTreeItemInterface item)
            {
                SkinnedAttachmentOrBase("Prefabs/Weapons/Sword/Sword15", null);
                TransformColor2("PlayerColor");
                TransformColor3("PlayerColorB");
                SlotBoneNames("Sword", "Bone_Sword01", "Bone_Sword02");
            }
        );

        // Generic sword built from Sword16.
        Define(
            "SkitterSkulls",
            delegate(FGOTreeItemInterface item)
            {
                SkinnedAttachmentOrBase("Prefabs/Weapons/Sword/Sword16", null);
                TransformColor2("PlayerColor");
                TransformColor3("PlayerColorB");
                SlotBoneNames("Sword", "Bone_Sword01", "Bone_Sword02");
            }
        );

        // Generic sword; its prefab path is longer than the others', so it is split over lines,
        // but the calls are the same.
        Define(
            "Heartseeker",
            delegate(FGOTreeItemInterface item)
            {
                SkinnedAttachmentOrBase(
                    "Prefabs/Weapons/Sword/Sword17_Ketsali",
                    null
                );
                TransformColor2("PlayerColor");
                TransformColor3("PlayerColorB");
                SlotBoneNames("Sword", "Bone_Sword01", "Bone_Sword02");
            }
        );
        #endregion

        #region MaceList

        // Maces register slot Hammer with the single bone Bone_Mace01, in both weapon and body
        // recipes.
        Define(
            "SmithyHammer",
            delegate(FGOTreeItemInterface item)
            {
                SkinnedAttachmentOrBase(
                    "Prefabs/Units/Smithy_Mace01",
                    null
                );
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                SlotBoneNames("Hammer", "Bone_Mace01");

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "Smithy_d",
                        "Art/Character/Smithy/Materials/SmithyG"
                    );
                }
            }
        );

        // Mace pattern for the Rook body's weapon.
        Define(
            "RookHammer",
            delegate(FGOTreeItemInterface item)
            {
                SkinnedAttachmentOrBase(
                    "Prefabs/Units/Rook_Mace01",
                    null
                );
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                SlotBoneNames("Hammer", "Bone_Mace01");

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "Rook_d",
                        "Art/Character/Rook/Materials/RookG"
                    );
                }
            }
        );

        // Mace pattern; the Enforcer body attaches the same SgtStone_Mace01 prefab.
        Define(
            "EnforcerHammer",
            delegate(FGOTreeItemInterface item)
            {
                SkinnedAttachmentOrBase(
                    "Prefabs/Units/SgtStone_Mace01",
                    null
                );
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                SlotBoneNames("Hammer", "Bone_Mace01");

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "SgtStone01",
                        "Art/Character/SgtStone/Materials/SgtStoneG"
                    );
                }
            }
        );

        // Built from Mace02, the same prefab the Timbaer body attaches. The gold branch here swaps
        // only Mace02Hammer, while the body recipe also swaps grasshammer01.
        Define(
            "TimbaerHammer",
            delegate(FGOTreeItemInterface item)
            {
                SkinnedAttachmentOrBase(
                    "Prefabs/Weapons/Mace/Mace02",
                    null
                );
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                SlotBoneNames("Hammer", "Bone_Mace01");

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "Mace02Hammer",
                        "Art/Weapons/Mace/Materials/HammerG"
                    );
                }
            }
        );

        // Mace pattern for GroveGuardian's hammer.
        Define(
            "GroveGuardianHammer",
            delegate(FGOTreeItemInterface item)
            {
                SkinnedAttachmentOrBase(
                    "Prefabs/Units/Grove01Hammer",
                    null
                );
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                SlotBoneNames("Hammer", "Bone_Mace01");

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "BogSledge_d",
                        "Art/Character/GroveGuardian/Materials/GroveGuardianG"
                    );
                }
            }
        );

        // Mace pattern for PricklePixie's mace.
        Define(
            "PricklePixieHammer",
            delegate(FGOTreeItemInterface item)
            {
                SkinnedAttachmentOrBase(
                    "Prefabs/Units/PricklePixie01Mace",
                    null
                );
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                SlotBoneNames("Hammer", "Bone_Mace01");

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "fayFighter_d",
                        "Art/Character/PricklePixie/Materials/PricklePixieG"
                    );
                }
            }
        );

        // Mace pattern; QueenSerath's body recipe also swaps spiderQueen_Mace1, along with the
        // body material.
        Define(
            "QueenSerathHammer",
            delegate(FGOTreeItemInterface item)
            {
                SkinnedAttachmentOrBase(
                    "Prefabs/Units/spiderQueen_Mace01",
                    null
                );
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                SlotBoneNames("Hammer", "Bone_Mace01");

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "spiderQueen_Mace1",
                        "Art/Character/QueenSerath/Materials/QueenSerathG"
                    );
                }
            }
        );

        // Mace pattern for BrainBasher's mace.
        Define(
            "BrainBasherHammer",
            delegate(FGOTreeItemInterface item)
            {
                SkinnedAttachmentOrBase(
                    "Prefabs/Units/BrainBasher_Mace01",
                    null
                );
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                SlotBoneNames("Hammer", "Bone_Mace01");

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "brainBuster_d",
                        "Art/Character/BrainBasher/Materials/BrainBusterG"
                    );
                }
            }
        );

        // Mace pattern for LudusChampion's mace.
        Define(
            "LudusChampionHammer",
            delegate(FGOTreeItemInterface item)
            {
                SkinnedAttachmentOrBase(
                    "Prefabs/Units/Lionhead01Mace01",
                    null
                );
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                SlotBoneNames("Hammer", "Bone_Mace01");

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "GladLionHead01",
                        "Art/Character/Lionhead/Materials/LionheadG"
                    );
                }
            }
        );

        // Mace pattern for Ioniclast's hammer.
        Define(
            "IoniclastHammer",
            delegate(FGOTreeItemInterface item)
            {
                SkinnedAttachmentOrBase(
                    "Prefabs/Units/Iconiclast01Hammer",
                    null
                );
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                SlotBoneNames("Hammer", "Bone_Mace01");

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "Iconicast_d",
                        "Art/Character/Iconiclast/Materials/IconiclastG"
                    );
                }
            }
        );

        // Mace pattern for FightingSpirit's hammer.
        Define(
            "FightingSpiritHammer",
            delegate(FGOTreeItemInterface item)
            {
                SkinnedAttachmentOrBase(
                    "Prefabs/Units/FightingSpirit01Hammer",
                    null
                );
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                SlotBoneNames("Hammer", "Bone_Mace01");

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "FightingSpirit_d",
                        "Art/Character/FightingSpirit/Materials/FightingSpiritG"
                    );
                }
            }
        );

        // Mace pattern for WoeRaider's mace.
        Define(
            "WoeRaiderHammer",
            delegate(FGOTreeItemInterface item)
            {
                SkinnedAttachmentOrBase(
                    "Prefabs/Units/HairyDevil01Mace01",
                    null
                );
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                SlotBoneNames("Hammer", "Bone_Mace01");

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "HairyDevil01",
                        "Art/Character/Viking_HairyDevil/Materials/HairyDevilG"
                    );
                }
            }
        );

        // Mace pattern for WarSister's mace.
        Define(
            "WarSisterHammer",
            delegate(FGOTreeItemInterface item)
            {
                SkinnedAttachmentOrBase(
                    "Prefabs/Units/Scout01Mace01",
                    null
                );
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                SlotBoneNames("Hammer", "Bone_Mace01");

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "VikingScout",
                        "Art/Character/Scout/Materials/ScoutG"
                    );
                }
            }
        );

        // Mace pattern; the DeathSister body recipe swaps this material and a second body
        // material.
        Define(
            "DeathSisterHammer",
            delegate(FGOTreeItemInterface item)
            {
                SkinnedAttachmentOrBase(
                    "Prefabs/Units/MetalMaiden_Mace01",
                    null
                );
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                SlotBoneNames("Hammer", "Bone_Mace01");

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "Viking_PunkHammer_d",
                        "Art/Character/MetalMaiden/Materials/MetalMaidenG"
                    );
                }
            }
        );

        // Mace pattern for IcestoneBrute's hammer.
        Define(
            "IcestoneBruteHammer",
            delegate(FGOTreeItemInterface item)
            {
                SkinnedAttachmentOrBase(
                    "Prefabs/Units/MountainTroll01Hammmer",
                    null
                );
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                SlotBoneNames("Hammer", "Bone_Mace01");

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "MountainTopTroll_d",
                        "Art/Character/MountainTroll/Materials/MountainTrollG"
                    );
                }
            }
        );

        // Mace pattern for GiantRat's hammer.
        Define(
            "GiantRatHammer",
            delegate(FGOTreeItemInterface item)
            {
                SkinnedAttachmentOrBase(
                    "Prefabs/Units/GiantRat01Hammer",
                    null
                );
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                SlotBoneNames("Hammer", "Bone_Mace01");

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "GiantRat01",
                        "Art/Character/GiantRat/Materials/GiantRatG"
                    );
                }
            }
        );

        // Mace pattern for ChieftianOzaMek's mace.
        Define(
            "ChieftianOzaMekHammer",
            delegate(FGOTreeItemInterface item)
            {
                SkinnedAttachmentOrBase(
                    "Prefabs/Units/OzaMek01Mace",
                    null
                );
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                SlotBoneNames("Hammer", "Bone_Mace01");

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "OzaMek_d",
                        "Art/Character/OzaMek/Materials/OzaMekGold"
                    );
                }
            }
        );

        // Generic mace: no gold branch, same Hammer slot.
        Define(
            "BeetStick",
            delegate(FGOTreeItemInterface item)
            {
                SkinnedAttachmentOrBase("Prefabs/Weapons/Mace/Mace01", null);
                TransformColor2("PlayerColor");
                TransformColor3("PlayerColorB");
                SlotBoneNames("Hammer", "Bone_Mace01");
            }
        );

        // Generic mace built from Mace18.
        Define(
            "LovesMeNot",
            delegate(FGOTreeItemInterface item)
            {
                SkinnedAttachmentOrBase("Prefabs/Weapons/Mace/Mace18", null);
                TransformColor2("PlayerColor");
                TransformColor3("PlayerColorB");
                SlotBoneNames("Hammer", "Bone_Mace01");
            }
        );

        // Generic mace built from Mace04.
        Define(
            "HoneyPot",
            delegate(FGOTreeItemInterface item)
            {
                SkinnedAttachmentOrBase("Prefabs/Weapons/Mace/Mace04", null);
                TransformColor2("PlayerColor");
                TransformColor3("PlayerColorB");
                SlotBoneNames("Hammer", "Bone_Mace01");
            }
        );

        // Generic mace built from Mace06.
        Define(
            "SpiderSmasher",
            delegate(FGOTreeItemInterface item)
            {
                SkinnedAttachmentOrBase("Prefabs/Weapons/Mace/Mace06", null);
                TransformColor2("PlayerColor");
                TransformColor3("PlayerColorB");
                SlotBoneNames("Hammer", "Bone_Mace01");
            }
        );

        // Generic mace built from Mace14.
        Define(
            "TheExterminator",
            delegate(FGOTreeItemInterface item)
            {
                SkinnedAttachmentOrBase("Prefabs/Weapons/Mace/Mace14", null);
                TransformColor2("PlayerColor");
                TransformColor3("PlayerColorB");
                SlotBoneNames("Hammer", "Bone_Mace01");
            }
        );

        // Generic mace built from Mace15.
        Define(
            "Warhammer",
            delegate(FGOTreeItemInterface item)
            {
                SkinnedAttachmentOrBase("Prefabs/Weapons/Mace/Mace15", null);
                TransformColor2("PlayerColor");
                TransformColor3("PlayerColorB");
                SlotBoneNames("Hammer", "Bone_Mace01");
            }
        );

        // Generic mace built from Mace05.
        Define(
            "Justice",
            delegate(FGOTreeItemInterface item)
            {
                SkinnedAttachmentOrBase("Prefabs/Weapons/Mace/Mace05", null);
                TransformColor2("PlayerColor");
                TransformColor3("PlayerColorB");
                SlotBoneNames("Hammer", "Bone_Mace01");
            }
        );

        // Generic mace built from Mace09.
        Define(
            "Icemaw",
            delegate(FGOTreeItemInterface item)
            {
                SkinnedAttachmentOrBase("Prefabs/Weapons/Mace/Mace09", null);
                TransformColor2("PlayerColor");
                TransformColor3("PlayerColorB");
                SlotBoneNames("Hammer", "Bone_Mace01");
            }
        );

        // Generic mace built from Mace11.
        Define(
            "SpineCrusher",
            delegate(FGOTreeItemInterface item)
            {
                SkinnedAttachmentOrBase("Prefabs/Weapons/Mace/Mace11", null);
                TransformColor2("PlayerColor");
                TransformColor3("PlayerColorB");
                SlotBoneNames("Hammer", "Bone_Mace01");
            }
        );

        // Generic mace built from Mace13.
        Define(
            "Vindicta",
            delegate(FGOTreeItemInterface item)
            {
                SkinnedAttachmentOrBase("Prefabs/Weapons/Mace/Mace13", null);
                TransformColor2("PlayerColor");
                TransformColor3("PlayerColorB");
                SlotBoneNames("Hammer", "Bone_Mace01");
            }
        );

        // Generic mace built from Mace16.
        Define(
            "Dodgefail",
            delegate(FGOTreeItemInterface item)
            {
                SkinnedAttachmentOrBase("Prefabs/Weapons/Mace/Mace16", null);
                TransformColor2("PlayerColor");
                TransformColor3("PlayerColorB");
                SlotBoneNames("Hammer", "Bone_Mace01");
            }
        );

        // Generic mace built from Mace17.
        Define(
            "Bloodmane",
            delegate(FGOTreeItemInterface item)
            {
                SkinnedAttachmentOrBase("Prefabs/Weapons/Mace/Mace17", null);
                TransformColor2("PlayerColor");
                TransformColor3("PlayerColorB");
                SlotBoneNames("Hammer", "Bone_Mace01");
            }
        );

        // Generic mace built from Mace08.
        Define(
            "StoneFace",
            delegate(FGOTreeItemInterface item)
            {
                SkinnedAttachmentOrBase("Prefabs/Weapons/Mace/Mace08", null);
                TransformColor2("PlayerColor");
                TransformColor3("PlayerColorB");
                SlotBoneNames("Hammer", "Bone_Mace01");
            }
        );
        #endregion

        #region BowList

        // Unit bows register slot Bow with six bones covering the bow master, both limbs and the
        // string, in both weapon and body recipes.
        Define(
            "CobaltQueenBow",
            delegate(FGOTreeItemInterface item)
            {
                SkinnedAttachmentOrBase(
                    "Prefabs/Units/CobaltQueen01Bow",
                    null
                );
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                // Six names go into one slot. A LoadFromGOTree attachment matching Bow would
                // receive this whole list, though that lookup reads the outer tree, not this one.
                SlotBoneNames(
                    "Bow",
                    "Bone_Bowmaster",
                    "Bone_Bottom1",
                    "Bone_Bottom2",
                    "Bone_BowString",
                    "Bone_BowTop1",
                    "Bone_BowTop2"
                );

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "cobaltQueen01",
                        "Art/Character/CobaltQueen/Materials/CobaltG"
                    );
                }
            }
        );

        // Bow pattern; BowMaiden attaches this prefab with tag Bow.
        Define(
            "BowMaidenBow",
            delegate(FGOTreeItemInterface item)
            {
                SkinnedAttachmentOrBase(
                    "Prefabs/Units/Archer01Bow",
                    null
                );
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                SlotBoneNames(
                    "Bow",
                    "Bone_Bowmaster",
                    "Bone_Bottom1",
                    "Bone_Bottom2",
                    "Bone_BowString",
                    "Bone_BowTop1",
                    "Bone_BowTop2"
                );

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "Archer_d",
                        "Art/Character/Archer/Materials/ArcherG"
                    );
                }
            }
        );

        // Bow tree that LongshotArcher builds by name through its nested LoadFromGOTree
        // attachment. In that nested build, mTempItem is a fresh FVisGear, so these colors and the
        // gold check read that object rather than the archer's item.
        Define(
            "LongshotArcherBow",
            delegate(FGOTreeItemInterface item)
            {
                SkinnedAttachmentOrBase(
                    "Prefabs/Units/LongshotArcher01Bow",
                    null
                );
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                SlotBoneNames(
                    "Bow",
                    "Bone_Bowmaster",
                    "Bone_Bottom1",
                    "Bone_Bottom2",
                    "Bone_BowString",
                    "Bone_BowTop1",
                    "Bone_BowTop2"
                );

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "longshot_d",
                        "Art/Character/Longshot/Materials/LongshotG"
                    );
                }
            }
        );

        // The _Eighties suffix picks the vanity bow prefab; the gold branch stays independent of
        // it.
        Define(
            "ViridianBow",
            delegate(FGOTreeItemInterface item)
            {
                if (item.VanitySuffix == "_Eighties")
                {
                    SkinnedAttachmentOrBase(
                        "Prefabs/Units/ViridianVanityBow01",
                        null
                    );
                }
                else
                {
                    SkinnedAttachmentOrBase(
                        "Prefabs/Units/Viridian01Bow",
                        null
                    );
                }
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                SlotBoneNames(
                    "Bow",
                    "Bone_Bowmaster",
                    "Bone_Bottom1",
                    "Bone_Bottom2",
                    "Bone_BowString",
                    "Bone_BowTop1",
                    "Bone_BowTop2"
                );

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "Viridian_d",
                        "Art/Character/Viridian/Materials/ViridianG"
                    );
                }
            }
        );

        // Bow pattern for Truffler's bow.
        Define(
            "TrufflerBow",
            delegate(FGOTreeItemInterface item)
            {
                SkinnedAttachmentOrBase(
                    "Prefabs/Units/MushroomBowman01Bow",
                    null
                );
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                SlotBoneNames(
                    "Bow",
                    "Bone_Bowmaster",
                    "Bone_Bottom1",
                    "Bone_Bottom2",
                    "Bone_BowString",
                    "Bone_BowTop1",
                    "Bone_BowTop2"
                );

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "MushroomBowman01",
                        "Art/Character/MushroomBowman/Materials/TrufflerG"
                    );
                }
            }
        );

        // Projectile tree: Base with mirroring forced off, no colors and no animation definition,
        // so Build applies at most the gold swap.
        Define(
            "TrufflerArrow",
            delegate(FGOTreeItemInterface item)
            {
                Base(
                    "Prefabs/Units/MushroomBowman01RigidArrow",
                    false,
                    null
                );

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "MushroomBowman01",
                        "Art/Character/MushroomBowman/Materials/TrufflerG"
                    );
                }
            }
        );

        // Bow pattern for RamShot's bow.
        Define(
            "RamShotBow",
            delegate(FGOTreeItemInterface item)
            {
                SkinnedAttachmentOrBase(
                    "Prefabs/Units/RamShot01Bow",
                    null
                );
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                SlotBoneNames(
                    "Bow",
                    "Bone_Bowmaster",
                    "Bone_Bottom1",
                    "Bone_Bottom2",
                    "Bone_BowString",
                    "Bone_BowTop1",
                    "Bone_BowTop2"
                );

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "Warden_GoatArcher_d",
                        "Art/Character/RamShot/Materials/RamShotG"
                    );
                }
            }
        );

        // Projectile tree for RamShot; it shares the bow's gold material.
        Define(
            "RamShotArrow",
            delegate(FGOTreeItemInterface item)
            {
                Base(
                    "Prefabs/Units/RamShotArrowRigid",
                    false,
                    null
                );

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "Warden_GoatArcher_d",
                        "Art/Character/RamShot/Materials/RamShotG"
                    );
                }
            }
        );

        // Bow pattern. The gold swap targets only the bow's material; the LordArranex body recipe
        // swaps both body and bow.
        Define(
            "LordArranexBow",
            delegate(FGOTreeItemInterface item)
            {
                SkinnedAttachmentOrBase(
                    "Prefabs/Units/LordArranex01Bow",
                    null
                );
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                SlotBoneNames(
                    "Bow",
                    "Bone_Bowmaster",
                    "Bone_Bottom1",
                    "Bone_Bottom2",
                    "Bone_BowString",
                    "Bone_BowTop1",
                    "Bone_BowTop2"
                );

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "spiderKing_Bow01",
                        "Art/Character/LordArranex/Materials/LordArranex01G"
                    );
                }
            }
        );

        // Projectile tree; its gold swap targets spiderKing_RigidArrow01, a material of its own,
        // with the same replacement.
        Define(
            "LordArranexArrow",
            delegate(FGOTreeItemInterface item)
            {
                Base(
                    "Prefabs/Units/LordArranex01RigidArrow",
                    false,
                    null
                );

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "spiderKing_RigidArrow01",
                        "Art/Character/LordArranex/Materials/LordArranex01G"
                    );
                }
            }
        );

        // Bow pattern for SeethingSniper's bow.
        Define(
            "SeethingSniperBow",
            delegate(FGOTreeItemInterface item)
            {
                SkinnedAttachmentOrBase(
                    "Prefabs/Units/SpiderSniper_Bow01",
                    null
                );
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                SlotBoneNames(
                    "Bow",
                    "Bone_Bowmaster",
                    "Bone_Bottom1",
                    "Bone_Bottom2",
                    "Bone_BowString",
                    "Bone_BowTop1",
                    "Bone_BowTop2"
                );

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "spiderSniper_d",
                        "Art/Character/SeethingSniper/Materials/SeethingSniperG"
                    );
                }
            }
        );

        // Projectile tree; it shares the sniper's gold material.
        Define(
            "SeethingSniperArrow",
            delegate(FGOTreeItemInterface item)
            {
                Base(
                    "Prefabs/Units/SpiderSniper_Arrow01",
                    false,
                    null
                );

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "spiderSniper_d",
                        "Art/Character/SeethingSniper/Materials/SeethingSniperG"
                    );
                }
            }
        );

        // Bow pattern for AlchemistToxx's bow.
        Define(
            "AlchemistToxxBow",
            delegate(FGOTreeItemInterface item)
            {
                SkinnedAttachmentOrBase(
                    "Prefabs/Units/Toxx_Bow01",
                    null
                );
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                SlotBoneNames(
                    "Bow",
                    "Bone_Bowmaster",
                    "Bone_Bottom1",
                    "Bone_Bottom2",
                    "Bone_BowString",
                    "Bone_BowTop1",
                    "Bone_BowTop2"
                );

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "Toxx_d",
                        "Art/Character/AlchemistToxx/Materials/ToxxG"
                    );
                }
            }
        );

        // Projectile tree for AlchemistToxx.
        Define(
            "AlchemistToxxArrow",
            delegate(FGOTreeItemInterface item)
            {
                Base(
                    "Prefabs/Units/ToxxRigidArrow",
                    false,
                    null
                );

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "Toxx_d",
                        "Art/Character/AlchemistToxx/Materials/ToxxG"
                    );
                }
            }
        );

        // Bow pattern for Sagittaria's bow.
        Define(
            "SagittariaBow",
            delegate(FGOTreeItemInterface item)
            {
                SkinnedAttachmentOrBase(
                    "Prefabs/Units/Saggitaria01Bow",
                    null
                );
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                SlotBoneNames(
                    "Bow",
                    "Bone_Bowmaster",
                    "Bone_Bottom1",
                    "Bone_Bottom2",
                    "Bone_BowString",
                    "Bone_BowTop1",
                    "Bone_BowTop2"
                );

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "Saggitaria01",
                        "Art/Character/Saggitaria/Materials/SaggitariaG"
                    );
                }
            }
        );

        // Projectile tree for Sagittaria.
        Define(
            "SagittariaArrow",
            delegate(FGOTreeItemInterface item)
            {
                Base(
                    "Prefabs/Units/Saggitaria01RigidArrow",
                    false,
                    null
                );

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "Saggitaria01",
                        "Art/Character/Saggitaria/Materials/SaggitariaG"
                    );
                }
            }
        );

        // Bow pattern for ChildOfDestiny's bow.
        Define(
            "ChildOfDestinyBow",
            delegate(FGOTreeItemInterface item)
            {
                SkinnedAttachmentOrBase(
                    "Prefabs/Units/ChildOfDestiny01Bow",
                    null
                );
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                SlotBoneNames(
                    "Bow",
                    "Bone_Bowmaster",
                    "Bone_Bottom1",
                    "Bone_Bottom2",
                    "Bone_BowString",
                    "Bone_BowTop1",
                    "Bone_BowTop2"
                );

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "ChildOfDestiny_d",
                        "Art/Character/ChildOfDestiny/Materials/ChildOfDestinyG"
                    );
                }
            }
        );

        // Projectile tree for ChildOfDestiny.
        Define(
            "ChildOfDestinyArrow",
            delegate(FGOTreeItemInterface item)
            {
                Base(
                    "Prefabs/Units/ChildOfDestinyArrowRigid",
                    false,
                    null
                );

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "ChildOfDestiny_d",
                        "Art/Character/ChildOfDestiny/Materials/ChildOfDestinyG"
                    );
                }
            }
        );

        // Bow pattern for BeastStalker's bow.
        Define(
            "BeastStalkerBow",
            delegate(FGOTreeItemInterface item)
            {
                SkinnedAttachmentOrBase(
                    "Prefabs/Units/Beefcaker01Bow",
                    null
                );
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                SlotBoneNames(
                    "Bow",
                    "Bone_Bowmaster",
                    "Bone_Bottom1",
                    "Bone_Bottom2",
                    "Bone_BowString",
                    "Bone_BowTop1",
                    "Bone_BowTop2"
                );

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "Beefcaker01",
                        "Art/Character/Beefcaker/Materials/BeefCakerG"
                    );
                }
            }
        );

        // Bow pattern for GunnarStrongarm's bow.
        Define(
            "GunnarStrongarmBow",
            delegate(FGOTreeItemInterface item)
            {
                SkinnedAttachmentOrBase(
                    "Prefabs/Units/HornedArcher01Bow",
                    null
                );
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                SlotBoneNames(
                    "Bow",
                    "Bone_Bowmaster",
                    "Bone_Bottom1",
                    "Bone_Bottom2",
                    "Bone_BowString",
                    "Bone_BowTop1",
                    "Bone_BowTop2"
                );

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "Viking_HornedArcher_d",
                        "Art/Character/HornedArcher/Materials/HornedArcherG"
                    );
                }
            }
        );

        // Bow pattern without a gold branch, so every suffix builds the same tree.
        Define(
            "DeathSwoopBow",
            delegate(FGOTreeItemInterface item)
            {
                SkinnedAttachmentOrBase(
                    "Prefabs/Units/DeathCrane_Bow01",
                    null
                );
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                SlotBoneNames(
                    "Bow",
                    "Bone_Bowmaster",
                    "Bone_Bottom1",
                    "Bone_Bottom2",
                    "Bone_BowString",
                    "Bone_BowTop1",
                    "Bone_BowTop2"
                );
            }
        );

        // Bow pattern for ItzanaCloudshot's bow.
        Define(
            "ItzanaCloudshotBow",
            delegate(FGOTreeItemInterface item)
            {
                SkinnedAttachmentOrBase(
                    "Prefabs/Units/Itzana_Bow01",
                    null
                );
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                SlotBoneNames(
                    "Bow",
                    "Bone_Bowmaster",
                    "Bone_Bottom1",
                    "Bone_Bottom2",
                    "Bone_BowString",
                    "Bone_BowTop1",
                    "Bone_BowTop2"
                );

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "Itzana01",
                        "Art/Character/Itzana/Materials/ItzanaGold"
                    );
                }
            }
        );

        // Generic bows register the same six bones under slot Weapon rather than Bow, and have no
        // gold branch.
        Define(
            "Shortbow",
            delegate(FGOTreeItemInterface item)
            {
                SkinnedAttachmentOrBase("Prefabs/Weapons/Bow/Bow06", null);
                TransformColor2("PlayerColor");
                TransformColor3("PlayerColorB");
                SlotBoneNames(
                    "Weapon",
                    "Bone_Bowmaster",
                    "Bone_Bottom1",
                    "Bone_Bottom2",
                    "Bone_BowString",
                    "Bone_BowTop1",
                    "Bone_BowTop2"
                );
            }
        );

        // Projectile tree: only the root prefab, unmirrored, with nothing queued for Build to
        // apply.
        Define(
            "ShortbowArrow",
            delegate(FGOTreeItemInterface item)
            {
                Base("Prefabs/Weapons/Bow/Bow06Arrow", false, null);
            }
        );

        // Generic bow built from Bow02, slot Weapon.
        Define(
            "RatBoneRecurve",
            delegate(FGOTreeItemInterface item)
            {
                SkinnedAttachmentOrBase("Prefabs/Weapons/Bow/Bow02", null);
                TransformColor2("PlayerColor");
                TransformColor3("PlayerColorB");
                SlotBoneNames(
                    "Weapon",
                    "Bone_Bowmaster",
                    "Bone_Bottom1",
                    "Bone_Bottom2",
                    "Bone_BowString",
                    "Bone_BowTop1",
                    "Bone_BowTop2"
                );
            }
        );

        // Generic bow built from Bow04, slot Weapon.
        Define(
            "GladiusArc",
            delegate(FGOTreeItemInterface item)
            {
                SkinnedAttachmentOrBase("Prefabs/Weapons/Bow/Bow04", null);
                TransformColor2("PlayerColor");
                TransformColor3("PlayerColorB");
                SlotBoneNames(
                    "Weapon",
                    "Bone_Bowmaster",
                    "Bone_Bottom1",
                    "Bone_Bottom2",
                    "Bone_BowString",
                    "Bone_BowTop1",
                    "Bone_BowTop2"
                );
            }
        );

        // Generic bow built from Bow05, slot Weapon.
        Define(
            "TanglevineBow",
            delegate(FGOTreeItemInterface item)
            {
                SkinnedAttachmentOrBase("Prefabs/Weapons/Bow/Bow05", null);
                TransformColor2("PlayerColor");
                TransformColor3("PlayerColorB");
                SlotBoneNames(
                    "Weapon",
                    "Bone_Bowmaster",
                    "Bone_Bottom1",
                    "Bone_Bottom2",
                    "Bone_BowString",
                    "Bone_BowTop1",
                    "Bone_BowTop2"
                );
            }
        );

        // Generic bow built from Bow07, slot Weapon.
        Define(
            "Thornshaft",
            delegate(FGOTreeItemInterface item)
            {
                SkinnedAttachmentOrBase("Prefabs/Weapons/Bow/Bow07", null);
                TransformColor2("PlayerColor");
                TransformColor3("PlayerColorB");
                SlotBoneNames(
                    "Weapon",
                    "Bone_Bowmaster",
                    "Bone_Bottom1",
                    "Bone_Bottom2",
                    "Bone_BowString",
                    "Bone_BowTop1",
                    "Bone_BowTop2"
                );
            }
        );

        // Generic bow built from Bow08, slot Weapon.
        Define(
            "Beastbane",
            delegate(FGOTreeItemInterface item)
            {
                SkinnedAttachmentOrBase("Prefabs/Weapons/Bow/Bow08", null);
                TransformColor2("PlayerColor");
                TransformColor3("PlayerColorB");
                SlotBoneNames(
                    "Weapon",
                    "Bone_Bowmaster",
                    "Bone_Bottom1",
                    "Bone_Bottom2",
                    "Bone_BowString",
                    "Bone_BowTop1",
                    "Bone_BowTop2"
                );
            }
        );

        // Generic bow built from Bow09, slot Weapon.
        Define(
            "UnfortunateSoul",
            delegate(FGOTreeItemInterface item)
            {
                SkinnedAttachmentOrBase("Prefabs/Weapons/Bow/Bow09", null);
                TransformColor2("PlayerColor");
                TransformColor3("PlayerColorB");
                SlotBoneNames(
                    "Weapon",
                    "Bone_Bowmaster",
                    "Bone_Bottom1",
                    "Bone_Bottom2",
                    "Bone_BowString",
                    "Bone_BowTop1",
                    "Bone_BowTop2"
                );
            }
        );

        // Generic bow built from Bow10Bow, slot Weapon.
        Define(
            "SnapbackShot",
            delegate(FGOTreeItemInterface item)
            {
                SkinnedAttachmentOrBase("Prefabs/Weapons/Bow/Bow10Bow", null);
                TransformColor2("PlayerColor");
                TransformColor3("PlayerColorB");
                SlotBoneNames(
                    "Weapon",
                    "Bone_Bowmaster",
                    "Bone_Bottom1",
                    "Bone_Bottom2",
                    "Bone_BowString",
                    "Bone_BowTop1",
                    "Bone_BowTop2"
                );
            }
        );

        // Generic bow; the longer prefab path is split over lines, but the calls match the others.
        Define(
            "IxtilisOffering",
            delegate(FGOTreeItemInterface item)
            {
                SkinnedAttachmentOrBase(
                    "Prefabs/Weapons/Bow/Bow11_ketsali",
                    null
                );
                TransformColor2("PlayerColor");
                TransformColor3("PlayerColorB");
                SlotBoneNames(
                    "Weapon",
                    "Bone_Bowmaster",
                    "Bone_Bottom1",
                    "Bone_Bottom2",
                    "Bone_BowString",
                    "Bone_BowTop1",
                    "Bone_BowTop2"
                );
            }
        );

        // Projectile tree for the generic bows; none of these queue colors, swaps or animation.
        Define(
            "RatBoneRecurveArrow",
            delegate(FGOTreeItemInterface item)
            {
                Base("Prefabs/Weapons/Bow/Bow02Arrow", false, null);
            }
        );

        // Projectile tree built from Bow04Arrow.
        Define(
            "GladiusArcArrow",
            delegate(FGOTreeItemInterface item)
            {
                Base("Prefabs/Weapons/Bow/Bow04Arrow", false, null);
            }
        );

        // Projectile tree built from Bow05Arrow.
        Define(
            "TanglevineBowArrow",
            delegate(FGOTreeItemInterface item)
            {
                Base("Prefabs/Weapons/Bow/Bow05Arrow", false, null);
            }
        );

        // Projectile tree built from Bow07Arrow.
        Define(
            "ThornshaftArrow",
            delegate(FGOTreeItemInterface item)
            {
                Base("Prefabs/Weapons/Bow/Bow07Arrow", false, null);
            }
        );

        // Projectile tree built from Bow08Arrow.
        Define(
            "BeastbaneArrow",
            delegate(FGOTreeItemInterface item)
            {
                Base("Prefabs/Weapons/Bow/Bow08Arrow", false, null);
            }
        );

        // Projectile tree for DeathSwoop, whose bow has no gold variant either.
        Define(
            "DeathSwoopArrow",
            delegate(FGOTreeItemInterface item)
            {
                Base(
                    "Prefabs/Weapons/Bow/DeathCrane_RiggidArrow01",
                    false,
                    null
                );
            }
        );

        // Projectile tree for ItzanaCloudshot; unlike the bow, it has no gold branch.
        Define(
            "ItzanaCloudshotArrow",
            delegate(FGOTreeItemInterface item)
            {
                Base("Prefabs/Weapons/Bow/Itzana_RigidArrow", false, null);
            }
        );

        // Projectile tree built from Bow09Arrow.
        Define(
            "UnfortunateSoulArrow",
            delegate(FGOTreeItemInterface item)
            {
                Base("Prefabs/Weapons/Bow/Bow09Arrow", false, null);
            }
        );

        // Projectile tree built from Bow10Arrow.
        Define(
            "SnapbackShotArrow",
            delegate(FGOTreeItemInterface item)
            {
                Base("Prefabs/Weapons/Bow/Bow10Arrow", false, null);
            }
        );

        // Projectile tree built from Bow11Arrow.
        Define(
            "IxtilisOfferingArrow",
            delegate(FGOTreeItemInterface item)
            {
                Base("Prefabs/Weapons/Bow/Bow11Arrow", false, null);
            }
        );

        #endregion

        // Unlike the other weapons, it queues no transform colors, so Build applies only the
        // optional gold swap.
        Define(
            "OratorSlingshot",
            delegate(FGOTreeItemInterface item)
            {
                SkinnedAttachmentOrBase(
                    "Prefabs/Units/Orator01Slingshot",
                    null
                );

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "Gladiator_CatoTomato_d",
                        "Art/Character/Orator/Materials/OratorG"
                    );
                }
            }
        );

        // Projectile tree sharing the archer's gold material.
        Define(
            "Arrow",
            delegate(FGOTreeItemInterface item)
            {
                Base("Prefabs/Units/Archer01RigidArrow", false, null);

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "Archer_d",
                        "Art/Character/Archer/Materials/ArcherG"
                    );
                }
            }
        );

        // Plain projectile tree that ignores every suffix.
        Define(
            "ArrowPlain",
            delegate(FGOTreeItemInterface item)
            {
                Base("Prefabs/Units/Archer01RigidArrowPlain", false, null);
            }
        );

        // Body recipe: Base mirrors the body when the item faces left, SkinnedAttachment hangs the
        // sword off mesh Prince01 and records slot Sword against that mesh, and SlotBoneNames
        // gives Sword its two bones on the root.
        Define(
            "KingBastionne",
            delegate(FGOTreeItemInterface item)
            {
                // IsLeftFacing is evaluated as an argument, reading the item Build stored just
                // before the recipe ran.
                Base("Prefabs/Units/Prince01Body", IsLeftFacing(), null);
                // A single tag keeps this on the plain prefab path. The tag Sword is stored on the
                // attachment and recorded as the slot name for mesh Prince01.
                SkinnedAttachment(
                    "Prefabs/Units/Prince01Sword",
                    "Prince01",
                    "Sword"
                );
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                SlotBoneNames(
                    "Sword",
                    "Bone_Sword01",
                    "Bone_Sword02"
                );
                // AnimDef only stores the definition; playback starts in Build after the swaps and
                // colors have been applied.
                AnimDef("KingBastionne");

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "Prince01",
                        "Art/Character/Prince/Materials/Prince01G"
                    );
                }
            }
        );

        // Two attachments share mesh CobaltQueen01 under different tags, but only Bow gets a bone
        // list; Quiver is recorded as a slot mesh name only.
        Define(
            "CobaltQueen",
            delegate(FGOTreeItemInterface item)
            {
                Base(
                    "Prefabs/Units/CobaltQueen01Body",
                    IsLeftFacing(),
                    null
                );
                SkinnedAttachment(
                    "Prefabs/Units/CobaltQueen01Bow",
                    "CobaltQueen01",
                    "Bow"
                );
                SkinnedAttachment(
                    "Prefabs/Units/CobaltQueen01Quiver",
                    "CobaltQueen01",
                    "Quiver"
                );
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                SlotBoneNames(
                    "Bow",
                    "Bone_Bowmaster",
                    "Bone_Bottom1",
                    "Bone_Bottom2",
                    "Bone_BowString",
                    "Bone_BowTop1",
                    "Bone_BowTop2"
                );
                // The definition named here is the one Build plays on NonHolderBase once the
                // recipe returns.
                AnimDef("CobaltQueen");

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "cobaltQueen01",
                        "Art/Character/CobaltQueen/Materials/CobaltG"
                    );
                }
            }
        );

        // Projectile tree sharing the queen's gold material.
        Define(
            "CobaltQueenArrow",
            delegate(FGOTreeItemInterface item)
            {
                Base(
                    "Prefabs/Units/CobaltQueen01RigidArrow",
                    false,
                    null
                );

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "cobaltQueen01",
                        "Art/Character/CobaltQueen/Materials/CobaltG"
                    );
                }
            }
        );

        // Attaches to mesh Footman, and the slot bone list matches FootmanSword's.
        Define(
            "Footman",
            delegate(FGOTreeItemInterface item)
            {
                Base("Prefabs/Units/Footman01Body", IsLeftFacing(), null);
                SkinnedAttachment(
                    "Prefabs/Units/Footman01Sword",
                    "Footman",
                    "Sword"
                );
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                SlotBoneNames("Sword", "Bone_SwordL");
                AnimDef("Footman");

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "Footman01",
                        "Art/Character/Footman/Materials/FootmanGold"
                    );
                }
            }
        );

        // The _Eighties branch swaps the body prefab and both attachments, and attaches to mesh
        // BaldricHairBody01 instead of Knight02. Colors, slots, animation and the gold check are
        // shared by both branches.
        Define(
            "SirBaldric",
            delegate(FGOTreeItemInterface item)
            {
                if (item.VanitySuffix == "_Eighties")
                {
                    Base(
                        "Prefabs/Units/BaldricHairBody_vanity01",
                        IsLeftFacing(),
                        null
                    );
                    SkinnedAttachment(
                        "Prefabs/Units/BaldricHairSword_vanity01",
                        "BaldricHairBody01",
                        "Sword"
                    );
                    SkinnedAttachment(
                        "Prefabs/Units/BaldricHairShield_vanity01",
                        "BaldricHairBody01",
                        "Shield"
                    );
                }
                else
                {
                    Base(
                        "Prefabs/Units/SirBaldric01Body",
                        IsLeftFacing(),
                        null
                    );
                    SkinnedAttachment(
                        "Prefabs/Units/SirBaldric01Sword",
                        "Knight02",
                        "Sword"
                    );
                    SkinnedAttachment(
                        "Prefabs/Units/SirBaldric01Shield",
                        "Knight02",
                        "Shield"
                    );
                }
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                // Two separate slots, one bone each. Registration order does not matter, because
                // each call only adds its own slot.
                SlotBoneNames("Sword", "Bone_Sword01");
                SlotBoneNames("Shield", "Bone_Shield");
                AnimDef("SirBaldric");

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "Knight_d",
                        "Art/Character/Knight02/Materials/KnightG"
                    );
                }
            }
        );

        // Hat, bow and quiver all attach to mesh Archer01; only Bow receives a bone list.
        Define(
            "BowMaiden",
            delegate(FGOTreeItemInterface item)
            {
                Base("Prefabs/Units/Archer01Body", IsLeftFacing(), null);
                SkinnedAttachment(
                    "Prefabs/Units/Archer01Hat",
                    "Archer01",
                    "Hat"
                );
                SkinnedAttachment(
                    "Prefabs/Units/Archer01Bow",
                    "Archer01",
                    "Bow"
                );
                SkinnedAttachment(
                    "Prefabs/Units/Archer01QuiverL",
                    "Archer01",
                    "Quiver"
                );
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                SlotBoneNames(
                    "Bow",
                    "Bone_Bowmaster",
                    "Bone_Bottom1",
                    "Bone_Bottom2",
                    "Bone_BowString",
                    "Bone_BowTop1",
                    "Bone_BowTop2"
                );
                AnimDef("BowMaiden");

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "Archer_d",
                        "Art/Character/Archer/Materials/ArcherG"
                    );
                }
            }
        );

        // Three attachments to mesh wizard001. The gold branch queues two swaps, body and owl,
        // which Build applies in that order.
        Define(
            "MagisterAlberic",
            delegate(FGOTreeItemInterface item)
            {
                Base("Prefabs/Units/Wizard01Body", IsLeftFacing(), null);
                SkinnedAttachment(
                    "Prefabs/Units/Wizard01Book",
                    "wizard001",
                    "Book"
                );
                SkinnedAttachment(
                    "Prefabs/Units/Wizard01Staff",
                    "wizard001",
                    "Staff"
                );
                SkinnedAttachment(
                    "Prefabs/Units/Wizard01Owl",
                    "wizard001",
                    "Owl"
                );
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                SlotBoneNames("Staff", "Bone_Staff");
                AnimDef("MagisterAlberic");

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "wizard01",
                        "Art/Character/Wizard/Materials/WizardG"
                    );
                    ReplaceMaterial(
                        "wizardBird01",
                        "Art/Character/Wizard/Materials/WizardBirdG"
                    );
                }
            }
        );

        // Attaches the staff to mesh Cleric and registers Staff with Bone_Staff01.
        Define(
            "ClericOfTheSpire",
            delegate(FGOTreeItemInterface item)
            {
                Base("Prefabs/Units/Cleric01Body", IsLeftFacing(), null);
                SkinnedAttachment(
                    "Prefabs/Units/Cleric01Staff",
                    "Cleric",
                    "Staff"
                );
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                SlotBoneNames("Staff", "Bone_Staff01");
                AnimDef("ClericOfTheSpire");

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "cleric01",
                        "Art/Character/Cleric/Materials/ClericG"
                    );
                }
            }
        );

        // The two blades carry tags SwordL and SwordR, while the bone slot is named Sword. These
        // strings are only compared in the LoadFromGOTree lookup, which this recipe does not use.
        Define(
            "Confessor",
            delegate(FGOTreeItemInterface item)
            {
                Base("Prefabs/Units/Assassin01Body", IsLeftFacing(), null);
                SkinnedAttachment(
                    "Prefabs/Units/Assassin01SwordL01",
                    "Assassin01Body",
                    "SwordL"
                );
                SkinnedAttachment(
                    "Prefabs/Units/Assassin01SwordR01",
                    "Assassin01Body",
                    "SwordR"
                );
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                SlotBoneNames("Sword", "Bone_SwordR");
                AnimDef("Confessor");

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "Assassin01",
                        "Art/Character/Assassin/Materials/AssassinG"
                    );
                }
            }
        );

        // SlotBoneNames(Lance) passes an empty params array, so slot Lance is registered with no
        // bones.
        Define(
            "AttackPony",
            delegate(FGOTreeItemInterface item)
            {
                Base("Prefabs/Units/Cavalry01Body", IsLeftFacing(), null);
                SkinnedAttachment(
                    "Prefabs/Units/Cavalry01Lance",
                    "Cavalry",
                    "Lance"
                );
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                SlotBoneNames("Lance");
                AnimDef("AttackPony");

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "Calvary_d",
                        "Art/Character/Cavalry/Materials/CavalryG"
                    );
                }
            }
        );

        // Slot Cleaver is registered with no bones, like the pony's lance.
        Define(
            "BattleChef",
            delegate(FGOTreeItemInterface item)
            {
                Base("Prefabs/Units/BattleChef01Body", IsLeftFacing(), null);
                SkinnedAttachment(
                    "Prefabs/Units/BattleChef01Cleaver",
                    "chefBody_low",
                    "Cleaver"
                );
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                SlotBoneNames("Cleaver");
                AnimDef("BattleChef");

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "battleChef_d",
                        "Art/Character/BattleChef/Materials/BattleChefG"
                    );
                }
            }
        );

        // Projectile tree for the chef's thrown cleaver, sharing the chef's gold material.
        Define(
            "BattleChefCleaver",
            delegate(FGOTreeItemInterface item)
            {
                Base(
                    "Prefabs/Units/BattleChef01RigidCleaver",
                    false,
                    null
                );

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "battleChef_d",
                        "Art/Character/BattleChef/Materials/BattleChefG"
                    );
                }
            }
        );

        // Attaches the mace to mesh Rook_Final, with the Hammer slot matching RookHammer's.
        Define(
            "Rook",
            delegate(FGOTreeItemInterface item)
            {
                Base("Prefabs/Units/Rook_Body01", IsLeftFacing(), null);
                SkinnedAttachment(
                    "Prefabs/Units/Rook_Mace01",
                    "Rook_Final",
                    "Hammer"
                );
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                SlotBoneNames("Hammer", "Bone_Mace01");
                AnimDef("Rook");

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "Rook_d",
                        "Art/Character/Rook/Materials/RookG"
                    );
                }
            }
        );

        // Attaches to mesh Stone01, with the Hammer slot matching EnforcerHammer's.
        Define(
            "Enforcer",
            delegate(FGOTreeItemInterface item)
            {
                Base("Prefabs/Units/SgtStone_Body01", IsLeftFacing(), null);
                SkinnedAttachment(
                    "Prefabs/Units/SgtStone_Mace01",
                    "Stone01",
                    "Hammer"
                );
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                SlotBoneNames("Hammer", "Bone_Mace01");
                AnimDef("Enforcer");

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "SgtStone01",
                        "Art/Character/SgtStone/Materials/SgtStoneG"
                    );
                }
            }
        );

        // Attaches to mesh Smithy_Final, with the Hammer slot matching SmithyHammer's.
        Define(
            "Smithy",
            delegate(FGOTreeItemInterface item)
            {
                Base("Prefabs/Units/Smithy_Body01", IsLeftFacing(), null);
                SkinnedAttachment(
                    "Prefabs/Units/Smithy_Mace01",
                    "Smithy_Final",
                    "Hammer"
                );
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                SlotBoneNames("Hammer", "Bone_Mace01");
                AnimDef("Smithy");

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "Smithy_d",
                        "Art/Character/Smithy/Materials/SmithyG"
                    );
                }
            }
        );

        // Body only: no attachments and no slots, so Build's work is the colors, the optional swap
        // and the animation.
        Define(
            "COGS",
            delegate(FGOTreeItemInterface item)
            {
                Base("Prefabs/Units/Forge01Body", IsLeftFacing(), null);
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                AnimDef("COGS");

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "Forge_d",
                        "Art/Character/Forge/Materials/ForgeG"
                    );
                }
            }
        );

        // The gold branch queues two swaps to the same replacement material; the staff's props
        // material is covered by the second.
        Define(
            "CunningApprentice",
            delegate(FGOTreeItemInterface item)
            {
                Base(
                    "Prefabs/Units/Apprentice01Body",
                    IsLeftFacing(),
                    null
                );
                SkinnedAttachment(
                    "Prefabs/Units/Apprentice01Book",
                    "apprenticeFinal",
                    "Book"
                );
                SkinnedAttachment(
                    "Prefabs/Units/Apprentice_Staff01",
                    "apprenticeFinal",
                    "Staff"
                );
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                SlotBoneNames("Staff", "Bone_Staff01");
                AnimDef("CunningApprentice");

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "Apprentice_d",
                        "Art/Character/Apprentice/Materials/ApprenticeG"
                    );
                    ReplaceMaterial(
                        "Apprentice_Props",
                        "Art/Character/Apprentice/Materials/ApprenticeG"
                    );
                }
            }
        );

        // Trumpet and baton attach to mesh Trumpeter01, and neither gets a bone slot.
        Define(
            "Trumpeter",
            delegate(FGOTreeItemInterface item)
            {
                Base("Prefabs/Units/Trumpeter01Body", IsLeftFacing(), null);
                SkinnedAttachment(
                    "Prefabs/Units/Trumpeter01Trumpet",
                    "Trumpeter01",
                    "Trumpet"
                );
                SkinnedAttachment(
                    "Prefabs/Units/Trumpeter01Baton",
                    "Trumpeter01",
                    "Baton"
                );
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                AnimDef("Trumpeter");

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "Trumpeter01",
                        "Art/Character/Trumpeter/Materials/TrumpeterG"
                    );
                }
            }
        );

        // Five attachments to mesh QuarterMaster, each with a matching one-bone slot registered
        // below. Each tag equals its slot name.
        Define(
            "Quartermaster",
            delegate(FGOTreeItemInterface item)
            {
                Base(
                    "Prefabs/Units/QuarterMaster01Body",
                    IsLeftFacing(),
                    null
                );
                SkinnedAttachment(
                    "Prefabs/Units/QuarterMaster01Plans",
                    "QuarterMaster",
                    "Plans"
                );
                SkinnedAttachment(
                    "Prefabs/Units/QuarterMaster01Hammer",
                    "QuarterMaster",
                    "Hammer"
                );
                SkinnedAttachment(
                    "Prefabs/Units/QuarterMaster01Quiver",
                    "QuarterMaster",
                    "Quiver"
                );
                SkinnedAttachment(
                    "Prefabs/Units/QuarterMaster01Spear",
                    "QuarterMaster",
                    "Spear"
                );
                SkinnedAttachment(
                    "Prefabs/Units/QuarterMaster01Sword",
                    "QuarterMaster",
                    "Sword"
                );
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                SlotBoneNames("Plans", "Bone_Paper");
                SlotBoneNames("Hammer", "Bone_PackHammer");
                SlotBoneNames("Quiver", "Bone_PackQuiver");
                SlotBoneNames("Spear", "Bone_PackSpear");
                SlotBoneNames("Sword", "Bone_PackSwordSleeve");
                AnimDef("Quartermaster");

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "Council_QuarteMaster_d",
                        "Art/Character/QuarterMaster/Materials/QuarterMasterG"
                    );
                }
            }
        );

        // Only recipe here that uses the LoadFromGOTree path: the bow is a nested tree built by
        // name rather than a prefab.
        Define(
            "LongshotArcher",
            delegate(FGOTreeItemInterface item)
            {
                Base(
                    "Prefabs/Units/LongshotArcher01Body",
                    IsLeftFacing(),
                    null
                );
                // Must run before the SkinnedAttachment below, because that call looks the Bow
                // slot up on this Base. The list registered here, seven bones including Bone_Hat,
                // is what the nested bow is attached with.
                SlotBoneNames(
                    "Bow",
                    "Bone_Bowmaster",
                    "Bone_Bottom1",
                    "Bone_Bottom2",
                    "Bone_BowString",
                    "Bone_BowTop1",
                    "Bone_BowTop2",
                    "Bone_Hat"
                );
                // LongshotArcherBow is a builder name, not a prefab path. With tags Bow and
                // LoadFromGOTree, the bow tree is built by a nested Build, Bow matches the slot
                // above, and the bow's root is attached to mesh longshotBody with those seven
                // bones. In enumeration this call records the string LongshotArcherBow in the
                // prefab set exactly as given.
                SkinnedAttachment(
                    "LongshotArcherBow",
                    "longshotBody",
                    "Bow",
                    "LoadFromGOTree"
                );

                // Queued after the nested build has drained the shared lists, so these entries
                // belong to this tree alone and are applied when the outer Build finishes.
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                AnimDef("LongshotArcher");

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "longshot_d",
                        "Art/Character/Longshot/Materials/LongshotG"
                    );
                }
            }
        );

        // Projectile tree sharing the archer's gold material.
        Define(
            "LongshotArcherArrow",
            delegate(FGOTreeItemInterface item)
            {
                Base(
                    "Prefabs/Units/LongshotArcherArrowRigid",
                    false,
                    null
                );

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "longshot_d",
                        "Art/Character/Longshot/Materials/LongshotG"
                    );
                }
            }
        );

        // Body-only recipe with a gold swap.
        Define(
            "PrideProtector",
            delegate(FGOTreeItemInterface item)
            {
                Base("Prefabs/Units/Lion_Body01", IsLeftFacing(), null);
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                AnimDef("PrideProtector");

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "CouncilLion_d",
                        "Art/Character/PrideProtector/Materials/CouncilLionG"
                    );
                }
            }
        );

        // Body only, with no gold branch.
        Define(
            "Attackifier",
            delegate(FGOTreeItemInterface item)
            {
                Base("Prefabs/Units/AttackAmplifier", IsLeftFacing(), null);
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                AnimDef("Attackifier");
            }
        );

        // The _Eighties branch picks the vanity body, bow and crown on mesh ViridianFinal_vanity.
        // The Bow and Crown slots below are registered for both branches.
        Define(
            "Viridian",
            delegate(FGOTreeItemInterface item)
            {
                if (item.VanitySuffix == "_Eighties")
                {
                    Base(
                        "Prefabs/Units/ViridianVanityBody01",
                        IsLeftFacing(),
                        null
                    );
                    SkinnedAttachment(
                        "Prefabs/Units/ViridianVanityBow01",
                        "ViridianFinal_vanity",
                        "Bow"
                    );
                    SkinnedAttachment(
                        "Prefabs/Units/ViridianVanityCrown01",
                        "ViridianFinal_vanity",
                        "Crown"
                    );
                }
                else
                {
                    Base("Prefabs/Units/Viridian01Body", IsLeftFacing(), null);
                        SkinnedAttachment("Prefabs/Units/Viridian01Bow", "Viridian01", "Bow");
                        SkinnedAttachment("Prefabs/Units/Viridian01Crown", "Viridian01", "Crown");
                }
                TransformColor2("PlayerColor");
                TransformColor3("PlayerColorB");
                    SlotBoneNames("Bow", "Bone_Bowmaster", "Bone_Bottom1", "Bone_Bottom2", "Bone_BowString", "Bone_BowTop1", "Bone_BowTop2");
                    SlotBoneNames("Crown", "Bone_HeadCrown");
                     AnimDef("Viridian");
                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "Viridian_d",
                        "Art/Character/Viridian/Materials/ViridianG"
                    );
                }
            }
        );

        // Projectile tree sharing Viridian's gold material.
        Define(
            "ViridianArrow",
            delegate(FGOTreeItemInterface item)
            {
                Base("Prefabs/Units/Viridian01ArrowRigid", false, null);

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "Viridian_d",
                        "Art/Character/Viridian/Materials/ViridianG"
                    );
                }
            }
        );

        // A single bow on mesh MushBowman with the standard six-bone Bow slot.
        Define(
            "Truffler",
            delegate(FGOTreeItemInterface item)
            {
                Base("Prefabs/Units/MushroomBowman01Body", IsLeftFacing(), null);
                    SkinnedAttachment("Prefabs/Units/MushroomBowman01Bow", "MushBowman", "Bow");
                TransformColor2("PlayerColor");
                TransformColor3("PlayerColorB");
                    SlotBoneNames("Bow", "Bone_Bowmaster", "Bone_Bottom1", "Bone_Bottom2", "Bone_BowString", "Bone_BowTop1", "Bone_BowTop2");
                     AnimDef("Truffler");
                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "MushroomBowman01",
                        "Art/Character/MushroomBowman/Materials/TrufflerG"
                    );
                }
            }
        );

        // Body only with a gold swap.
        Define(
            "Stoneling",
            delegate(FGOTreeItemInterface item)
            {
                Base("Prefabs/Units/Smidge01", IsLeftFacing(), null);
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                     AnimDef("Stoneling");
                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "Smidge01",
                        "Art/Character/Smidge/Materials/SmidgeG"
                    );
                }
            }
        );

        // Body only with a gold swap.
        Define(
            "StoneSpeaker",
            delegate(FGOTreeItemInterface item)
            {
                Base("Prefabs/Units/GrannoxBody01", IsLeftFacing(), null);
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                     AnimDef("StoneSpeaker");
                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "Grannox01",
                        "Art/Character/Grannox/Materials/StoneSpeakerG"
                    );
                }
            }
        );

        // The gold branch swaps the body material and the hammer's Mace02Hammer. Both are applied,
        // in queue order, before the colors.
        Define(
            "Timbaer",
            delegate(FGOTreeItemInterface item)
            {
                Base("Prefabs/Units/Grasshammer01Body", IsLeftFacing(), null);
                    SkinnedAttachment("Prefabs/Weapons/Mace/Mace02", "GrassHammer01", "Hammer");
                TransformColor2("PlayerColor");
                TransformColor3("PlayerColorB");
                    SlotBoneNames("Hammer", "Bone_Mace01");
                     AnimDef("Timbaer");
                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "grasshammer01",
                        "Art/Character/GrassHammer/Materials/GrassHammerG"
                    );
                    ReplaceMaterial(
                        "Mace02Hammer",
                        "Art/Weapons/Mace/Materials/HammerG"
                    );
                }
            }
        );

        // Attaches the staff to mesh Warden_fireStick01 and registers Staff with Bone_Staff01.
        Define(
            "EmberWeald",
            delegate(FGOTreeItemInterface item)
            {
                Base(
                    "Prefabs/Units/FireStick01Body",
                    IsLeftFacing(),
                    null
                );
                SkinnedAttachment(
                    "Prefabs/Units/FireStick01Staff",
                    "Warden_fireStick01",
                    "Staff"
                );
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                SlotBoneNames("Staff", "Bone_Staff01");
                AnimDef("EmberWeald");

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "Warden_FireStick",
                        "Art/Character/FireStick/Materials/EmberWealdG"
                    );
                }
            }
        );

        // Effect projectile: only an unmirrored root from the FX prefabs, with nothing queued.
        Define(
            "EmberWealdFire",
            delegate(FGOTreeItemInterface item)
            {
                Base(
                    "Prefabs/FX/FXWardenIgniProjectile",
                    false,
                    null
                );
            }
        );

        // Sword and shield on mesh Warden_GrizzleyFinal, each with its own one-bone slot.
        Define(
            "UrsaKnight",
            delegate(FGOTreeItemInterface item)
            {
                Base(
                    "Prefabs/Units/Grizzly01Body",
                    IsLeftFacing(),
                    null
                );
                SkinnedAttachment(
                    "Prefabs/Units/Grizzly01Sword",
                    "Warden_GrizzleyFinal",
                    "Sword"
                );
                SkinnedAttachment(
                    "Prefabs/Units/Grizzly01Shield",
                    "Warden_GrizzleyFinal",
                    "Shield"
                );
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                SlotBoneNames("Sword", "Bone_Sword01");
                SlotBoneNames("Shield", "Bone_Shield");
                AnimDef("UrsaKnight");

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "Warden_Grizzley_d",
                        "Art/Character/Grizzly/Materials/GrizzlyG"
                    );
                }
            }
        );

        // Spear on mesh Mushroom001 with slot Spear and Bone_Spear01.
        Define(
            "FungalCohort",
            delegate(FGOTreeItemInterface item)
            {
                Base(
                    "Prefabs/Units/MushroomWarrior01Body",
                    IsLeftFacing(),
                    null
                );
                SkinnedAttachment(
                    "Prefabs/Units/MushroomWarrior01Spear",
                    "Mushroom001",
                    "Spear"
                );
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                SlotBoneNames("Spear", "Bone_Spear01");
                AnimDef("FungalCohort");

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "MushroomWarrior01",
                        "Art/Character/MushroomWarrior/Materials/MushroomWarriorG"
                    );
                }
            }
        );

        // Body only with a gold swap.
        Define(
            "Sylvant",
            delegate(FGOTreeItemInterface item)
            {
                Base("Prefabs/Units/Sylvant01", IsLeftFacing(), null);
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                AnimDef("Sylvant");

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "Sylvant_d",
                        "Art/Character/Sylvant/Materials/SylvantG"
                    );
                }
            }
        );

        // Hammer on mesh BogSledgeFinal with the standard Hammer slot.
        Define(
            "GroveGuardian",
            delegate(FGOTreeItemInterface item)
            {
                Base("Prefabs/Units/Grove01Body", IsLeftFacing(), null);
                SkinnedAttachment(
                    "Prefabs/Units/Grove01Hammer",
                    "BogSledgeFinal",
                    "Hammer"
                );
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                SlotBoneNames("Hammer", "Bone_Mace01");
                AnimDef("GroveGuardian");

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "BogSledge_d",
                        "Art/Character/GroveGuardian/Materials/GroveGuardianG"
                    );
                }
            }
        );

        // The bottle attaches under tag Bottle but gets no bone slot; only the sword does.
        Define(
            "GnomeWrekker",
            delegate(FGOTreeItemInterface item)
            {
                Base(
                    "Prefabs/Units/GnomeWrekker_Body01",
                    IsLeftFacing(),
                    null
                );
                SkinnedAttachment(
                    "Prefabs/Units/GnomeWrekker_Sword01",
                    "GnomeWarrior01",
                    "Sword"
                );
                SkinnedAttachment(
                    "Prefabs/Units/GnomeWrekker_Bottle01",
                    "GnomeWarrior01",
                    "Bottle"
                );
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                SlotBoneNames("Sword", "Bone_Sword01");
                AnimDef("GnomeWrekker");

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "GnomeWarrior01",
                        "Art/Character/GnomeWrekker/Materials/GnomeWarriorG"
                    );
                }
            }
        );

        // Staff on mesh PoletissFinal with slot Staff.
        Define(
            "SporeKeeper",
            delegate(FGOTreeItemInterface item)
            {
                Base(
                    "Prefabs/Units/Poletiss_Body01",
                    IsLeftFacing(),
                    null
                );
                SkinnedAttachment(
                    "Prefabs/Units/Poletiss_Staff01",
                    "PoletissFinal",
                    "Staff"
                );
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                SlotBoneNames("Staff", "Bone_Staff01");
                AnimDef("SporeKeeper");

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "Poletiss_d",
                        "Art/Character/Poletiss/Materials/PoletissG"
                    );
                }
            }
        );

        // Body only and no gold branch. WispFreed builds the same prefab with a different
        // definition.
        Define(
            "Wisp",
            delegate(FGOTreeItemInterface item)
            {
                Base("Prefabs/Units/Wisp", IsLeftFacing(), null);
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                AnimDef("Wisp");
            }
        );

        // Bowl and acorn attach to mesh Skeekers with no bone slots.
        Define(
            "NutLobber",
            delegate(FGOTreeItemInterface item)
            {
                Base("Prefabs/Units/Nutlobber_Body01", IsLeftFacing(), null);
                    SkinnedAttachment("Prefabs/Units/Nutlobber_AcornBowl01", "Skeekers", "Bowl");
                    SkinnedAttachment("Prefabs/Units/Nutlobber_Acorn01", "Skeekers", "Acorn");
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                AnimDef("NutLobber");

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "Skeekers_d",
                        "Art/Character/NutLobber/Materials/SkeekersG"
                    );
                }
            }
        );

        // Projectile tree for the thrown acorn, sharing the gold material.
        Define(
            "NutLobberAcorn",
            delegate(FGOTreeItemInterface item)
            {
                Base(
                    "Prefabs/Units/Nutlobber_RigidArrow01",
                    false,
                    null
                );

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "Skeekers_d",
                        "Art/Character/NutLobber/Materials/SkeekersG"
                    );
                }
            }
        );

        // Body only and no gold branch.
        Define(
            "Bramblemite",
            delegate(FGOTreeItemInterface item)
            {
                Base(
                    "Prefabs/Units/BrambleMite_Body01",
                    IsLeftFacing(),
                    null
                );
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                AnimDef("Bramblemite");
            }
        );

        // Spear on mesh Bunny with slot Spear.
        Define(
            "BunnyPatrol",
            delegate(FGOTreeItemInterface item)
            {
                Base("Prefabs/Units/Bunny01Body", IsLeftFacing(), null);
                SkinnedAttachment(
                    "Prefabs/Units/Bunny01Spear",
                    "Bunny",
                    "Spear"
                );
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                SlotBoneNames("Spear", "Bone_Spear01");
                AnimDef("BunnyPatrol");

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "Warden_Rabbit_d",
                        "Art/Character/Bunny/Materials/BunnyG"
                    );
                }
            }
        );

        // Same spear, mesh and animation definition as BunnyPatrol on a different body prefab; its
        // gold branch swaps two materials, grey and brown.
        Define(
            "BunnyPatrolClone",
            delegate(FGOTreeItemInterface item)
            {
                Base(
                    "Prefabs/Units/Bunny02Body",
                    IsLeftFacing(),
                    null
                );
                SkinnedAttachment(
                    "Prefabs/Units/Bunny01Spear",
                    "Bunny",
                    "Spear"
                );
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                SlotBoneNames("Spear", "Bone_Spear01");
                AnimDef("BunnyPatrol");

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "Warden_RabbitGrey",
                        "Art/Character/Bunny/Materials/BunnyGreyG"
                    );
                    ReplaceMaterial(
                        "Warden_Rabbit_d",
                        "Art/Character/Bunny/Materials/BunnyG"
                    );
                }
            }
        );

        // Body only with a gold swap.
        Define(
            "DeathStalkCharger",
            delegate(FGOTreeItemInterface item)
            {
                Base(
                    "Prefabs/Units/MushroomHulk_Body01",
                    IsLeftFacing(),
                    null
                );
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                AnimDef("DeathStalkCharger");

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "Warden_MushroomHulk_d",
                        "Art/Character/MushroomHulk/Materials/MushroomHulkG"
                    );
                }
            }
        );

        // Body only with a gold swap.
        Define(
            "GladeSentinel",
            delegate(FGOTreeItemInterface item)
            {
                Base(
                    "Prefabs/Units/ForestTender01",
                    IsLeftFacing(),
                    null
                );
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                AnimDef("GladeSentinel");

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "ForestTender_d",
                        "Art/Character/ForestTender/Materials/ForestTenderG"
                    );
                }
            }
        );

        // Mace on mesh fayFighterBody with the Hammer slot.
        Define(
            "PricklePixie",
            delegate(FGOTreeItemInterface item)
            {
                Base(
                    "Prefabs/Units/PricklePixie01Body",
                    IsLeftFacing(),
                    null
                );
                SkinnedAttachment(
                    "Prefabs/Units/PricklePixie01Mace",
                    "fayFighterBody",
                    "Hammer"
                );
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                SlotBoneNames("Hammer", "Bone_Mace01");
                AnimDef("PricklePixie");

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "fayFighter_d",
                        "Art/Character/PricklePixie/Materials/PricklePixieG"
                    );
                }
            }
        );

        // Bow on mesh ForestTender with the six-bone Bow slot.
        Define(
            "RamShot",
            delegate(FGOTreeItemInterface item)
            {
                Base("Prefabs/Units/RamShot01Body", IsLeftFacing(), null);
                SkinnedAttachment(
                    "Prefabs/Units/RamShot01Bow",
                    "ForestTender",
                    "Bow"
                );
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                SlotBoneNames(
                    "Bow",
                    "Bone_Bowmaster",
                    "Bone_Bottom1",
                    "Bone_Bottom2",
                    "Bone_BowString",
                    "Bone_BowTop1",
                    "Bone_BowTop2"
                );
                AnimDef("RamShot");

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "Warden_GoatArcher_d",
                        "Art/Character/RamShot/Materials/RamShotG"
                    );
                }
            }
        );

        // Sword on mesh GrovePruner with a one-bone Sword slot.
        Define(
            "RoyalAttendant",
            delegate(FGOTreeItemInterface item)
            {
                Base(
                    "Prefabs/Units/Warden_GrovePruner_Body01",
                    IsLeftFacing(),
                    null
                );
                SkinnedAttachment(
                    "Prefabs/Units/Warden_GrovePruner_Sword01",
                    "GrovePruner",
                    "Sword"
                );
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                SlotBoneNames("Sword", "Bone_Sword01");
                AnimDef("RoyalAttendant");

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "Warden_GrovePruner_d",
                        "Art/Character/GrovePruner/Materials/GrovePrunerG"
                    );
                }
            }
        );

                    // Never mirrored and never colored; it shares its animation definition with
                    // ThornedBramble.
                    Define("Bramble", delegate (FGOTreeItemInterface item)
                    {
                        Base("Prefabs/Units/Bramble03", false, null);
                        AnimDef("Bramble");
                    });
                    // Same definition as Bramble on a different prefab.
                    Define("ThornedBramble", delegate (FGOTreeItemInterface item)
                    {
                        Base("Prefabs/Units/Bramble", false, null);
                        AnimDef("Bramble");
                    });
        // Never mirrored, yet colored and animated.
        Define(
            "ManaStone",
            delegate(FGOTreeItemInterface item)
            {
                Base("Prefabs/Units/ManaStone", false, null);
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                AnimDef("ManaStone");
            }
        );

        // Bloom and grass attach to mesh LifeBlossom_trunk with no bone slots, and there is no
        // gold branch.
        Define(
            "LifeBlossom",
            delegate(FGOTreeItemInterface item)
            {
                Base(
                    "Prefabs/Units/LifeBlossom_Body01",
                    IsLeftFacing(),
                    null
                );
                SkinnedAttachment(
                    "Prefabs/Units/LifeBlossom_Bloom01",
                    "LifeBlossom_trunk",
                    "Bloom"
                );
                SkinnedAttachment(
                    "Prefabs/Units/LifeBlossom_Grass01",
                    "LifeBlossom_trunk",
                    "Grass"
                );
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                AnimDef("LifeBlossom");
            }
        );

        // Both branches attach Necro01Book, to different meshes; only the body and staff prefabs
        // change for _Eighties.
        Define(
            "NecromancerMarax",
            delegate(FGOTreeItemInterface item)
            {
                if (item.VanitySuffix == "_Eighties")
                {
                    Base(
                        "Prefabs/Units/MaraxVanityBody01",
                        IsLeftFacing(),
                        null
                    );
                    SkinnedAttachment(
                        "Prefabs/Units/Necro01Book",
                        "MaraxVanityBody",
                        "Book"
                    );
                    SkinnedAttachment(
                        "Prefabs/Units/MaraxVanityStaff01",
                        "MaraxVanityBody",
                        "Staff"
                    );
                }
                else
                {
                    Base("Prefabs/Units/Necro01Body", IsLeftFacing(), null);
                    SkinnedAttachment(
                        "Prefabs/Units/Necro01Book",
                        "necroBody",
                        "Book"
                    );
                    SkinnedAttachment(
                        "Prefabs/Units/Necro01Staff",
                        "necroBody",
                        "Staff"
                    );
                }
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                SlotBoneNames("Staff", "Bone_Staff01");
                AnimDef("NecromancerMarax");

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "necro_d_final",
                        "Art/Character/Necro/Materials/NecroG"
                    );
                }
            }
        );

        // Effect projectile with nothing queued.
        Define(
            "NecroAttackProjectile",
            delegate(FGOTreeItemInterface item)
            {
                Base(
                    "Prefabs/FX/FXDarkElf_NecroAttackProjectile",
                    false,
                    null
                );
            }
        );

        // Body only, with a gold swap on PhantomBones.
        Define(
            "Phantom",
            delegate(FGOTreeItemInterface item)
            {
                Base(
                    "Prefabs/Units/NecroPhantom01",
                    IsLeftFacing(),
                    null
                );
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                AnimDef("Phantom");

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "PhantomBones",
                        "Art/Character/NecroPhantom/Materials/NecroPhantom01G"
                    );
                }
            }
        );

        // The gold branch swaps both the body and the bow material to one replacement.
        Define(
            "LordArranex",
            delegate(FGOTreeItemInterface item)
            {
                Base(
                    "Prefabs/Units/LordArranex01Body",
                    IsLeftFacing(),
                    null
                );
                SkinnedAttachment(
                    "Prefabs/Units/LordArranex01Bow",
                    "spiderKingChest_low",
                    "Bow"
                );
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                SlotBoneNames(
                    "Bow",
                    "Bone_Bowmaster",
                    "Bone_Bottom1",
                    "Bone_Bottom2",
                    "Bone_BowString",
                    "Bone_BowTop1",
                    "Bone_BowTop2"
                );
                AnimDef("LordArranex");

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "spiderKing_Body01",
                        "Art/Character/LordArranex/Materials/LordArranex01G"
                    );
                    ReplaceMaterial(
                        "spiderKing_Bow01",
                        "Art/Character/LordArranex/Materials/LordArranex01G"
                    );
                }
            }
        );

        // The gold branch swaps the body and mace materials to one replacement.
        Define(
            "QueenSerath",
            delegate(FGOTreeItemInterface item)
            {
                Base(
                    "Prefabs/Units/spiderQueen01Body",
                    IsLeftFacing(),
                    null
                );
                SkinnedAttachment(
                    "Prefabs/Units/spiderQueen_Mace01",
                    "spiderQueenBody_low",
                    "Hammer"
                );
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                SlotBoneNames("Hammer", "Bone_Mace01");
                AnimDef("QueenSerath");

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "spiderQueen_Body01",
                        "Art/Character/QueenSerath/Materials/QueenSerathG"
                    );
                    ReplaceMaterial(
                        "spiderQueen_Mace1",
                        "Art/Character/QueenSerath/Materials/QueenSerathG"
                    );
                }
            }
        );

        // Head on mesh wraith_BodyGeo with slot Head and Bone_head.
        Define(
            "ShadowWraith",
            delegate(FGOTreeItemInterface item)
            {
                Base(
                    "Prefabs/Units/Wraith_Body01",
                    IsLeftFacing(),
                    null
                );
                SkinnedAttachment(
                    "Prefabs/Units/Wraith_Head01",
                    "wraith_BodyGeo",
                    "Head"
                );
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                SlotBoneNames("Head", "Bone_head");
                AnimDef("ShadowWraith");

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "wraith_d",
                        "Art/Character/Wraith/Materials/WraithG"
                    );
                }
            }
        );

        // Body only with a gold swap.
        Define(
            "VoidMonk",
            delegate(FGOTreeItemInterface item)
            {
                Base(
                    "Prefabs/Units/voidMonk01Body01",
                    IsLeftFacing(),
                    null
                );
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                AnimDef("VoidMonk");

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "voidMonk_d",
                        "Art/Character/VoidMonk/Materials/VoidmonkG"
                    );
                }
            }
        );

        // Trident attaches under tag Spear, but no bone slot is registered.
        Define(
            "Impaler",
            delegate(FGOTreeItemInterface item)
            {
                Base(
                    "Prefabs/Units/Impaler_Body01",
                    IsLeftFacing(),
                    null
                );
                SkinnedAttachment(
                    "Prefabs/Units/Impaler_Trident01",
                    "impalerBody_low",
                    "Spear"
                );
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                AnimDef("Impaler");

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "impaler_d",
                        "Art/Character/Impaler/Materials/ImpalerG"
                    );
                }
            }
        );

        // Body only with a gold swap.
        Define(
            "Spiderling",
            delegate(FGOTreeItemInterface item)
            {
                Base(
                    "Prefabs/Units/Spiderling01Grey",
                    IsLeftFacing(),
                    null
                );
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                AnimDef("Spiderling");

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "Spiderling_d01",
                        "Art/Character/Spiderling/Materials/SpiderlingG"
                    );
                }
            }
        );

        // Shares Spiderling's definition on a different prefab and has no gold branch.
        Define(
            "SpiderHatchling",
            delegate(FGOTreeItemInterface item)
            {
                Base(
                    "Prefabs/Units/Spiderling01Black",
                    IsLeftFacing(),
                    null
                );
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                AnimDef("Spiderling");
            }
        );

        // Body only with a gold swap.
        Define(
            "TombCrawler",
            delegate(FGOTreeItemInterface item)
            {
                Base(
                    "Prefabs/Units/SkullSpiderBody01",
                    IsLeftFacing(),
                    null
                );
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                AnimDef("TombCrawler");

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "skullSpider_d",
                        "Art/Character/SkullSpider/Materials/SkullspiderG"
                    );
                }
            }
        );

        // Registers slot Mouth with one bone although nothing is attached to it in this recipe.
        Define(
            "WeaponEater",
            delegate(FGOTreeItemInterface item)
            {
                Base(
                    "Prefabs/Units/WeaponEater01Body",
                    IsLeftFacing(),
                    null
                );
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                SlotBoneNames("Mouth", "Bone_Teeth_L");
                AnimDef("WeaponEater");

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "weaponEater_d",
                        "Art/Character/WeaponEater/Materials/WeaponEaterG"
                    );
                }
            }
        );

        // Bow and quiver on mesh spiderSniperBody; only Bow gets bones.
        Define(
            "SeethingSniper",
            delegate(FGOTreeItemInterface item)
            {
                Base(
                    "Prefabs/Units/SpiderSniper_Body01",
                    IsLeftFacing(),
                    null
                );
                SkinnedAttachment(
                    "Prefabs/Units/SpiderSniper_Bow01",
                    "spiderSniperBody",
                    "Bow"
                );
                SkinnedAttachment(
                    "Prefabs/Units/SpiderSniper_Quiver01",
                    "spiderSniperBody",
                    "Quiver"
                );
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                SlotBoneNames(
                    "Bow",
                    "Bone_Bowmaster",
                    "Bone_Bottom1",
                    "Bone_Bottom2",
                    "Bone_BowString",
                    "Bone_BowTop1",
                    "Bone_BowTop2"
                );
                AnimDef("SeethingSniper");

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "spiderSniper_d",
                        "Art/Character/SeethingSniper/Materials/SeethingSniperG"
                    );
                }
            }
        );

        // Two blades tagged SwordL and SwordR, with slot Sword carrying Bone_SwordR, the same
        // layout as Confessor.
        Define(
            "ShadowAssassin",
            delegate(FGOTreeItemInterface item)
            {
                Base(
                    "Prefabs/Units/VoidAssassin01Body",
                    IsLeftFacing(),
                    null
                );
                SkinnedAttachment(
                    "Prefabs/Units/VoidAssassin01SwordLeft",
                    "voidAssassinBody_low",
                    "SwordL"
                );
                SkinnedAttachment(
                    "Prefabs/Units/VoidAssassin01SwordRight",
                    "voidAssassinBody_low",
                    "SwordR"
                );
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                SlotBoneNames("Sword", "Bone_SwordR");
                AnimDef("ShadowAssassin");

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "voidAssassin_d",
                        "Art/Character/VoidAssassin/Materials/VoidAssassinG"
                    );
                }
            }
        );

        // Sword on mesh rageBringerBody_low with a one-bone slot.
        Define(
            "RageBringer",
            delegate(FGOTreeItemInterface item)
            {
                Base(
                    "Prefabs/Units/RageBringer_Body01",
                    IsLeftFacing(),
                    null
                );
                SkinnedAttachment(
                    "Prefabs/Units/RageBringer_Sword01",
                    "rageBringerBody_low",
                    "Sword"
                );
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                SlotBoneNames("Sword", "Bone_Sword01");
                AnimDef("RageBringer");

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "rageBringer_d",
                        "Art/Character/RageBringer/Materials/RageBringerG"
                    );
                }
            }
        );

        // Mace and baby spider attach to mesh brainBusterBody; only Hammer gets a slot.
        Define(
            "BrainBasher",
            delegate(FGOTreeItemInterface item)
            {
                Base(
                    "Prefabs/Units/BrainBasher_Body01",
                    IsLeftFacing(),
                    null
                );
                SkinnedAttachment(
                    "Prefabs/Units/BrainBasher_Mace01",
                    "brainBusterBody",
                    "Hammer"
                );
                SkinnedAttachment(
                    "Prefabs/Units/BrainBasher_BabySpider01",
                    "brainBusterBody",
                    "Spider"
                );
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                SlotBoneNames("Hammer", "Bone_Mace01");
                AnimDef("BrainBasher");

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "brainBuster_d",
                        "Art/Character/BrainBasher/Materials/BrainBusterG"
                    );
                }
            }
        );

        // Body only with a gold swap.
        Define(
            "FangGlider",
            delegate(FGOTreeItemInterface item)
            {
                Base("Prefabs/Units/Swoops_Body01", IsLeftFacing(), null);
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                AnimDef("FangGlider");

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "DarkElf_Bat_d",
                        "Art/Character/Swoops/Materials/SwoopsG"
                    );
                }
            }
        );

        // Registers slot Staff before attaching the staff. With a single tag the attachment never
        // reads bone lists, so here the order has no effect.
        Define(
            "MarrowgoreMage",
            delegate(FGOTreeItemInterface item)
            {
                Base(
                    "Prefabs/Units/PhantomSpeaker01Body",
                    IsLeftFacing(),
                    null
                );
                SlotBoneNames("Staff", "Bone_Staff01");
                SkinnedAttachment(
                    "Prefabs/Units/PhantomSpeaker01Staff",
                    "PhantomSpeaker",
                    "Staff"
                );
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                AnimDef("MarrowgoreMage");

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "PhantomSpeaker_d",
                        "Art/Character/PhantomSpeaker/Materials/PhantomSpeakerG"
                    );
                }
            }
        );

        // Body only with a gold swap.
        Define(
            "UnstableCreation",
            delegate(FGOTreeItemInterface item)
            {
                Base(
                    "Prefabs/Units/UnstableConstruct_Body01",
                    IsLeftFacing(),
                    null
                );
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                AnimDef("UnstableCreation");

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "UnstableConstruct_d",
                        "Art/Character/UnstableConstruct/Materials/UnstableConstructG"
                    );
                }
            }
        );

        // Four attachments to mesh archerHead_low; only Bow receives bones.
        Define(
            "AlchemistToxx",
            delegate(FGOTreeItemInterface item)
            {
                Base("Prefabs/Units/Toxx_Body01", IsLeftFacing(), null);
                SkinnedAttachment(
                    "Prefabs/Units/Toxx_Bow01",
                    "archerHead_low",
                    "Bow"
                );
                SkinnedAttachment(
                    "Prefabs/Units/Toxx_Quiver01",
                    "archerHead_low",
                    "Quiver"
                );
                SkinnedAttachment(
                    "Prefabs/Units/Toxx_Potion_Back01",
                    "archerHead_low",
                    "PotionBack"
                );
                SkinnedAttachment(
                    "Prefabs/Units/Toxx_Potion_Front01",
                    "archerHead_low",
                    "PotionFront"
                );
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                SlotBoneNames(
                    "Bow",
                    "Bone_Bowmaster",
                    "Bone_Bottom1",
                    "Bone_Bottom2",
                    "Bone_BowString",
                    "Bone_BowTop1",
                    "Bone_BowTop2"
                );
                AnimDef("AlchemistToxx");

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "Toxx_d",
                        "Art/Character/AlchemistToxx/Materials/ToxxG"
                    );
                }
            }
        );

        // Never mirrored, colored, and no gold branch.
        Define(
            "VenomSpitter",
            delegate(FGOTreeItemInterface item)
            {
                Base(
                    "Prefabs/Units/StrengthSupressor",
                    false,
                    null
                );
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                AnimDef("VenomSpitter");
            }
        );

        // Body only, no gold branch.
        Define(
            "SoulWell",
            delegate(FGOTreeItemInterface item)
            {
                Base("Prefabs/Units/SoulWell_Body01", IsLeftFacing(), null);
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                AnimDef("SoulWell");
            }
        );

        // Two slots with two bones each, Sword and Shield, matching the two attachments.
        Define(
            "Centurion",
            delegate(FGOTreeItemInterface item)
            {
                Base("Prefabs/Units/GladGrunt01Body", IsLeftFacing(), null);
                SkinnedAttachment(
                    "Prefabs/Units/GladGrunt01Shield01",
                    "Glad_Soldier",
                    "Shield"
                );
                SkinnedAttachment(
                    "Prefabs/Units/GladGrunt01Sword01",
                    "Glad_Soldier",
                    "Sword"
                );
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                SlotBoneNames(
                    "Sword",
                    "Bone_Sword01",
                    "Bone_Sword02"
                );
                SlotBoneNames(
                    "Shield",
                    "Bone_Shield01",
                    "Bone_Shield02"
                );
                AnimDef("Centurion");

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "Gladiator_Grunt01",
                        "Art/Character/GladiatorGrunt/Materials/GladiatorSoldierG"
                    );
                }
            }
        );

        // Spear attaches under tag Spear with no bone slot.
        Define(
            "Retiarra",
            delegate(FGOTreeItemInterface item)
            {
                Base("Prefabs/Units/Retiarra01", IsLeftFacing(), null);
                SkinnedAttachment(
                    "Prefabs/Units/RetiarraSpear01",
                    "GladNetLady",
                    "Spear"
                );
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                AnimDef("Retiarra");

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "Retiarra01",
                        "Art/Character/Retiarra/Materials/RetiarraG"
                    );
                }
            }
        );

        // Unmirrored net projectile with nothing queued.
        Define(
            "RetiarraNet",
            delegate(FGOTreeItemInterface item)
            {
                Base(
                    "Prefabs/Units/Retiarra01Net",
                    false,
                    null
                );
            }
        );

        // Mace on mesh GladiatorLionhead with the Hammer slot.
        Define(
            "LudusChampion",
            delegate(FGOTreeItemInterface item)
            {
                Base(
                    "Prefabs/Units/Lionhead01Body01",
                    IsLeftFacing(),
                    null
                );
                SkinnedAttachment(
                    "Prefabs/Units/Lionhead01Mace01",
                    "GladiatorLionhead",
                    "Hammer"
                );
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                SlotBoneNames("Hammer", "Bone_Mace01");
                AnimDef("LudusChampion");

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "GladLionHead01",
                        "Art/Character/Lionhead/Materials/LionheadG"
                    );
                }
            }
        );

        // Heart attaches under tag Heart without a bone slot.
        Define(
            "EmperorPulmo",
            delegate(FGOTreeItemInterface item)
            {
                Base(
                    "Prefabs/Units/Heartless01Body",
                    IsLeftFacing(),
                    null
                );
                SkinnedAttachment(
                    "Prefabs/Units/Heartless01Heart",
                    "heartless01",
                    "Heart"
                );
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                AnimDef("EmperorPulmo");

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "Heartless01",
                        "Art/Character/Heartless/Materials/HeartlessG"
                    );
                }
            }
        );

        // Effect prefab as root, yet it carries a gold swap on the Heartless01 material.
        Define(
            "EmperorPulmoHeart",
            delegate(FGOTreeItemInterface item)
            {
                Base(
                    "Prefabs/FX/FXHeartlessHeart",
                    false,
                    null
                );

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "Heartless01",
                        "Art/Character/Heartless/Materials/HeartlessG"
                    );
                }
            }
        );

        // Slingshot and tomato on mesh Orator01, no bone slots.
        Define(
            "OratorOminus",
            delegate(FGOTreeItemInterface item)
            {
                Base("Prefabs/Units/Orator01Body", IsLeftFacing(), null);
                SkinnedAttachment(
                    "Prefabs/Units/Orator01Slingshot",
                    "Orator01",
                    "Slingshot"
                );
                SkinnedAttachment(
                    "Prefabs/Units/Orator01Tomato",
                    "Orator01",
                    "Tomato"
                );
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                AnimDef("OratorOminus");

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "Gladiator_CatoTomato_d",
                        "Art/Character/Orator/Materials/OratorG"
                    );
                }
            }
        );

        // Projectile tree sharing the orator's gold material.
        Define(
            "OratorOminusTomato",
            delegate(FGOTreeItemInterface item)
            {
                Base(
                    "Prefabs/Units/OratorTomatoRigid",
                    false,
                    null
                );

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "Gladiator_CatoTomato_d",
                        "Art/Character/Orator/Materials/OratorG"
                    );
                }
            }
        );

        // Two axes tagged AxeL and AxeR on mesh DoubleAxeBody, no bone slots.
        Define(
            "Terminus",
            delegate(FGOTreeItemInterface item)
            {
                Base(
                    "Prefabs/Units/DoubleAxe01Body",
                    IsLeftFacing(),
                    null
                );
                SkinnedAttachment(
                    "Prefabs/Units/DoubleAxe01AxeL",
                    "DoubleAxeBody",
                    "AxeL"
                );
                SkinnedAttachment(
                    "Prefabs/Units/DoubleAxe01AxeR",
                    "DoubleAxeBody",
                    "AxeR"
                );
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                AnimDef("Terminus");

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "DoubleAxe",
                        "Art/Character/GladiatorDoubleAxe/Materials/TerminusG"
                    );
                }
            }
        );

        // Bow on mesh Saggitaria01 with the six-bone Bow slot.
        Define(
            "Sagittaria",
            delegate(FGOTreeItemInterface item)
            {
                Base("Prefabs/Units/Saggitaria01Body", IsLeftFacing(), null);
                SkinnedAttachment(
                    "Prefabs/Units/Saggitaria01Bow",
                    "Saggitaria01",
                    "Bow"
                );
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                SlotBoneNames(
                    "Bow",
                    "Bone_Bowmaster",
                    "Bone_Bottom1",
                    "Bone_Bottom2",
                    "Bone_BowString",
                    "Bone_BowTop1",
                    "Bone_BowTop2"
                );
                AnimDef("Sagittaria");

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "Saggitaria01",
                        "Art/Character/Saggitaria/Materials/SaggitariaG"
                    );
                }
            }
        );

        // Body only with a gold swap.
        Define(
            "PitMauler",
            delegate(FGOTreeItemInterface item)
            {
                Base("Prefabs/Units/Tiger01", IsLeftFacing(), null);
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                AnimDef("PitMauler");

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "Tiger01",
                        "Art/Character/Tiger/Materials/TigerG"
                    );
                }
            }
        );

        // Body only with a gold swap.
        Define(
            "BengalusTheManeater",
            delegate(FGOTreeItemInterface item)
            {
                Base("Prefabs/Units/Tiger02", IsLeftFacing(), null);
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                AnimDef("BengalusTheManeater");

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "Tiger02",
                        "Art/Character/Tiger/Materials/BengalusG"
                    );
                }
            }
        );

        // Bow on mesh ChildOfDestiny with the six-bone Bow slot.
        Define(
            "ChildOfDestiny",
            delegate(FGOTreeItemInterface item)
            {
                Base(
                    "Prefabs/Units/ChildOfDestiny01Body",
                    IsLeftFacing(),
                    null
                );
                SkinnedAttachment(
                    "Prefabs/Units/ChildOfDestiny01Bow",
                    "ChildOfDestiny",
                    "Bow"
                );
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                SlotBoneNames(
                    "Bow",
                    "Bone_Bowmaster",
                    "Bone_Bottom1",
                    "Bone_Bottom2",
                    "Bone_BowString",
                    "Bone_BowTop1",
                    "Bone_BowTop2"
                );
                AnimDef("ChildOfDestiny");

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "ChildOfDestiny_d",
                        "Art/Character/ChildOfDestiny/Materials/ChildOfDestinyG"
                    );
                }
            }
        );

        // Hammer on mesh Iconicast with the Hammer slot.
        Define(
            "Ioniclast",
            delegate(FGOTreeItemInterface item)
            {
                Base(
                    "Prefabs/Units/Iconiclast01Body",
                    IsLeftFacing(),
                    null
                );
                SkinnedAttachment(
                    "Prefabs/Units/Iconiclast01Hammer",
                    "Iconicast",
                    "Hammer"
                );
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                SlotBoneNames("Hammer", "Bone_Mace01");
                AnimDef("Ioniclast");

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "Iconicast_d",
                        "Art/Character/Iconiclast/Materials/IconiclastG"
                    );
                }
            }
        );

        // Sword on mesh AtriaFinal with a one-bone slot.
        Define(
            "EmpressVentrici",
            delegate(FGOTreeItemInterface item)
            {
                Base(
                    "Prefabs/Units/EmpressVentrici01Body",
                    IsLeftFacing(),
                    null
                );
                SkinnedAttachment(
                    "Prefabs/Units/EmpressVentrici01Sword",
                    "AtriaFinal",
                    "Sword"
                );
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                SlotBoneNames("Sword", "Bone_Sword01");
                AnimDef("EmpressVentrici");

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "EmpressAtria_d",
                        "Art/Character/EmpressVentrici/Materials/EmpressVentriciG"
                    );
                }
            }
        );

        // Five attachments to mesh CHAMP; only slot Sword gets a bone list, Bone_SwordR.
        Define(
            "CHAMP",
            delegate(FGOTreeItemInterface item)
            {
                Base("Prefabs/Units/CHAMP_Body01", IsLeftFacing(), null);
                SkinnedAttachment(
                    "Prefabs/Units/CHAMP_SwordL01",
                    "CHAMP",
                    "SwordL"
                );
                SkinnedAttachment(
                    "Prefabs/Units/CHAMP_SwordR01",
                    "CHAMP",
                    "SwordR"
                );
                SkinnedAttachment(
                    "Prefabs/Units/CHAMP_GearHead01",
                    "CHAMP",
                    "HeadGear"
                );
                SkinnedAttachment(
                    "Prefabs/Units/CHAMP_GearL01",
                    "CHAMP",
                    "LShoulderGear"
                );
                SkinnedAttachment(
                    "Prefabs/Units/CHAMP_GearR01",
                    "CHAMP",
                    "RShoulderGear"
                );
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                SlotBoneNames("Sword", "Bone_SwordR");
                AnimDef("CHAMP");

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "CHAMP_d",
                        "Art/Character/CHAMP/Materials/_ChampG"
                    );
                }
            }
        );

        // Hammer and helmet on mesh FightingSpirit; only Hammer gets a slot.
        Define(
            "FightingSpirit",
            delegate(FGOTreeItemInterface item)
            {
                Base(
                    "Prefabs/Units/FightingSpirit01Body",
                    IsLeftFacing(),
                    null
                );
                SkinnedAttachment(
                    "Prefabs/Units/FightingSpirit01Hammer",
                    "FightingSpirit",
                    "Hammer"
                );
                SkinnedAttachment(
                    "Prefabs/Units/FightingSpirit01Helm",
                    "FightingSpirit",
                    "Helmet"
                );
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                SlotBoneNames("Hammer", "Bone_Mace01");
                AnimDef("FightingSpirit");

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "FightingSpirit_d",
                        "Art/Character/FightingSpirit/Materials/FightingSpiritG"
                    );
                }
            }
        );

        // Mace on mesh HairyDevil01 with the Hammer slot.
        Define(
            "WoeRaider",
            delegate(FGOTreeItemInterface item)
            {
                Base(
                    "Prefabs/Units/HairyDevil01Body01",
                    IsLeftFacing(),
                    null
                );
                SkinnedAttachment(
                    "Prefabs/Units/HairyDevil01Mace01",
                    "HairyDevil01",
                    "Hammer"
                );
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                SlotBoneNames("Hammer", "Bone_Mace01");
                AnimDef("WoeRaider");

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "HairyDevil01",
                        "Art/Character/Viking_HairyDevil/Materials/HairyDevilG"
                    );
                }
            }
        );

        // Sword on mesh viking_butcherFinal with a one-bone Sword slot.
        Define(
            "BattleBrother",
            delegate(FGOTreeItemInterface item)
            {
                Base("Prefabs/Units/Butcher01Body", IsLeftFacing(), null);
                SkinnedAttachment(
                    "Prefabs/Units/Butcher01Sword",
                    "viking_butcherFinal",
                    "Sword"
                );
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                SlotBoneNames("Sword", "Bone_Sword01");
                AnimDef("BattleBrother");

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "viking_butcher_d",
                        "Art/Character/Butcher/Materials/ButcherG"
                    );
                }
            }
        );

        // Bow and quiver on mesh beefcaker01; only Bow gets bones.
        Define(
            "BeastStalker",
            delegate(FGOTreeItemInterface item)
            {
                Base(
                    "Prefabs/Units/Beefcaker01Body",
                    IsLeftFacing(),
                    null
                );
                SkinnedAttachment(
                    "Prefabs/Units/Beefcaker01Bow",
                    "beefcaker01",
                    "Bow"
                );
                SkinnedAttachment(
                    "Prefabs/Units/Beefcaker01Quiver",
                    "beefcaker01",
                    "Quiver"
                );
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                SlotBoneNames(
                    "Bow",
                    "Bone_Bowmaster",
                    "Bone_Bottom1",
                    "Bone_Bottom2",
                    "Bone_BowString",
                    "Bone_BowTop1",
                    "Bone_BowTop2"
                );
                AnimDef("BeastStalker");

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "Beefcaker01",
                        "Art/Character/Beefcaker/Materials/BeefCakerG"
                    );
                }
            }
        );

        // Projectile tree sharing the gold material.
        Define(
            "BeastStalkerArrow",
            delegate(FGOTreeItemInterface item)
            {
                Base(
                    "Prefabs/Units/Beefcaker01RigidArrow",
                    false,
                    null
                );

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "Beefcaker01",
                        "Art/Character/Beefcaker/Materials/BeefCakerG"
                    );
                }
            }
        );

        // Mace on mesh Viking_scout01 with the Hammer slot.
        Define(
            "WarSister",
            delegate(FGOTreeItemInterface item)
            {
                Base("Prefabs/Units/Scout01Body01", IsLeftFacing(), null);
                SkinnedAttachment(
                    "Prefabs/Units/Scout01Mace01",
                    "Viking_scout01",
                    "Hammer"
                );
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                SlotBoneNames("Hammer", "Bone_Mace01");
                AnimDef("WarSister");

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "VikingScout",
                        "Art/Character/Scout/Materials/ScoutG"
                    );
                }
            }
        );

        // Hat attaches under tag Hat with no bone slot.
        Define(
            "Bellodonna",
            delegate(FGOTreeItemInterface item)
            {
                Base("Prefabs/Units/Bellodonna01Body", IsLeftFacing(), null);
                SkinnedAttachment(
                    "Prefabs/Units/Bellodonna01Hat",
                    "Bellodonna",
                    "Hat"
                );
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                AnimDef("Bellodonna");

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "FatLady01",
                        "Art/Character/Bellodonna/Materials/BellodonnaG"
                    );
                }
            }
        );

        // Staff on mesh wolfMage with slot Staff.
        Define(
            "LokiWargWhisper",
            delegate(FGOTreeItemInterface item)
            {
                Base(
                    "Prefabs/Units/WolfMage01Body",
                    IsLeftFacing(),
                    null
                );
                SkinnedAttachment(
                    "Prefabs/Units/WolfMage01Staff",
                    "wolfMage",
                    "Staff"
                );
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                SlotBoneNames("Staff", "Bone_Staff01");
                AnimDef("LokiWargWhisper");

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "viking_wolfMage_d",
                        "Art/Character/WolfMage/Materials/WolfmageG"
                    );
                }
            }
        );

        // Body only with a gold swap.
        Define(
            "Skall",
            delegate(FGOTreeItemInterface item)
            {
                Base("Prefabs/Units/WolfBlack01", IsLeftFacing(), null);
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                AnimDef("Skall");

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "viking_wolfBlack",
                        "Art/Character/Wolf/Materials/WolfBlackG"
                    );
                }
            }
        );

        // Body only with a gold swap.
        Define(
            "DenMother",
            delegate(FGOTreeItemInterface item)
            {
                Base("Prefabs/Units/WolfGrey01", IsLeftFacing(), null);
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                AnimDef("DenMother");

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "viking_wolfGrey",
                        "Art/Character/Wolf/Materials/WolfGreyG"
                    );
                }
            }
        );

        // Body only with a gold swap.
        Define(
            "WolfPup",
            delegate(FGOTreeItemInterface item)
            {
                Base("Prefabs/Units/WolfBrown01", IsLeftFacing(), null);
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                AnimDef("WolfPup");

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "viking_wolfBrown",
                        "Art/Character/Wolf/Materials/WolfBrownG"
                    );
                }
            }
        );

        // Body only with a gold swap.
        Define(
            "Boarfest",
            delegate(FGOTreeItemInterface item)
            {
                Base("Prefabs/Units/Boar01", IsLeftFacing(), null);
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                AnimDef("Boarfest");

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "Viking_pig_d",
                        "Art/Character/Boar/Materials/BoarfestG"
                    );
                }
            }
        );

        // Body only with a gold swap.
        Define(
            "GurglePot",
            delegate(FGOTreeItemInterface item)
            {
                Base("Prefabs/Units/Cauldron01", IsLeftFacing(), null);
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                AnimDef("GurglePot");

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "Cauldron01",
                        "Art/Character/Cauldron/Materials/Cauldron01G"
                    );
                }
            }
        );

        // Effect projectile with nothing queued.
        Define(
            "CauldronFireball",
            delegate(FGOTreeItemInterface item)
            {
                Base(
                    "Prefabs/FX/FXCauldronProjectile",
                    false,
                    null
                );
            }
        );

        // Body only with a gold swap.
        Define(
            "TongueBucket",
            delegate(FGOTreeItemInterface item)
            {
                Base("Prefabs/Units/Cauldron02", IsLeftFacing(), null);
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                AnimDef("TongueBucket");

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "Cauldron02",
                        "Art/Character/Cauldron/Materials/Cauldron02G"
                    );
                }
            }
        );

        // Body only, no gold branch.
        Define(
            "ChamberPot",
            delegate(FGOTreeItemInterface item)
            {
                Base("Prefabs/Units/Cauldron03", IsLeftFacing(), null);
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                AnimDef("ChamberPot");
            }
        );

        // Bow and hat on mesh Viking_HornedArcher; only Bow gets bones.
        Define(
            "GunnarStrongarm",
            delegate(FGOTreeItemInterface item)
            {
                Base(
                    "Prefabs/Units/HornedArcher01Body",
                    IsLeftFacing(),
                    null
                );
                SkinnedAttachment(
                    "Prefabs/Units/HornedArcher01Bow",
                    "Viking_HornedArcher",
                    "Bow"
                );
                SkinnedAttachment(
                    "Prefabs/Units/HornedArcher01Hat",
                    "Viking_HornedArcher",
                    "Hat"
                );
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                SlotBoneNames(
                    "Bow",
                    "Bone_Bowmaster",
                    "Bone_Bottom1",
                    "Bone_Bottom2",
                    "Bone_BowString",
                    "Bone_BowTop1",
                    "Bone_BowTop2"
                );
                AnimDef("GunnarStrongarm");

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "Viking_HornedArcher_d",
                        "Art/Character/HornedArcher/Materials/HornedArcherG"
                    );
                }
            }
        );

        // Projectile tree sharing the gold material.
        Define(
            "GunnarStrongarmArrow",
            delegate(FGOTreeItemInterface item)
            {
                Base(
                    "Prefabs/Units/HornedArcherArrowRigid",
                    false,
                    null
                );

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "Viking_HornedArcher_d",
                        "Art/Character/HornedArcher/Materials/HornedArcherG"
                    );
                }
            }
        );

        // Sword on mesh Viking_Princess with a one-bone slot.
        Define(
            "LadyAstridDragonfell",
            delegate(FGOTreeItemInterface item)
            {
                Base(
                    "Prefabs/Units/Viking_Princess_Body01",
                    IsLeftFacing(),
                    null
                );
                SkinnedAttachment(
                    "Prefabs/Units/Viking_Princess_Sword01",
                    "Viking_Princess",
                    "Sword"
                );
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                SlotBoneNames("Sword", "Bone_Sword01");
                AnimDef("LadyAstridDragonfell");

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "viking_princess_d",
                        "Art/Character/VikingPrincess/Materials/VikingPrincessG"
                    );
                }
            }
        );

        // The gold branch swaps two materials, body and hammer, to one replacement.
        Define(
            "DeathSister",
            delegate(FGOTreeItemInterface item)
            {
                Base(
                    "Prefabs/Units/MetalMaiden_Body01",
                    IsLeftFacing(),
                    null
                );
                SkinnedAttachment(
                    "Prefabs/Units/MetalMaiden_Mace01",
                    "Viking_PunkHammer_new",
                    "Hammer"
                );
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                SlotBoneNames("Hammer", "Bone_Mace01");
                AnimDef("DeathSister");

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "_MetalMaiden_Body03default",
                        "Art/Character/MetalMaiden/Materials/MetalMaidenG"
                    );
                    ReplaceMaterial(
                        "Viking_PunkHammer_d",
                        "Art/Character/MetalMaiden/Materials/MetalMaidenG"
                    );
                }
            }
        );

        // Two slots, Crutch and Staff, one bone each, matching the two attachments.
        Define(
            "BlindSoothsayer",
            delegate(FGOTreeItemInterface item)
            {
                Base("Prefabs/Units/BlindSeer_Body01", IsLeftFacing(), null);
                SkinnedAttachment(
                    "Prefabs/Units/BlindSeer_Crutch01",
                    "BlindSeer",
                    "Crutch"
                );
                SkinnedAttachment(
                    "Prefabs/Units/BlindSeer_Staff01",
                    "BlindSeer",
                    "Staff"
                );
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                SlotBoneNames("Crutch", "Bone_Crutch_L");
                SlotBoneNames("Staff", "Bone_Staff01");
                AnimDef("BlindSoothsayer");

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "BlindSeer_d",
                        "Art/Character/BlindSeer/Materials/BlindSeerG"
                    );
                }
            }
        );

        // Hammer on mesh Troll001 with the Hammer slot.
        Define(
            "IcestoneBrute",
            delegate(FGOTreeItemInterface item)
            {
                Base(
                    "Prefabs/Units/MountainTroll01Body",
                    IsLeftFacing(),
                    null
                );
                SkinnedAttachment(
                    "Prefabs/Units/MountainTroll01Hammmer",
                    "Troll001",
                    "Hammer"
                );
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                SlotBoneNames("Hammer", "Bone_Mace01");
                AnimDef("IcestoneBrute");

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "MountainTopTroll_d",
                        "Art/Character/MountainTroll/Materials/MountainTrollG"
                    );
                }
            }
        );

        // Staff on mesh Troll with slot Staff.
        Define(
            "IcestoneMagus",
            delegate(FGOTreeItemInterface item)
            {
                Base(
                    "Prefabs/Units/TongueSpeaker_Body01",
                    IsLeftFacing(),
                    null
                );
                SkinnedAttachment(
                    "Prefabs/Units/TongueSpeaker_Staff01",
                    "Troll",
                    "Staff"
                );
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                SlotBoneNames("Staff", "Bone_Staff01");
                AnimDef("IcestoneMagus");

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "TongueSpeaker_d",
                        "Art/Character/TongueSpeaker/Materials/TongueSpeakerG"
                    );
                }
            }
        );

        // Slot Spear is registered with an empty bone list.
        Define(
            "ConquestSisterRenhild",
            delegate(FGOTreeItemInterface item)
            {
                Base(
                    "Prefabs/Units/Viking_BoarRider_Body01",
                    IsLeftFacing(),
                    null
                );
                SkinnedAttachment(
                    "Prefabs/Units/Viking_BoarRider_Spear01",
                    "BoarRider_Boar",
                    "Spear"
                );
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                SlotBoneNames("Spear");
                AnimDef("ConquestSisterRenhild");

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "Viking_BoarRider_d",
                        "Art/Character/BoarRider/Materials/BoarRiderG"
                    );
                }
            }
        );

        // Staff on mesh RatKing_Final with slot Staff and Bone_Staff.
        Define(
            "VurmenTheRatKing",
            delegate(FGOTreeItemInterface item)
            {
                Base(
                    "Prefabs/Units/VerminRatKing01Body",
                    IsLeftFacing(),
                    null
                );
                SkinnedAttachment(
                    "Prefabs/Units/VerminRatKing01Staff",
                    "RatKing_Final",
                    "Staff"
                );
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                SlotBoneNames("Staff", "Bone_Staff");
                AnimDef("VurmenTheRatKing");

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "Vermin_RatKing_d",
                        "Art/Character/RatKing/Materials/RatkingG"
                    );
                }
            }
        );

        // Body only, no gold branch.
        Define(
            "VerminDen",
            delegate(FGOTreeItemInterface item)
            {
                Base("Prefabs/Units/VerminDen", IsLeftFacing(), null);
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                AnimDef("VerminDen");
            }
        );

        // Body only with a gold swap.
        Define(
            "Rat",
            delegate(FGOTreeItemInterface item)
            {
                Base("Prefabs/Units/Rat01", IsLeftFacing(), null);
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                AnimDef("Rat");

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "Rat01",
                        "Art/Character/Rat/Materials/RatG"
                    );
                }
            }
        );

        // Hammer on mesh GiantRat with the Hammer slot.
        Define(
            "GiantRat",
            delegate(FGOTreeItemInterface item)
            {
                Base("Prefabs/Units/GiantRat01Body", IsLeftFacing(), null);
                SkinnedAttachment(
                    "Prefabs/Units/GiantRat01Hammer",
                    "GiantRat",
                    "Hammer"
                );
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                SlotBoneNames("Hammer", "Bone_Mace01");
                AnimDef("GiantRat");

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "GiantRat01",
                        "Art/Character/GiantRat/Materials/GiantRatG"
                    );
                }
            }
        );

        // Uses the Rat definition, with no gold branch.
        Define(
            "BookRat",
            delegate(FGOTreeItemInterface item)
            {
                Base("Prefabs/Units/RatBook01", IsLeftFacing(), null);
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                AnimDef("Rat");
            }
        );

        // The gold branch queues a second slot 2 color, given as hex and aimed at material
        // GhostSmoke02Xform.
        Define(
            "NightSkitter",
            delegate(FGOTreeItemInterface item)
            {
                Base("Prefabs/Units/RatGhost01", IsLeftFacing(), null);
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                AnimDef("NightSkitter");

                if (item.VanitySuffix == "_Gold")
                {
                    // Queued after the PlayerColor entry, so on whatever it affects, this color is
                    // the last one written.
                    TransformColor2(
                        "897F00FF",
                        null,
                        "GhostSmoke02Xform"
                    );
                }
            }
        );

        // Bolt attaches under tag Screw with no bone slot.
        Define(
            "Clockroach",
            delegate(FGOTreeItemInterface item)
            {
                Base("Prefabs/Units/Grub_Body01", IsLeftFacing(), null);
                SkinnedAttachment(
                    "Prefabs/Units/Grub_Bolt01",
                    "Roach01",
                    "Screw"
                );
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                AnimDef("Clockroach");

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "Roach01",
                        "Art/Character/Clockroach/Materials/ClockRoachG"
                    );
                }
            }
        );

        // Body only with a gold swap.
        Define(
            "Wickedpedia",
            delegate(FGOTreeItemInterface item)
            {
                Base("Prefabs/Units/EvilBook01", IsLeftFacing(), null);
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                AnimDef("Wickedpedia");

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "EvilBook01",
                        "Art/Character/EvilBook/Materials/EvilBookG"
                    );
                }
            }
        );

        // Body only with a gold swap.
        Define(
            "Viper",
            delegate(FGOTreeItemInterface item)
            {
                Base("Prefabs/Units/ViperPurple01", IsLeftFacing(), null);
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                AnimDef("Viper");

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "viperPurple",
                        "Art/Character/Viper/Materials/ViperG"
                    );
                }
            }
        );

        // Crown on mesh ViperFinal with no slot and no gold branch.
        Define(
            "KingNaja",
            delegate(FGOTreeItemInterface item)
            {
                Base("Prefabs/Units/ViperGreen01", IsLeftFacing(), null);
                SkinnedAttachment(
                    "Prefabs/Units/Viper01Crown",
                    "ViperFinal",
                    "Crown"
                );
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                AnimDef("KingNaja");
            }
        );

        // Effect projectile with nothing queued.
        Define(
            "ViperSpit",
            delegate(FGOTreeItemInterface item)
            {
                Base(
                    "Prefabs/FX/FXVerminViperVenom",
                    false,
                    null
                );
            }
        );

        // Uses the DarkAltar definition, with no gold branch.
        Define(
            "Damper",
            delegate(FGOTreeItemInterface item)
            {
                Base(
                    "Prefabs/Units/SpellDamper",
                    IsLeftFacing(),
                    null
                );
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                AnimDef("DarkAltar");
            }
        );

        // Mace on mesh OzaMekFinal with the Hammer slot.
        Define(
            "ChieftianOzaMek",
            delegate(FGOTreeItemInterface item)
            {
                Base("Prefabs/Units/OzaMek01Body", IsLeftFacing(), null);
                SkinnedAttachment(
                    "Prefabs/Units/OzaMek01Mace",
                    "OzaMekFinal",
                    "Hammer"
                );
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                SlotBoneNames("Hammer", "Bone_Mace01");
                AnimDef("ChieftianOzaMek");

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "OzaMek_d",
                        "Art/Character/OzaMek/Materials/OzaMekGold"
                    );
                }
            }
        );

        // Bow on mesh Itzana01 with the six-bone Bow slot.
        Define(
            "ItzanaCloudshot",
            delegate(FGOTreeItemInterface item)
            {
                Base("Prefabs/Units/Itzana_Body01", IsLeftFacing(), null);
                SkinnedAttachment(
                    "Prefabs/Units/Itzana_Bow01",
                    "Itzana01",
                    "Bow"
                );
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                SlotBoneNames(
                    "Bow",
                    "Bone_Bowmaster",
                    "Bone_Bottom1",
                    "Bone_Bottom2",
                    "Bone_BowString",
                    "Bone_BowTop1",
                    "Bone_BowTop2"
                );
                AnimDef("ItzanaCloudshot");

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "Itzana01",
                        "Art/Character/Itzana/Materials/ItzanaGold"
                    );
                }
            }
        );

        // Sword on mesh Talon_Final with a one-bone slot.
        Define(
            "WarTalon",
            delegate(FGOTreeItemInterface item)
            {
                Base("Prefabs/Units/Talon01Body", IsLeftFacing(), null);
                SkinnedAttachment(
                    "Prefabs/Units/Talon01Sword",
                    "Talon_Final",
                    "Sword"
                );
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                SlotBoneNames("Sword", "Bone_Sword01");
                AnimDef("WarTalon");

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "Talon_d",
                        "Art/Character/Talon/Materials/TalonGold"
                    );
                }
            }
        );

        // Body only with a gold swap.
        Define(
            "Chatterbeak",
            delegate(FGOTreeItemInterface item)
            {
                Base("Prefabs/Units/Chatterbeak_Body01", IsLeftFacing(), null);
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                AnimDef("Chatterbeak");

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "Chatterbeak01",
                        "Art/Character/ChatterBeak/Materials/ChatterBeakGold"
                    );
                }
            }
        );

        // Four wheels on mesh DoomBuggy02_Final, each with a one-bone slot whose name equals its
        // tag.
        Define(
            "DoomBuggy",
            delegate(FGOTreeItemInterface item)
            {
                Base(
                    "Prefabs/Units/DoomBuggy_Body01",
                    IsLeftFacing(),
                    null
                );
                SkinnedAttachment(
                    "Prefabs/Units/DoomBuggy_Wheel_BL01",
                    "DoomBuggy02_Final",
                    "BLWheel"
                );
                SkinnedAttachment(
                    "Prefabs/Units/DoomBuggy_Wheel_BR01",
                    "DoomBuggy02_Final",
                    "BRWheel"
                );
                SkinnedAttachment(
                    "Prefabs/Units/DoomBuggy_Wheel_FL01",
                    "DoomBuggy02_Final",
                    "FLWheel"
                );
                SkinnedAttachment(
                    "Prefabs/Units/DoomBuggy_Wheel_FR01",
                    "DoomBuggy02_Final",
                    "FRWheel"
                );
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                SlotBoneNames("BLWheel", "Bone_Wheel_BL");
                SlotBoneNames("BRWheel", "Bone_Wheel_BR");
                SlotBoneNames("FLWheel", "Bone_Wheel_FL");
                SlotBoneNames("FRWheel", "Bone_Wheel_FR");
                AnimDef("DoomBuggy");

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "DoomBuggy_d",
                        "Art/Character/DoomBuggy/Materials/DoomBuggyGold"
                    );
                }
            }
        );

        // Staff on mesh Zolin_Final with slot Staff.
        Define(
            "ZephyrShaman",
            delegate(FGOTreeItemInterface item)
            {
                Base(
                    "Prefabs/Units/Ketsali_Zolin_Body01",
                    IsLeftFacing(),
                    null
                );
                SkinnedAttachment(
                    "Prefabs/Units/Ketsali_Zolin_Staff01",
                    "Zolin_Final",
                    "Staff"
                );
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                SlotBoneNames("Staff", "Bone_Staff01");
                AnimDef("ZephyrShaman");

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "Zolin_d",
                        "Art/Character/Zolin/Materials/ZolinGold"
                    );
                }
            }
        );

        // Bow on mesh DeathCrane01 with the six-bone Bow slot.
        Define(
            "DeathSwoop",
            delegate(FGOTreeItemInterface item)
            {
                Base(
                    "Prefabs/Units/DeathCrane_Body01",
                    IsLeftFacing(),
                    null
                );
                SkinnedAttachment(
                    "Prefabs/Units/DeathCrane_Bow01",
                    "DeathCrane01",
                    "Bow"
                );
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                SlotBoneNames(
                    "Bow",
                    "Bone_Bowmaster",
                    "Bone_Bottom1",
                    "Bone_Bottom2",
                    "Bone_BowString",
                    "Bone_BowTop1",
                    "Bone_BowTop2"
                );
                AnimDef("DeathSwoop");

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "DeathCrane01",
                        "Art/Character/DeathCrane/Materials/DeathCraneGold"
                    );
                }
            }
        );

        // Staff on mesh CloudBender with slot Staff.
        Define(
            "Cloudbender",
            delegate(FGOTreeItemInterface item)
            {
                Base(
                    "Prefabs/Units/CloudBender_Body01",
                    IsLeftFacing(),
                    null
                );
                SkinnedAttachment(
                    "Prefabs/Units/CloudBender_Staff01",
                    "CloudBender",
                    "Staff"
                );
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                SlotBoneNames("Staff", "Bone_Staff01");
                AnimDef("Cloudbender");

                if (item.VanitySuffix == "_Gold")
                {
                    ReplaceMaterial(
                        "CloudBender_d",
                        "Art/Character/CloudBender/Materials/CloudBenderGold"
                    );
                }
            }
        );

        // Never mirrored, colored, no gold branch.
        Define(
            "WixchataBrazier",
            delegate(FGOTreeItemInterface item)
            {
                Base("Prefabs/Units/SoaringStone_Body01", false, null);
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                AnimDef("WixchataBrazier");
            }
        );

        // Never mirrored, colored, no gold branch.
        Define(
            "AguilaIdol",
            delegate(FGOTreeItemInterface item)
            {
                Base("Prefabs/Units/WingedIdol_Body01", false, null);
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                AnimDef("AguilaIdol");
            }
        );

        Define(
            "PlayerCrystal",
            delegate(FGOTreeItemInterface item)
            {
                // FConfig.CrystalWIP chooses between one WIP prefab per vanity ID, colored with
                // the player colors, and one prefab per vanity ID and relationship that gets no
                // transform colors.
                if (FConfig.CrystalWIP)
                {
                    AnimDef("CrystalWIP");
                    // Example: CrystalVanityID 12 formats with D03 as 012, so this path loads
                    // Prefabs/Units/Crystal012WIP.
                    Base(
                        "Prefabs/Units/Crystal"
                            + item.CrystalVanityID.ToString("D03")
                            + "WIP",
                        false,
                        null
                    );
                    TransformColor2(
                        "PlayerColor"
                    );
                    TransformColor3(
                        "PlayerColorB"
                    );
                }
                else
                {
                    string vanitySuffix = "Prefabs/Units/Crystal";
                    vanitySuffix += item.CrystalVanityID.ToString("D03");
                    // AnimDef may come before Base because it only stores a definition and touches
                    // no scene object.
                    AnimDef("Crystal");
                    // Example: vanity ID 3 with the Enemy relationship builds
                    // Prefabs/Units/Crystal003Red. Player, or any relationship other than Ally and
                    // Enemy, falls to Blue.
                    switch (item.Relationship)
                    {
                        case Relationship.Ally:
                            vanitySuffix += "Yellow";
                            break;
                        case Relationship.Enemy:
                            vanitySuffix += "Red";
                            break;
                        default:
                            vanitySuffix += "Blue";
                            break;
                    }
                    Base(vanitySuffix, false, null);
                }
            }
        );

        Define(
            "CrystalDeath",
            delegate(FGOTreeItemInterface item)
            {
                // Both branches pick the same effect prefab for each relationship; only the WIP
                // branch also queues the two player colors.
                if (FConfig.CrystalWIP)
                {
                    switch (item.Relationship)
                    {
                        case Relationship.Ally:
                            Base(
                                "Prefabs/FX/FXCrystalYellowDeathWIP",
                                false,
                                null
                            );
                            break;
                        case Relationship.Enemy:
                            Base(
                                "Prefabs/FX/FXCrystalRedDeathWIP",
                                false,
                                null
                            );
                            break;
                        default:
                            Base(
                                "Prefabs/FX/FXCrystalBlueDeathWIP",
                                false,
                                null
                            );
                            break;
                    }
                    TransformColor2(
                        "PlayerColor"
                    );
                    TransformColor3(
                        "PlayerColorB"
                    );
                }
                else
                {
                    switch (item.Relationship)
                    {
                        case Relationship.Ally:
                            Base(
                                "Prefabs/FX/FXCrystalYellowDeathWIP",
                                false,
                                null
                            );
                            break;
                        case Relationship.Enemy:
                            Base(
                                "Prefabs/FX/FXCrystalRedDeathWIP",
                                false,
                                null
                            );
                            break;
                        default:
                            Base(
                                "Prefabs/FX/FXCrystalBlueDeathWIP",
                                false,
                                null
                            );
                            break;
                    }
                }
            }
        );

        Define(
            "CrystalImpact",
            delegate(FGOTreeItemInterface item)
            {
                // The default case covers Player and every relationship other than Ally and Enemy,
                // which get the blue effect.
                switch (item.Relationship)
                {
                    case Relationship.Ally:
                        Base(
                            "Prefabs/FX/FXCrystalImpactYellow",
                            false,
                            null
                        );
                        break;
                    case Relationship.Enemy:
                        Base(
                            "Prefabs/FX/FXCrystalImpactRed",
                            false,
                            null
                        );
                        break;
                    default:
                        Base(
                            "Prefabs/FX/FXCrystalImpactBlue",
                            false,
                            null
                        );
                        break;
                }
            }
        );

        Define(
            "StoryCrate",
            delegate(FGOTreeItemInterface item)
            {
                // Static prop with nothing queued.
                Base("Prefabs/Units/StoryCrate001", false, null);
            }
        );

        Define(
            "BoxUpCrate",
            delegate(FGOTreeItemInterface item)
            {
                // Mirrored by facing and animated, but not colored.
                Base("Prefabs/Units/BoxUpCrate", IsLeftFacing(), null);
                AnimDef("BoxUpCrate");
            }
        );

        // Statuses
        Define(
            "FXStatIconBuff",
            delegate(FGOTreeItemInterface item)
            {
                // Status icon effect built as a plain unmirrored root.
                Base("Prefabs/UI/FXStatIconBuff01", false, null);
            }
        );

        Define(
            "FXStatIconDebuff",
            delegate(FGOTreeItemInterface item)
            {
                // Status icon effect built as a plain unmirrored root.
                Base("Prefabs/UI/FXStatIconDebuff01", false, null);
            }
        );

        Define(
            "ClericOfThePortal",
            delegate(FGOTreeItemInterface item)
            {
                // Reuses the cleric staff prefab and mesh name on a different body, with no gold
                // branch.
                Base("Prefabs/Units/Cleric02Body", IsLeftFacing(), null);
                SkinnedAttachment(
                    "Prefabs/Units/Cleric01Staff",
                    "Cleric",
                    "Staff"
                );
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                SlotBoneNames("Staff", "Bone_Staff01");
                AnimDef("ClericOfThePortal");
            }
        );

        Define(
            "VoidPortal",
            delegate(FGOTreeItemInterface item)
            {
                // Never mirrored, colored and animated.
                Base("Prefabs/Units/VoidPortal001", false, null);
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                AnimDef("VoidPortal");
            }
        );

        Define(
            "VoidJail",
            delegate(FGOTreeItemInterface item)
            {
                // Never mirrored, colored and animated.
                Base("Prefabs/Units/VoidJail_Body01", false, null);
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                AnimDef("VoidJail");
            }
        );

        Define(
            "NeptunesMonument",
            delegate(FGOTreeItemInterface item)
            {
                // Never mirrored, colored and animated.
                Base("Prefabs/Units/NeptunesMonument01", false, null);
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                AnimDef("NeptunesMonument");
            }
        );

        Define(
            "PhantomFoundry",
            delegate(FGOTreeItemInterface item)
            {
                // Never mirrored, colored and animated.
                Base(
                    "Prefabs/Units/PhantomFoundry_Body01",
                    false,
                    null
                );
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                AnimDef("PhantomFoundry");
            }
        );

        Define(
            "WispFreed",
            delegate(FGOTreeItemInterface item)
            {
                // Same prefab as Wisp, but with the WispFreed definition.
                Base("Prefabs/Units/Wisp", IsLeftFacing(), null);
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                AnimDef("WispFreed");
            }
        );

        Define(
            "WispCage",
            delegate(FGOTreeItemInterface item)
            {
                // Never mirrored, colored and animated.
                Base(
                    "Prefabs/Units/WispCage_WispWingsCage",
                    false,
                    null
                );
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                AnimDef("WispCage");
            }
        );

        Define(
            "MorathWise",
            delegate(FGOTreeItemInterface item)
            {
                // Book and staff on mesh AramexFinal. This recipe and MorathDeceiver make
                // identical calls, including the MorathTheWise definition, so the two names build
                // the same tree.
                Base("Prefabs/Units/Aramex_Body01", IsLeftFacing(), null);
                SkinnedAttachment(
                    "Prefabs/Units/Aramex_Book01",
                    "AramexFinal",
                    "Book"
                );
                SkinnedAttachment(
                    "Prefabs/Units/Aramex_Staff01",
                    "AramexFinal",
                    "Staff"
                );
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                SlotBoneNames("Staff", "Bone_Staff");
                AnimDef("MorathTheWise");
            }
        );

        Define(
            "MorathDeceiver",
            delegate(FGOTreeItemInterface item)
            {
                // Identical to MorathWise; the separate name gives callers a second key for it.
                Base("Prefabs/Units/Aramex_Body01", IsLeftFacing(), null);
                SkinnedAttachment(
                    "Prefabs/Units/Aramex_Book01",
                    "AramexFinal",
                    "Book"
                );
                SkinnedAttachment(
                    "Prefabs/Units/Aramex_Staff01",
                    "AramexFinal",
                    "Staff"
                );
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                SlotBoneNames("Staff", "Bone_Staff");
                AnimDef("MorathTheWise");
            }
        );

        Define(
            "BewitchedCOGS",
            delegate(FGOTreeItemInterface item)
            {
                // Different body prefab, same COGS definition as the plain COGS recipe.
                Base(
                    "Prefabs/Units/BewitchedForge01Body",
                    IsLeftFacing(),
                    null
                );
                TransformColor2(
                    "PlayerColor"
                );
                TransformColor3(
                    "PlayerColorB"
                );
                AnimDef("COGS");
            }
        );

        Define(
            "SpiderStalagmite001",
            delegate(FGOTreeItemInterface item)
            {
                // Static prop with nothing queued.
                Base(
                    "Prefabs/Units/SpiderStalagmite001",
                    false,
                    null
                );
            }
        );

        Define(
            "MountainRock001",
            delegate(FGOTreeItemInterface item)
            {
                // Static prop with nothing queued.
                Base("Prefabs/Units/MountainRock001", false, null);
            }
        );

        Define(
            "RedX",
            delegate(FGOTreeItemInterface item)
            {
                // Static marker with nothing queued.
                Base("Prefabs/Units/RedX", false, null);
            }
        );

        Define(
            "VikingBarTable001",
            delegate(FGOTreeItemInterface item)
            {
                // Static prop with nothing queued.
                Base(
                    "Prefabs/Units/VikingBarTable001",
                    false,
                    null
                );
            }
        );

        Define(
            "VikingBarMug001",
            delegate(FGOTreeItemInterface item)
            {
                // Static prop with nothing queued.
                Base("Prefabs/Units/VikingBarMug001", false, null);
            }
        );

        Define(
            "BookStack001",
            delegate(FGOTreeItemInterface item)
            {
                // Static prop with nothing queued.
                Base("Prefabs/Units/BookStack001", false, null);
            }
        );

        Define(
            "CandlestickProp001",
            delegate(FGOTreeItemInterface item)
            {
                // Static prop with nothing queued.
                Base("Prefabs/Units/CandlestickProp001", false, null);
            }
        );

        Define(
            "ArchivesStatueProp001",
            delegate(FGOTreeItemInterface item)
            {
                // Static prop built from ArchivesStatue001.
                Base(
                    "Prefabs/Units/ArchivesStatue001",
                    false,
                    null
                );
            }
        );

        Define(
            "DE_Wall_L_Body01",
            delegate(FGOTreeItemInterface item)
            {
                // Static wall piece, never mirrored.
                Base("Prefabs/Units/DE_Wall_L_Body01", false, null);
            }
        );

        Define(
            "DE_Wall_M_Body01",
            delegate(FGOTreeItemInterface item)
            {
                // Static wall piece, never mirrored.
                Base("Prefabs/Units/DE_Wall_M_Body01", false, null);
            }
        );

        Define(
            "DE_Wall_R_Body01",
            delegate(FGOTreeItemInterface item)
            {
                // Static wall piece, never mirrored.
                Base("Prefabs/Units/DE_Wall_R_Body01", false, null);
            }
        );

//////////////// TILES ////////////////
        Define(
            "DamageBuffTile",
            delegate(FGOTreeItemInterface item)
            {
                // Tile built as a plain unmirrored root.
                Base("Prefabs/Units/DamageBuffTile", false, null);
            }
        );

//////////////// WARDEN TILES ////////////////
        Define(
			"WardenMapObstruction", delegate(FGOTreeItemInterface item)
            {
                // Map obstruction built as a plain unmirrored root.
                Base("Prefabs/Units/WardenMapObstruction001", false, null);
            }
        );

//////////////// END OF EQUIPMENT & COMBATANT ////////////////
    }

	/// <summary>
	/// Registry filled by Define and read by GetBuilder and EnumerateObject. Keys are recipe names
	/// compared with the default case-sensitive string comparer. It is public and has no locking.
	/// </summary>
	public static Dictionary<string, FGOTreeBuilder> mBuilders = new Dictionary<string, FGOTreeBuilder>();

	/// <summary>
	/// Tree under construction, set by Build before the recipe runs and nulled after a completed
	/// build. Scene-touching helpers dereference it, so calling them outside a build, other than in
	/// enumeration, fails.
	/// </summary>
	public static FGOTreeInstance mTempTreeInstance = null;

	/// <summary>
	/// Mesh name recorded by Base and used by SkinnedAttachment when it is given none. Build resets
	/// it to null at both ends.
	/// </summary>
	public static string mDefaultMeshName = null;

	/// <summary>
	/// Build sets it to null at both ends, and SkinnedAttachment saves and restores it around its
	/// nested build.
	/// </summary>
	public static string mBaseSlotName = null;

	/// <summary>
	/// Texture swaps queued by ReplaceTexture, drained by Build after the material swaps.
	/// </summary>
	public static List<FReplaceTextureEntry> mTempReplaceTextures = new List<FReplaceTextureEntry>();

	/// <summary>
	/// Material swaps queued by ReplaceMaterial, drained first by Build and cleared on the failure
	/// path too.
	/// </summary>
	public static List<FReplaceMaterialEntry> mTempReplaceMaterials = new List<FReplaceMaterialEntry>();

	/// <summary>
	/// Color entries queued by the TransformColor overloads, drained last by Build in queue order.
	/// </summary>
	public static List<FTransformColorEntry> mTempTransformColors = new List<FTransformColorEntry>();

	private static Dictionary<string, bool> LOD1Status = new Dictionary<string, bool>();
	
	/// <summary>
	/// Set only by EnumerateObject for one recipe run. While it is true, Build returns null and
	/// each helper records names or returns early.
	/// </summary>
	protected static bool mEnumerationMode = false;

	/// <summary>
	/// Prefab names gathered by Base, SkinnedAttachmentOrBase and SkinnedAttachment during one
	/// enumeration run.
	/// </summary>
	public static HashSet<string> mEnumeratedPrefabs = new HashSet<string>();

	/// <summary>
	/// Animation definitions resolved by AnimDef during one enumeration run, copied out by
	/// EnumerateObject and then cleared.
	/// </summary>
	public static HashSet<FAnimDef> mEnumeratedAnimDefs = new HashSet<FAnimDef>();
}
