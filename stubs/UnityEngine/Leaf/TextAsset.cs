// Stand-in for the Unity engine (UnityEngine): TextAsset.
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        private readonly string content;

        public TextAsset() : this("")
        {
        }

        public TextAsset(string text)
        {
            content = text;
        }

        public string text => content;

        /// <summary>
        /// The UTF-8 encoding of text here; Unity gives the file's raw bytes.
        /// </summary>
        public byte[] bytes => Encoding.UTF8.GetBytes(content);
    }
}
