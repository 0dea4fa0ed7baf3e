using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using ValleTo.Clases;
using ValleTo.Controllers;
using static ValleTo.Models.Documents;

namespace ValleTo.ViewModels
{
    /// <summary>
    /// Backs the sign-up screen: Docs is the list of documents the chosen vehicle needs.
    /// </summary>
    public class CreateAccountViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Every document type the server asks for at sign-up, kept once loaded.
        /// </summary>
        List<TipoDocumentoInfo> documentos = new List<TipoDocumentoInfo>();
        int idVehiculo;

        List<TipoDocumentoInfo> docs { get; set; }
        public List<TipoDocumentoInfo> Docs { set { docs = value; OnPropertyChange(nameof(Docs)); } get => docs; }

        /// <summary>
        /// Loads the required document types and returns those of the vehicle last asked for.
        /// </summary>
        public async Task<List<TipoDocumentoInfo>> GetDocumentos()
        {
            var transaction = await ApiCalls.GetDocumentsToSignup();
            if (transaction.IsSuccess() && transaction.Result.Result != null)
            {
                documentos = transaction.Result.Result;
            }
            return GetDocumentsByVehicle(idVehiculo);
        }

        /// <summary>
        /// The document types the given vehicle type needs, from the list already loaded.
        /// </summary>
        public List<TipoDocumentoInfo> GetDocumentsByVehicle(int idVehiculo)
        {
            this.idVehiculo = idVehiculo;
            return documentos.Where(d => d.TipoDocumentoVehiculos != null && d.TipoDocumentoVehiculos.Any(v => v.id_TipoVehiculo == idVehiculo)).ToList();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChange([CallerMemberName] string property = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }
    }
}
