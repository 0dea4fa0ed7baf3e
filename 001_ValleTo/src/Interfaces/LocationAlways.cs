/*
 * Interface with one async estatus method that yields a bool result.
 */
using System.Threading.Tasks;

namespace ValleTo.Interfaces
{
    public interface LocationAlways
    {
        Task<bool> estatus();
    }
}
