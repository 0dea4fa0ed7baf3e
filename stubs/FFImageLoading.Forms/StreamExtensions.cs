// Replaces FFImageLoading (NuGet Xamarin.FFImageLoading, not served): its Stream.ToByteArray extension, which the
// document pages (Profile.SavePDF, CreateAccount.Documents) call on the MemoryStream a PDF was saved to.
using System.IO;

namespace FFImageLoading
{
    public static class StreamExtensions
    {
        /// <summary>The whole content of the stream, from its start.</summary>
        public static byte[] ToByteArray(this Stream stream)
        {
            if (stream is MemoryStream memory)
                return memory.ToArray();
            using (var copy = new MemoryStream())
            {
                stream.Position = 0;
                stream.CopyTo(copy);
                return copy.ToArray();
            }
        }
    }
}
