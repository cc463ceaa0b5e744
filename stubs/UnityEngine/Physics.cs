// Stand-in for the Unity engine's physics: bodies and colliders keep their values and geometry; nothing moves or collides.
namespace UnityEngine
{
	public enum ForceMode
	{
		Force = 0,
		Impulse = 1,
		VelocityChange = 2,
		Acceleration = 5
	}

	public struct Ray
	{
		Vector3 mOrigin;
		Vector3 mDirection;

		public Ray(Vector3 origin, Vector3 direction)
		{
			mOrigin = origin;
			mDirection = direction.normalized;
		}

		public Vector3 origin { get { return mOrigin; } set { mOrigin = value; } }
		public Vector3 direction { get { return mDirection; } set { mDirection = value.normalized; } }

		public Vector3 GetPoint(float distance)
		{
			return mOrigin + mDirection * distance;
		}
	}

	public struct RaycastHit
	{
		public Collider collider;
		public Vector3 point;
		public Vector3 normal;
		public float distance;
	}

	public struct Bounds
	{
		public Vector3 center;
		public Vector3 extents;

		public Bounds(Vector3 center, Vector3 size)
		{
			this.center = center;
			extents = size * 0.5f;
		}

		public Vector3 size { get { return extents * 2f; } }
		public Vector3 min { get { return center - extents; } }
		public Vector3 max { get { return center + extents; } }
	}

	public struct Plane
	{
		Vector3 mNormal;
		float mDistance;

		public Plane(Vector3 inNormal, Vector3 inPoint)
		{
			mNormal = inNormal.normalized;
			mDistance = -Vector3.Dot(mNormal, inPoint);
		}

		public Vector3 normal { get { return mNormal; } }
		public float distance { get { return mDistance; } }

		public float GetDistanceToPoint(Vector3 point)
		{
			return Vector3.Dot(mNormal, point) + mDistance;
		}

		public bool SameSide(Vector3 inPt0, Vector3 inPt1)
		{
			float d0 = GetDistanceToPoint(inPt0);
			float d1 = GetDistanceToPoint(inPt1);
			return (d0 > 0f && d1 > 0f) || (d0 <= 0f && d1 <= 0f);
		}
	}

	public class Rigidbody : Component
	{
		public Vector3 velocity;
		public Vector3 angularVelocity;
		public bool isKinematic;
		public float maxAngularVelocity = 7f;

		public Vector3 worldCenterOfMass { get { return transform.position; } }

		/// <summary>
		/// ClosestPointOnBounds and worldCenterOfMass give the transform position in this stub.
		/// Unity uses the attached colliders' bounds and the body's centre of mass.
		/// </summary>
		public Vector3 ClosestPointOnBounds(Vector3 position)
		{
			return transform.position;
		}

		// forces are not simulated
		public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
		{
		}

		public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode = ForceMode.Force)
		{
		}

		public void AddRelativeTorque(Vector3 torque, ForceMode mode = ForceMode.Force)
		{
		}

		public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier)
		{
		}

		public void Sleep()
		{
		}
	}

	public class Joint : Component
	{
		public Rigidbody connectedBody;
	}

	public class FixedJoint : Joint
	{
	}

	public class Collider : Component
	{
		public bool enabled = true;

		/// <summary>
		/// A collider other than a box reports a zero-size box at its position here. Unity gives
		/// the collider's real world-space bounds.
		/// </summary>
		public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }

		// only a box has a shape to hit here
		public virtual bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
		{
			hitInfo = new RaycastHit();
			return false;
		}
	}

	public class BoxCollider : Collider
	{
		public Vector3 center;
		public Vector3 size = Vector3.one;

		public override Bounds bounds
		{
			get { return new Bounds(transform.TransformPoint(center), Vector3.Scale(size, transform.lossyScale)); }
		}

		// the ray against the box's bounds (axis aligned): where it enters, within maxDistance
		public override bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
		{
			hitInfo = new RaycastHit();
			Bounds b = bounds;
			Vector3 min = b.min, max = b.max;
			float enter = 0f, exit = maxDistance;
			int enterAxis = -1;
			for (int axis = 0; axis < 3; axis++)
			{
				float origin = ray.origin[axis], direction = ray.direction[axis];
				if (Mathf.Abs(direction) < 1e-8f)
				{
					if (origin < min[axis] || origin > max[axis])
					{
						return false;
					}
					continue;
				}
				float t1 = (min[axis] - origin) / direction, t2 = (max[axis] - origin) / direction;
				if (t1 > t2)
				{
					float swap = t1;
					t1 = t2;
					t2 = swap;
				}
				if (t1 > enter)
				{
					enter = t1;
					enterAxis = axis;
				}
				exit = Mathf.Min(exit, t2);
				if (enter > exit)
				{
					return false;
				}
			}
			Vector3 normal = Vector3.zero;
			if (enterAxis >= 0)
			{
				normal[enterAxis] = -Mathf.Sign(ray.direction[enterAxis]);
			}
			hitInfo = new RaycastHit { collider = this, point = ray.GetPoint(enter), distance = enter, normal = normal };
			return true;
		}
	}

	public class SphereCollider : Collider
	{
	}

	public class CapsuleCollider : Collider
	{
	}

	public class MeshCollider : Collider
	{
		public Mesh sharedMesh;
	}

	public class Collision
	{
		public GameObject gameObject { get; internal set; }
		public Vector3 relativeVelocity { get; internal set; }
	}

	public static class Physics
	{
		/// <summary>
		/// Raycast, RaycastAll and OverlapSphere never find anything in this stub, not even the
		/// boxes that BoxCollider.Raycast can hit. Unity tests the enabled colliders in the scene.
		/// </summary>
		public static bool Raycast(Ray ray, out RaycastHit hitInfo)
		{
			hitInfo = new RaycastHit();
			return false;
		}

		public static RaycastHit[] RaycastAll(Ray ray, float maxDistance, int layerMask)
		{
			return new RaycastHit[0];
		}

		public static Collider[] OverlapSphere(Vector3 position, float radius)
		{
			return new Collider[0];
		}

		// no collisions happen, so there is nothing to ignore
		public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore)
		{
		}

		public static bool GetIgnoreLayerCollision(int layer1, int layer2)
		{
			return false;
		}
	}
}
