/*
 * Base for objects that write named values to the world's sync log: every SyncLog overload
 * prefixes the name with the object's ToString text and forwards it to SimWorld.Sync.Log.
 */
namespace TangoSim
{
	public abstract class FSimSyncHelper
	{
		public virtual void SyncLog(string name, int x)
		{
			SimWorld.Sync.Log(ToString() + " " + name, x);
		}
		public virtual void SyncLog(string name, long x)
		{
			SimWorld.Sync.Log(ToString() + " " + name, x);
		}
		public virtual void SyncLog(string name, Fix64 x)
		{
			SimWorld.Sync.Log(ToString() + " " + name, x);
		}
		public virtual void SyncLog(string name, FixVector3 x)
		{
			SimWorld.Sync.Log(ToString() + " " + name, x);
		}
		public virtual void SyncLog(string name, FixQuaternion x)
		{
			SimWorld.Sync.Log(ToString() + " " + name, x);
		}
		public virtual void SyncLog(string name, FPoint2 x)
		{
			SimWorld.Sync.Log(ToString() + " " + name, x);
		}
		public virtual void SyncLog(string name, string x)
		{
			SimWorld.Sync.Log(ToString() + " " + name, x);
		}
		public virtual void SyncLog(string name, bool x)
		{
			SimWorld.Sync.Log(ToString() + " " + name, x);
		}
		public virtual void SyncLog(string name)
		{
			SimWorld.Sync.Log(ToString() + " " + name);
		}

		/// <summary>
		/// Subclasses supply the world, and it must be non-null whenever SyncLog is called.
		/// </summary>
		public abstract FSimWorld SimWorld { get; }
	}
}
