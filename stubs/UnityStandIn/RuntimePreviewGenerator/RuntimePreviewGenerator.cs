// Stand-in of RuntimePreviewGenerator (global static class): model previews. Rendering is not rebuilt, so a preview is
// a blank texture of the asked size, handed over on the next frame.
using System;
using UnityEngine;
using UnityStandIn;

public static partial class RuntimePreviewGenerator
{
    /// <summary>Whether previews use an orthographic camera.</summary>
    public static bool OrthographicMode { get; set; }

    public static void GenerateModelPreviewAsync(Action<Texture2D> callback, Transform model, int width = 64, int height = 64,
        bool shouldCloneModel = false, bool shouldIgnoreParticleSystems = true)
    {
        Texture2D preview = model == null ? null : new Texture2D(Math.Max(1, width), Math.Max(1, height));
        Engine.Post(() => callback?.Invoke(preview));
    }
}
