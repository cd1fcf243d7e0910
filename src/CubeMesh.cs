/*
 * Builds an open-fronted box out of five Billboard planes that share one texture, one edge length
 * and one alpha, and draws a chosen subset of them. The constructor gives each plane its own
 * normal and then calls SetCenter, SetTexture and SetFaceAlpha, so all five start in step.
 * GetTexture and GetAlpha read only the back plane, so they speak for the whole box only while
 * every change goes through the group setters. DrawFaces chooses which faces to draw from two
 * flags and a four-bit mask.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

/// <summary>
/// A box of textured planes around a position, without a front plane
/// </summary>
internal sealed class CubeMesh
{
    private readonly float size;
    private readonly Billboard backFace, topFace, bottomFace, leftFace, rightFace;

    public CubeMesh(Texture2D texture, Vector3 position, float edge)
    {
        this.size = edge;
        // Top and bottom normals get a tiny Z component, so neither lies exactly along the Y axis.
        Vector3 tilt = Vector3.UnitZ * 0.000001f;
        this.backFace = new Billboard(position, this.size, this.size, -Vector3.UnitZ, false, true);
        this.bottomFace = new Billboard(position, this.size, this.size, -Vector3.UnitY + tilt, false, true);
        this.topFace = new Billboard(position, this.size, this.size, Vector3.UnitY + tilt, false, true);
        this.leftFace = new Billboard(position, this.size, this.size, -Vector3.UnitX, false, true);
        this.rightFace = new Billboard(position, this.size, this.size, Vector3.UnitX, false, true);
        // The position given to each Billboard above is replaced here, because SetCenter computes
        // each face's offset from the centre.
        this.SetCenter(position);
        this.SetTexture(texture);
        // Faces start slightly translucent at 0.975 alpha.
        this.SetFaceAlpha(0.975f);
    }

    public Texture2D GetTexture()
    {
        return this.backFace.GetTexture();
    }

    public float GetAlpha()
    {
        return this.backFace.GetAlpha();
    }

    public void SetAlpha(float value)
    {
        this.SetFaceAlpha(value);
    }

    public void SetCenter(Vector3 center)
    {
        // The given point is treated as a corner: it is shifted half an edge in X and Y, but not
        // Z, and each face then sits half an edge from that point along its own axis. For example,
        // with size 2 and input (0,0,0) the shifted point is (1,1,0), the back face goes to
        // (1,1,-1), the top to (1,2,0) and the left to (0,1,0).
        center += 0.5f * new Vector3(this.size, this.size, 0.0f);
        this.backFace.SetPosition(center + Vector3.UnitZ * -this.size / 2.0f);
        this.bottomFace.SetPosition(center + Vector3.UnitY * -this.size / 2.0f);
        this.topFace.SetPosition(center + Vector3.UnitY * this.size / 2.0f);
        this.leftFace.SetPosition(center + Vector3.UnitX * -this.size / 2.0f);
        this.rightFace.SetPosition(center + Vector3.UnitX * this.size / 2.0f);
    }

    public void SetTexture(Texture2D texture)
    {
        this.backFace.SetTexture(texture);
        this.bottomFace.SetTexture(texture);
        this.topFace.SetTexture(texture);
        this.leftFace.SetTexture(texture);
        this.rightFace.SetTexture(texture);
    }

    public void SetFaceAlpha(float value)
    {
        this.rightFace.SetAlpha(value);
        this.leftFace.SetAlpha(value);
        this.topFace.SetAlpha(value);
        this.bottomFace.SetAlpha(value);
        this.backFace.SetAlpha(value);
    }

    public void DrawFaces(ref Matrix view, ref Matrix projection, bool drawSides, bool drawBack, byte hiddenSides)
    {
        // With no texture nothing is drawn, because the graphics device for every Draw call is
        // taken from the texture.
        if (this.GetTexture() == null)
            return;

        // Only the low four bits are meaningful: 1 is left, 2 is right, 4 is bottom and 8 is top,
        // so any value of 16 or more is rejected.
        if (hiddenSides >= 16)
            throw new ArgumentException();

        if (drawSides)
        {
            // A face flagged as hidden is still drawn when its GetPosition() is on its
            // outward side of zero.
            if((hiddenSides & 1) == 0 || this.leftFace.GetPosition().X >= 0.0f)
                this.leftFace.Draw(ref view, ref projection, this.GetTexture().GraphicsDevice);
            if ((hiddenSides & 2) == 0 || this.rightFace.GetPosition().X <= 0.0f)
                this.rightFace.Draw(ref view, ref projection, this.GetTexture().GraphicsDevice);

            if ((hiddenSides & 4) == 0 || this.bottomFace.GetPosition().Y >= 0.0f)
                this.bottomFace.Draw(ref view, ref projection, this.GetTexture().GraphicsDevice);
            if ((hiddenSides & 8) == 0 || this.topFace.GetPosition().Y <= 0.0f)
                this.topFace.Draw(ref view, ref projection, this.GetTexture().GraphicsDevice);
        }

        // The back face ignores hiddenSides and depends only on drawBack.
        if (drawBack)
            this.backFace.Draw(ref view, ref projection, this.GetTexture().GraphicsDevice);
    }
}
