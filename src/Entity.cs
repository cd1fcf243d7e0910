using Microsoft.Xna.Framework;

/// <summary>
/// A particle that travels from one point to another over its life. Interval is its age, elapsed
/// its life span.
/// </summary>
internal class Entity
{
	internal Vector3 Position;
	
	internal Vector3 Velocity;
	
	private System.TimeSpan elapsed =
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
		elapsed = life;
		Interval = System.TimeSpan.Zero;
	}

	internal bool IsAlive()
	{
		return Interval < elapsed;
	}

	internal Vector3 GetPosition()
	{
		return Position + Velocity * (float) Interval.TotalSeconds;
	}

	internal float GetProgress()
	{
		return (float) System.Math.Min(1.0, Interval.TotalSeconds / elapsed.TotalSeconds);
	}
}
