using Microsoft.Xna.Framework;

/// <summary>
/// A particle that travels from one point to another over its life. Interval is its age, lifetime
/// its life span.
/// </summary>
internal class Entity
{
	internal Vector3 Position;
	
	internal Vector3 Velocity;
	
	private System.TimeSpan lifetime =
		System.TimeSpan.FromMilliseconds(1.0);
	
	internal System.TimeSpan Interval =
		System.TimeSpan.FromMilliseconds(1.0);
	
	internal Entity()
	{
		// sit back and do nothing
	}
	
	internal void SetLife(Vector3 from, Vector3 to, System.TimeSpan life)
	{
		Position = from;
		Velocity = (to - from) / (float) life.TotalSeconds;
		lifetime = life;
		Interval = System.TimeSpan.Zero;
	}

	internal bool IsAlive()
	{
		return Interval < lifetime;
	}

	internal Vector3 GetPosition()
	{
		return Position + Velocity * (float) Interval.TotalSeconds;
	}

	internal float GetProgress()
	{
		return (float) System.Math.Min(1.0, Interval.TotalSeconds / lifetime.TotalSeconds);
	}
}
