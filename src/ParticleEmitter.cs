/*
 * Emits particles along the line from Origin toward Target, reusing dead Entity objects in the
 * particles pool, and draws every live one with one shared billboard quad. Update ages live
 * particles. Through a countdown refilled with a random delay, it calls Emit as many times as the
 * elapsed time covers. Emit gives a particle a random lifetime and a random offset perpendicular
 * to the Origin-to-Target direction. The countdown starts at zero, so the first Update emits at
 * once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

class ParticleEmitter {
    public readonly List<Entity> particles = new List<Entity>();

    /// <summary>
    /// The seed is fixed and the generator is shared by all emitters, so the same order of calls
    /// gives the same spawn pattern on every run.
    /// </summary>
    private static readonly Random r = new Random(98765432);
    private readonly Billboard m_BlankQuad = new Billboard(Vector3.Zero, 1, 1, -Vector3.UnitZ, true, true);
    private TimeSpan m_SpawnCounter = TimeSpan.Zero;

    public Vector3 Target;
    public Vector3 Origin;

    public TimeSpan MinLifetime, MaxLifetime;
    // Average time between two spawns.
    public TimeSpan EmitInterval;
    public Vector2 Size;
    
    public float SpreadX, SpreadY;
    
    public Texture2D GetTexture() {
        return m_BlankQuad.GetTexture();
    }
    
    private Vector3 GetDirection() {
        return Vector3.Normalize(Target - Origin);
    }

    public ParticleEmitter(TimeSpan emitInterval, Vector3 from, Vector3 to, float spreadX, float spreadY,
                  TimeSpan minLifetime, TimeSpan maxLifetime,
                  Texture2D tex, Vector2 size) {
        
        Origin = from;
        Target = to;
        Size = size;
        MinLifetime = minLifetime;
        MaxLifetime = maxLifetime;
        EmitInterval = emitInterval;
        SpreadX = spreadX;
        SpreadY = spreadY;

        m_BlankQuad.SetSize(size.X, size.Y);
        m_BlankQuad.SetTexture(tex);
    }

    public virtual void Update(GameTime gameTime) {
        for (int i = 0; i < particles.Count; i++) {
            if (!particles[i].IsAlive()) continue;
            particles[i].Interval += gameTime.ElapsedGameTime;
        }


        // Worked example: with the counter at 10 ms and 25 ms elapsed, the loop emits and leaves
        // 15 ms. It refills to, say, 12 ms, emits again and leaves 3 ms. It refills to, say, 20
        // ms, the loop ends, and the counter becomes 20 - 3 = 17 ms.
        if (gameTime.ElapsedGameTime >= m_SpawnCounter) {
            TimeSpan extra = gameTime.ElapsedGameTime;

            while (extra >= m_SpawnCounter) {
                extra -= m_SpawnCounter;

                ResetSpawnTimer();
                Emit();
            }
            m_SpawnCounter -= extra;
        } else
            m_SpawnCounter -= gameTime.ElapsedGameTime;
        
    }

    public void DrawParticles(ref Vector3 cameraPosition, ref Matrix view, ref Matrix projection,
                     float near, float far) {
        // Set effects to face player and then send them to the effect sprite.
        m_BlankQuad.Anchor = cameraPosition;
        for (int i = 0; i < particles.Count; i++) {
            if (!particles[i].IsAlive())
                continue;

            Vector3 pos = particles[i].GetPosition();
            // Don't bother drawing if outside near/far range:
            if (pos.Z < near || pos.Z > far)
                continue;
            m_BlankQuad.SetPosition(pos);
            m_BlankQuad.Draw(ref view, ref projection);
        }

    }

    private void ResetSpawnTimer() {
        double milli = EmitInterval.TotalMilliseconds;
        // The delay is uniform between half and one and a half times EmitInterval, so its mean is
        // EmitInterval. For example, 100 ms gives 50 to 150 ms.
        milli = MathHelper.Lerp((float) milli / 2f, (float) milli * 1.5f, ((float) r.NextDouble()));
        m_SpawnCounter = TimeSpan.FromMilliseconds(milli);
    }

    protected virtual void Emit() {
        if (particles.Count < 1)
            particles.Add(new Entity());

        TimeSpan life = TimeSpan.FromSeconds((MaxLifetime.TotalSeconds - MinLifetime.TotalSeconds) *
                                             r.NextDouble()) + MinLifetime;
        // Set random spawn angle.
        float angle = (float) (2 * r.NextDouble() * Math.PI);

        // The radius is uniform, so offsets cluster toward the axis. The same offset is scaled by
        // SpreadX at Origin and by SpreadY at Target, which keeps each particle at one angle
        // around the line.
        float dist = (float) r.NextDouble();
        Vector3 normal = dist * RotateAroundAxis(angle, GetDirection());

        // Find a free particle. If none is free, add one for a later spawn.
        for (int i = 0; i < particles.Count; i++) {
            if (!particles[i].IsAlive()) {
                particles[i].SetLife(Origin + SpreadX * normal,
                                     Target + SpreadY * normal, life);
                return;
            }
            if (i == particles.Count - 1) {
                particles.Add(new Entity());
                return;
            }
        }
    }

    internal static Vector3 RotateAroundAxis(float angle, Vector3 axis) {
        // Crossing with UnitY gives a perpendicular unless the axis lies along Y, where the result
        // would be zero, so UnitX is used then. The perpendicular is then turned by angle around
        // the axis. For example, axis UnitZ starts it at -UnitX, and an angle of pi/2 turns it to
        // -UnitY.
        Vector3 result = Vector3.Cross(axis, axis.X == axis.Z && axis.Z == 0f ? Vector3.UnitX : Vector3.UnitY);
        result.Normalize();
        result = Vector3.Transform(result, Quaternion.CreateFromAxisAngle(axis, angle));
        return result;
    }
}
