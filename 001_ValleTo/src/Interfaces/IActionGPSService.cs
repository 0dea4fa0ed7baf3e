/*
 * Contract to start and stop a GPS service; implementations supply the behavior.
 */
namespace ValleTo.Interfaces
{
    public interface IActionGPSService
    {
        void StarService();
        void StopService();
    }
}
