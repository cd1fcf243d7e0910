using System;
using System.Collections.Generic;

internal sealed class TileBackdrop : Microsoft.Xna.Framework.DrawableGameComponent {
    public Microsoft.Xna.Framework.Matrix Projection;
    public readonly Billboard[] Tiles;

    private Microsoft.Xna.Framework.Graphics.Texture2D[] textures =
        new Microsoft.Xna.Framework.Graphics.Texture2D[ 1 ];

    public TileBackdrop( Microsoft.Xna.Framework.Game game )
        : base( game ) {
        // render range of cube renderer
        Projection = Microsoft.Xna.Framework.Matrix.CreatePerspectiveFieldOfView(
            (float)( Math.PI / 8.0 ), 320f / 180f, 10f, 450f );

        // small constant that can be added to normals to alleviate backward-facing triangles
        var nudgeValue = Microsoft.Xna.Framework.Vector3.UnitZ * -.000001f;

        // distance between most corner of cubes
        var width = 120f;
        var height = 80f;
        // distance between center of cubes
        var dX = width / 2f;
        var dY = height / 2f;
        // walls start at higher x,y and get physically closer to camera
        var starting = new Microsoft.Xna.Framework.Vector3( 120.005f - dX, 80f - dY, 180f );

        // get list of cubes that make up tunnel walls
        var list = new List<Billboard>();
        // first, completely fill the XY plane
        for ( var i = 0; i < 240.01f / width; i++ ) {
            for ( var j = 0; j < 160f / height; j++ ) {
                list.Add(
                    new Billboard(
                        new Microsoft.Xna.Framework.Vector3( starting.X - i * width, starting.Y - j * height, starting.Z ),
                        width, height, -Microsoft.Xna.Framework.Vector3.UnitZ, false, false ) );
            }
        }

        // walls on Y, iterate over perimeter
        for ( var i = 0; i < 240.01f / width; i++ ) {
            // 360 / 80 = 4.5, so j runs 0..4. Each Y wall gets 3 x 5 = 15 tiles, reaching 400
            // units back from the back plane.
            for ( var j = 0; j < 360f / height; j++ ) {
                list.Add(
                    new Billboard(
                        new Microsoft.Xna.Framework.Vector3( starting.X - i * width, starting.Y + dY, starting.Z - dY - j * height ),
                        width, height, -Microsoft.Xna.Framework.Vector3.UnitY + nudgeValue, false, false ) );
            }
        }

        // other Y
        for ( var i = 0; i < 240.01f / width; i++ ) {
            for ( var j = 0; j < 360f / height; j++ ) {
                list.Add(
                    new Billboard(
                        new Microsoft.Xna.Framework.Vector3( starting.X - i * width, -starting.Y - dY, starting.Z - dY - j * height ),
                        width, height, Microsoft.Xna.Framework.Vector3.UnitY + nudgeValue, false, false ) );
            }
        }

        // walls on X
        for ( var i = 0; i < 360f / width; i++ ) {
            for ( var j = 0; j < 160f / height; j++ ) {
                list.Add(
                    new Billboard(
                        new Microsoft.Xna.Framework.Vector3( starting.X + dX, starting.Y - j * height, starting.Z - dX - i * width ),
                        width, height, -Microsoft.Xna.Framework.Vector3.UnitX + nudgeValue, false, false ) );
            }
        }

        // other X
        for ( var i = 0; i < 360f / width; i++ ) {
            for ( var j = 0; j < 160f / height; j++ ) {
                list.Add(
                    new Billboard(
                        new Microsoft.Xna.Framework.Vector3( -( starting.X + dX ), starting.Y - j * height, starting.Z - dX - i * width ),
                        width, height, Microsoft.Xna.Framework.Vector3.UnitX + nudgeValue, false, false ) );
            }
        }

        // Depth testing is off when these are drawn, so this list order is the draw order. Tiles
        // added later paint over earlier ones.
        Tiles = list.ToArray(); // realize cube array
    }

    protected override void LoadContent() {
        // load texture for cubes
        for ( var i = 0; i < textures.Length; i++ ) {
            // The asset name gets the index appended, so the array length sets how many numbered
            // textures must exist.
            textures[i] = Game.Content.Load<Microsoft.Xna.Framework.Graphics.Texture2D>( StringTable.Get( 286209377 ) + i );
        }

        // assign texture to cubes
        foreach ( var c in Tiles ) {
            c.SetTexture( textures[0] );
        }

        base.LoadContent();
    }

    public override void Draw( Microsoft.Xna.Framework.GameTime gameTime ) {
        Microsoft.Xna.Framework.Matrix viewMatrix;

        // Both branches differ only in the flag passed to GetView. Depth is disabled, so the tunnel
        // always sits behind whatever is drawn after it.
        if ( GameHost.IsFirstEye() ) {
            Camera.Current.GetView( true, out viewMatrix );
            Game.GraphicsDevice.BlendState = Microsoft.Xna.Framework.Graphics.BlendState.Opaque;
            Game.GraphicsDevice.DepthStencilState = Microsoft.Xna.Framework.Graphics.DepthStencilState.None;

            for ( var i = 0; i < Tiles.Length; i++ ) {
                Tiles[i].Draw(ref viewMatrix, ref Projection );
            }
        } else {
            Camera.Current.GetView( false, out viewMatrix );
            Game.GraphicsDevice.BlendState = Microsoft.Xna.Framework.Graphics.BlendState.Opaque;
            Game.GraphicsDevice.DepthStencilState = Microsoft.Xna.Framework.Graphics.DepthStencilState.None;

            for ( var i = 0; i < Tiles.Length; i++ ) {
                Tiles[i].Draw(ref viewMatrix, ref Projection );
            }
        }
    }
}
