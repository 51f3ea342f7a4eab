// Stand-in for the host program's media player engine; only its text-file reader is used, which reads a subtitle file in
// its own encoding.
using System.IO;
using System.Text;

namespace GlobalPlayer
{
    public class MediaPlayerNET
    {
        public static MediaPlayerNET Instance { get; } = new MediaPlayerNET();

        /// <summary>
        /// The text of a file: a byte-order mark decides the encoding; without one the text is read as
        /// UTF-8 when it is valid UTF-8, otherwise in the system's default code page.
        /// </summary>
        public string GetFileTextWithEncoding(string filePath)
        {
            var bytes = File.ReadAllBytes(filePath);
            using (var reader = new StreamReader(new MemoryStream(bytes), new UTF8Encoding(false, true), true))
            {
                try
                {
                    return reader.ReadToEnd();
                }
                catch (DecoderFallbackException)
                {
                    return Encoding.Default.GetString(bytes);
                }
            }
        }
    }
}
