/*
 * Async contract for place autocomplete by text, place details by id, and directions between two
 * points whose coordinates are passed as strings.
 */
using System.Threading.Tasks;
using Xamarin.Forms.GoogleMaps;
using ValleTo.Models.Google;

namespace ValleTo.Interfaces
{
    public interface IGoogleMapsApiService
    {
        Task<GooglePlaceAutoCompleteResult> GetPlaces(string text);
        Task<GooglePlace> GetPlaceDetails(string placeId);
        Task<GoogleDirection> GetDireccion(string originLatitude, string originLongitude, string destinyLatitude, string destinyLongitude);
    }
}
