// Stands in for Unity's engine (UnityEngine): the asset types the code holds (Sprite, Texture, AudioClip, TextAsset); art is a blank placeholder.
using System.Text;

namespace UnityEngine
{
    public enum SpriteMaskInteraction { None, VisibleInsideMask, VisibleOutsideMask }

    public class Texture : Object
    {
        /// <summary>
        /// Every texture reports 2 by 2 pixels until set, whereas Unity reports the loaded image's
        /// own size.
        /// </summary>
        public virtual int width { get; set; } = 2;
        public virtual int height { get; set; } = 2;
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }
    }

    public class Sprite : Object
    {
        public Rect rect { get; internal set; } = new Rect(0, 0, 100, 100);
        public float pixelsPerUnit { get; internal set; } = 100f;
        public Bounds bounds => new Bounds(Vector3.zero, new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0));
    }

    public class AudioClip : Object
    {
        public float length { get; internal set; } = 1f;
    }

    public class TextAsset : Object
    {
        internal byte[] m_Bytes = new byte[0];
        public TextAsset() { }
        public TextAsset(string text) { m_Bytes = Encoding.UTF8.GetBytes(text ?? ""); }
        public string text
        {
            get
            {
                var b = m_Bytes;
                int start = b.Length >= 3 && b[0] == 0xEF && b[1] == 0xBB && b[2] == 0xBF ? 3 : 0;
                return Encoding.UTF8.GetString(b, start, b.Length - start);
            }
        }
        public byte[] bytes => m_Bytes;
        public override string ToString() => text;
    }
}
