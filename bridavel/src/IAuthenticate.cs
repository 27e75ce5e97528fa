/*
 * Async sign-in and sign-out contract; each returns a bool result to the caller.
 */
using System.Threading.Tasks;

namespace bridavel {
    public interface IAuthenticate {
        Task<bool> Authenticate();
        Task<bool> logOut();
    }
}
