/*
 * Contract for changing a PIN from its view model, or setting a new one directly.
 */
using DRATETIX.Portable.ViewModels;
using System.Threading.Tasks;

namespace DRATETIX.Portable.Services.Contracts
{
    public interface IChangePIN
    {
        Task<bool> PINChanged(ChangePINViewModel ChangePINViewModel);

        Task SetNewPin(string newPin);
    }
}
