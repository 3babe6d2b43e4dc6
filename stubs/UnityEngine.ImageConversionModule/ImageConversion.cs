// Stand-in for the Unity engine's image module, which the plugin finds by reflection.
using StbImageSharp;

namespace UnityEngine;

public static class ImageConversion
{
    // The texture takes the size of the PNG, decoded by StbImageSharp.
    public static bool LoadImage(Texture2D tex, byte[] data)
    {
        ImageResult image = ImageResult.FromMemory(data, ColorComponents.RedGreenBlueAlpha);
        tex.width = image.Width;
        tex.height = image.Height;
        return true;
    }
}
