/*
 * Contract with a single method that opens the app settings, implementation-defined.
 */
namespace ValleTo.Interfaces
{
    public interface IAppSettings
    {
        void OpenAppSettings();
    }
}
