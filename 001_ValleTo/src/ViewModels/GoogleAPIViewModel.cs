/*
 * Asks the platform's maps service, resolved through DependencyService, for routes and place
 * searches. LoadRoute passes a found route to the page through CalculateRouteCommand.
 * GetPlacesByName keeps the raw predictions in Places and returns name and ID pairs, and
 * GetPlacesDetail fetches the details of one prediction.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using ValleTo.Interfaces;
using ValleTo.Models.Google;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;

namespace ValleTo.ViewModels
{
    /// <summary>
    /// Routes and place search of the map page (legacy Home), through the platform's
    /// IGoogleMapsApiService. A route is handed to the page's CalculateCommand, bound to
    /// CalculateRouteCommand.
    /// </summary>
    public class GoogleAPIViewModel
    {
        /// <summary>
        /// Payload handed to CalculateRouteCommand: the order it belongs to, its service type,
        /// whether it is under way, and the route points.
        /// </summary>
        public class RouteHelper
        {
            public long idOrder { get; set; }
            public int idTipoServicio { get; set; }
            public bool isInProgress { get; set; }
            public List<Position> Positions { get; set; }
        }

        /// <summary>
        /// One search result as the results list shows it.
        /// </summary>
        public class PlaceResult
        {
            public string Name { get; set; }
            public string idPlace { get; set; }
        }

        public ICommand CalculateRouteCommand { get; set; }

        public List<GooglePlaceAutoCompletePrediction> Places { get; set; } = new List<GooglePlaceAutoCompletePrediction>();

        /// <summary>
        /// Looked up again on every use.
        /// </summary>
        private IGoogleMapsApiService Service => DependencyService.Get<IGoogleMapsApiService>();

        public async Task LoadRoute(string originLatitude, string originLongitude, string destinyLatitude, string destinyLongitude, int idOrder, bool isInProgress, int idTipoServicio)
        {
            var direction = await Service.GetDireccion(originLatitude, originLongitude, destinyLatitude, destinyLongitude);
            // A null or empty route runs nothing and reports nothing to the caller.
            if (direction?.Positions != null && direction.Positions.Count > 0)
            {
                // Skipped silently when no command has been bound.
                CalculateRouteCommand?.Execute(new RouteHelper
                {
                    idOrder = idOrder,
                    idTipoServicio = idTipoServicio,
                    isInProgress = isInProgress,
                    Positions = direction.Positions
                });
            }
        }

        public async Task<List<PlaceResult>> GetPlacesByName(string text)
        {
            var result = await Service.GetPlaces(text);
            // Returns null rather than an empty list, and Places keeps the previous search.
            if (result == null)
                return null;
            Places = result.AutoCompletePlaces;
            return Places.Select(p => new PlaceResult { Name = p.Description, idPlace = p.PlaceId }).ToList();
        }

        public Task<GooglePlace> GetPlacesDetail(GooglePlaceAutoCompletePrediction place)
        {
            // Only the prediction's PlaceId is sent.
            return Service.GetPlaceDetails(place.PlaceId);
        }
    }
}
