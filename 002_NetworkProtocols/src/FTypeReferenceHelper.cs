/*
 * Declares one protected field for each of a set of Unity engine types, trail types from
 * MeltaRa.Effects.Trails and project components, so that this class refers to every one of those
 * types. All fields start null, nothing in this class assigns or reads them, and the constructor
 * is empty.
 */
using System.Linq; 
using UnityEngine; 
using MeltaRa.Effects.Trails; 
 
 
 
public class FTypeReferenceHelper { 
 
	/// <summary>
	/// Field names follow mRefTo plus the namespace-qualified type name with dots turned into
	/// underscores, as in UnityEngine_GameObject; project types carry only their type name.
	/// </summary>
	protected GameObject mRefToUnityEngine_GameObject; 
 
	protected Transform mRefToUnityEngine_Transform; 
 
	protected Projector mRefToUnityEngine_Projector; 
 
	protected ParticleSystem mRefToUnityEngine_ParticleSystem; 
	protected ParticleSystemRenderer mRefToUnityEngine_ParticleSystemRenderer; 
 
	/// <summary>
	/// Mesh, Material, Shader and Texture2D are asset types rather than components.
	/// </summary>
	protected Mesh mRefToUnityEngine_Mesh; 
	protected Material mRefToUnityEngine_Material; 
	protected Shader mRefToUnityEngine_Shader; 
	protected Texture2D mRefToUnityEngine_Texture2D; 
 
	protected FRotateVisWorldSpeed mRefToFRotateVisWorldSpeed; 
 
	protected FForceInArea mRefToFForceInArea; 
 
	protected MeshFilter mRefToUnityEngine_MeshFilter; 
	protected MeshRenderer mRefToUnityEngine_MeshRenderer; 
 
	protected FMaterialCleanup mRefToFMaterialCleanup; 
	protected FGibSpawner mRefToFGibSpawner; 
 
	/// <summary>
	/// These two MeltaRa trail types sit beside Unity's own TrailRenderer; SmokeTrail, a third
	/// trail type, is declared further down.
	/// </summary>
	protected SmoothTrail mRefToMeltaRa_Effects_Trails_SmoothTrail; 
	protected TrailRenderer mRefToUnityEngine_TrailRenderer; 
	protected Trail mRefToMeltaRa_Effects_Trails_Trail; 
 
	protected FBeamRenderer mRefToFBeamRenderer; 
 
	protected Animation mRefToUnityEngine_Animation; 
	protected Light mRefToUnityEngine_Light; 
 
	protected Animator mRefToUnityEngine_Animator; 
	protected AnimationClip mRefToUnityEngine_AnimationClip; 
	protected Cubemap mRefToUnityEngine_Cubemap; 
	protected Avatar mRefToUnityEngine_Avatar; 
 
	protected FExplosionForceInArea mRefToFExplosionForceInArea; 
 
	/// <summary>
	/// Rigidbody is declared here; BoxCollider follows, and the CapsuleCollider, SphereCollider and
	/// MeshCollider fields are declared further down.
	/// </summary>
	protected Rigidbody mRefToUnityEngine_Rigidbody; 
 
	protected BoxCollider mRefToUnityEngine_BoxCollider; 
 
	protected FUnitActionPointsIndicator mRefToFUnitActionPointsIndicator; 
	 
	protected SkinnedMeshRenderer mRefToUnityEngine_SkinnedMeshRenderer; 
 
	protected CapsuleCollider mRefToUnityEngine_CapsuleCollider; 
	protected FDamageable mRefToFDamageable; 
	protected FDamageablePoint mRefToFDamageablePoint; 
	protected FBounceVisWorldSpeed mRefToFBounceVisWorldSpeed; 
 
	protected FImpactPoints mRefToFImpactPoints; 
 
	protected SphereCollider mRefToUnityEngine_SphereCollider; 
 
	protected VisAnimHandler mRefToVisAnimHandler; 
 
	protected MeshCollider mRefToUnityEngine_MeshCollider; 
 
	protected FBecomeDebris mRefToFBecomeDebris; 
 
	protected SmokeTrail mRefToMeltaRa_Effects_Trails_SmokeTrail; 
 
	/// <summary>
	/// Font and TextMesh cover text drawn as a mesh in the scene.
	/// </summary>
	protected Font mRefToUnityEngine_Font; 
	protected TextMesh mRefToUnityEngine_TextMesh; 
 
	protected HUDFPS2 mRefToHUDFPS2; 
 
	/// <summary>
	/// Cloth appears together with the project's wind controller type.
	/// </summary>
	protected Cloth mRefToUnityEngine_Cloth; 
	protected FWindClothController mRefToFWindClothController; 
 
	protected FAnimToCurveHelper mRefToFAnimToCurveHelper; 
	protected FRotateForever mRefToFRotateForever; 
 
	protected FQuad mRefToFQuad; 
 
	protected FSpider mRefToFSpider; 
 
	protected FXMirrorHelper mRefToFXMirrorHelper; 
	 
	/// <summary> 
	/// Having this code will prevent the compiler from optimizing away the pointer dependencies for certain types. 
	/// </summary> 
	public FTypeReferenceHelper() { 
		 
	} 
} 
