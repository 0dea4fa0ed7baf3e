/*
 * Contract with a single getbattery method that returns nothing to callers.
 */
namespace ValleTo.Interfaces
{
    public interface IBattery
    {
        void getbattery();
    }
}
