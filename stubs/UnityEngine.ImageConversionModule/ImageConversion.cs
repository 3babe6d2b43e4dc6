// Stand-in for the Unity engine's UnityEngine.ImageConversionModule assembly, which the plugin finds
// by reflection. The PNG is decoded for real, by StbImageSharp.
using StbImageSharp;

namespace UnityEngine
{
    public static class ImageConversion
    {
        // As the engine does, the texture takes the decoded image's size.
        public static bool LoadImage(Texture2D tex, byte[] data)
        {
            ImageResult image = ImageResult.FromMemory(data, ColorComponents.RedGreenBlueAlpha);
            tex.width = image.Width;
            tex.height = image.Height;
            return true;
        }
    }
}
