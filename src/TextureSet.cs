using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

/// <summary>
/// Holds all of the texture assets for a texture set.
/// </summary>
public sealed class TextureSet
{
    /// <summary>
    /// Content manager that loaded this texture data.
    /// </summary>
    public readonly ContentManager Content;

    /// <summary>
    /// The key of this texture set.
    /// </summary>
    public readonly string Key;

    /// <summary>
    /// The path to the texture assets.
    /// </summary>
    public readonly string AssetPath;

    /// <summary>
    /// The category of this texture set.
    /// </summary>
    public readonly string Category;

    /// <summary>
    /// The description of this texture set.
    /// </summary>
    public readonly string Description;

    /// <summary>
    /// The alternate value of this texture set.
    /// </summary>
    public readonly string Alternate;

    // Main texture.
    private Texture2D texture;

    // Collection of frame textures.
    private Texture2D[] frames;

    /// <summary>
    /// This value is not used anywhere in this class.
    /// </summary>
    public float AspectRatio = 0.7083333f;

    /// <summary>
    /// Creates a new texture set object.
    /// </summary>
    /// <param name="content">Content manager loading this texture data.</param>
    /// <param name="key">Key of the texture set.</param>
    /// <param name="assetPath">Path to the texture assets.</param>
    /// <param name="category">Category of the texture set.</param>
    /// <param name="description">Description of the texture set.</param>
    public TextureSet(ContentManager content, string key, string assetPath,
        string category, string description)
        : this(content, key, assetPath, category, description, null)
    {
        // Nothing here (redirection constructor).
    }
    
    /// <summary>
    /// Creates a new texture set object.
    /// </summary>
    /// <param name="content">Content manager loading this texture data.</param>
    /// <param name="key">Key of the texture set.</param>
    /// <param name="assetPath">Path to the texture assets.</param>
    /// <param name="category">Category of the texture set.</param>
    /// <param name="description">Description of the texture set.</param>
    /// <param name="alternate">Alternate value of the texture set.</param>
    public TextureSet(ContentManager content, string key, string assetPath,
        string category, string description, string alternate)
    {
        Content = content;
        Key = key;
        AssetPath = assetPath;
        Category = category;
        Description = description;
        Alternate = alternate;
    }

    /// <summary>
    /// Retrieves the main texture.
    /// </summary>
    /// <returns>Main texture.</returns>
    public Texture2D GetTexture()
    {
        // The texture is loaded the first time it is asked for and kept for later calls.
        if (texture == null)
            LoadTexture();

        return texture;
    }

    /// <summary>
    /// Retrieves the amount of frames available.
    /// </summary>
    /// <returns>Amount of frames.</returns>
    public int GetFrameCount()
    {
        // The first call to either frame accessor loads every frame, so the frame count is fixed
        // from then on.
        if (frames == null)
            LoadFrames();

        return frames.Length;
    }

    /// <summary>
    /// Retrieves a particular frame.
    /// </summary>
    /// <param name="index">Index of the frame.</param>
    /// <returns>Frame with the specified index.</returns>
    public Texture2D GetTexture(int index)
    {
        if (frames == null)
            LoadFrames();

        // Throws if the index is outside the loaded frames, which includes every index when no
        // frames exist.
        return frames[index];
    }

    /// <summary>
    /// Loads the main texture.
    /// </summary>
    public void LoadTexture()
    {
        // If the texture was already loaded, don't bother...
        if (texture != null)
            return;

        // The main texture's asset name is AssetPath followed by a suffix from the string table.
        texture = Content.Load<Texture2D>(AssetPath + StringTable.Get(286200290));
    }

    /// <summary>
    /// Loads the frames.
    /// </summary>
    public void LoadFrames()
    {
        // If the frames were already loaded, don't bother...
        if (frames != null)
            return;

        // Frames are the assets AssetPath0, AssetPath1 and so on, loaded in order.
        List<Texture2D> sprites = new List<Texture2D>();

        // The loop has no upper bound; it ends only when a load throws.
        for (int i = 0; ; i++)
        {
            try
            {
                // Any exception stops the scan, not only a missing asset. A gap in the numbering
                // also hides every frame after it.
                sprites.Add(Content.Load<Texture2D>(AssetPath + i));
            }
            catch
            {
                // If the frame couldn't be loaded, that's no
                // longer an available frame, so we're done here...
                break;
            }
        }

        // The frame array can be empty; once set it is never reloaded, even if it is empty.
        frames = sprites.ToArray();
    }

    // Collection of labels.
    public static readonly string[][] Labels =
    {
        new string[]
        {
            StringTable.Get(286204899),
            StringTable.Get(286204916),
            StringTable.Get(286204865),
            StringTable.Get(286204769),
            StringTable.Get(286205408)
        },

        new string[]
        {
            StringTable.Get(286205381),
            StringTable.Get(286205407),
            StringTable.Get(286205353),
            StringTable.Get(286205262),
            StringTable.Get(286205920)
        },

        new string[]
        {
            StringTable.Get(286205951),
            StringTable.Get(286205911),
            StringTable.Get(286205860),
            StringTable.Get(286205768),
            StringTable.Get(286202330)
        },

        new string[]
        {
            StringTable.Get(286202241),
            StringTable.Get(286202257),
            StringTable.Get(286202209),
            StringTable.Get(286202115),
            StringTable.Get(286205920)
        },

        new string[]
        {
            StringTable.Get(286202804),
            StringTable.Get(286202757),
            StringTable.Get(286202768),
            StringTable.Get(286202683)
        },

        new string[]
        {
            StringTable.Get(286202942),
            StringTable.Get(286202903),
            StringTable.Get(286203365),
            StringTable.Get(286203274),
            StringTable.Get(286203396)
        },

        new string[]
        {
            StringTable.Get(286203873),
            StringTable.Get(286203901),
            StringTable.Get(286203847),
            StringTable.Get(286203753)
        }
    };
}
