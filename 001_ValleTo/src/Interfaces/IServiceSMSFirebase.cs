/*
 * Async contract: SendMsj takes a phone number, VerifyCode a code; both yield bool.
 */
using System.Threading.Tasks;

namespace ValleTo.Interfaces
{
    public interface IServiceSMSFirebase
    {
        Task<bool> SendMsj(string phoneNumber);
        Task<bool> VerifyCode(string code);
    }
}
