/*
 * Describes one sprite: its position and size, its frame in a texture and that texture's pixel
 * size; the frame constructor copies size and coordinates from the Art2D frame.
 */
using PoEClasses;
using Xamarin.Forms;

namespace POEMate
{
    public class POEBitmap
    {
        public int ID;
        public string FileName;
        public Point Position;
        public float Height;
        public float Width;
        public Art2D TextureCoords;
        public float Scale = 0.3835f;
        public float TextureHeight = 1024;
        public float TextureWidth = 1024;
        public int TextureID;

        public POEBitmap() { 
        }

        public POEBitmap(Art2D frame, float TW, float TH) {
            Width = frame.w;
            Height = frame.h;
            TextureCoords = frame;
            TextureWidth = TW;
            TextureHeight = TH;
        }
    }
}
