using Xamarin.Forms;

namespace ValleTo.Renders
{
    /// <summary>
    /// The chat's message editor; every Editor gets the borderless Android renderer.
    /// </summary>
    public class CustomEditor : Editor
    {
    }
}
