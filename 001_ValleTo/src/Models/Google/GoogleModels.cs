using System.Collections.Generic;
using Xamarin.Forms.GoogleMaps;

namespace ValleTo.Models.Google
{
    /// <summary>
    /// Places that match a searched text (IGoogleMapsApiService.GetPlaces).
    /// </summary>
    public class GooglePlaceAutoCompleteResult
    {
        public List<GooglePlaceAutoCompletePrediction> AutoCompletePlaces { get; set; } = new List<GooglePlaceAutoCompletePrediction>();
    }

    public class GooglePlaceAutoCompletePrediction
    {
        public string PlaceId { get; set; }
        public string Description { get; set; }
    }

    /// <summary>
    /// A place's position (IGoogleMapsApiService.GetPlaceDetails).
    /// </summary>
    public class GooglePlace
    {
        public string Name { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }

    /// <summary>
    /// A driving route as the points of its line (IGoogleMapsApiService.GetDireccion).
    /// </summary>
    public class GoogleDirection
    {
        public List<Position> Positions { get; set; } = new List<Position>();
    }
}
