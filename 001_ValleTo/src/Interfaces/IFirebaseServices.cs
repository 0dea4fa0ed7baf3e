/*
 * Contract to read a Firebase token and store one with an int id.
 */
namespace ValleTo.Interfaces
{
    public interface IFirebaseServices
    {
        string GetToken();
        void SetToken(string tokenFirebase, int idRepartidor);
    }
}
