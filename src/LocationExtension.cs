/*
 * Converts Android Location objects into LocationInfo and compares two LocationInfo values by
 * distance. Each extension returns null or a fixed answer when given null.
 */
using Android.Locations;
namespace DeliveryMobile
{
    public static class LocationExtension
    {
        public static LocationInfo GetLocationInfo(this Android.Locations.Location location)
        {
            if (location == null) return null;
            return new LocationInfo
            {
                Longitude = location.Longitude,           /// Долгота
                Latitude = location.Latitude,             /// Широта
            };
        }

        public static float? DistanceTo(this LocationInfo location, LocationInfo dest) //Расстояние до выбранной точки в метрах
        {
            if (location == null || dest == null) return null;
            // Temporary Location objects are built only to reuse Android's distance calculation;
            // the provider name has no effect on the result.
            var latlon = new Android.Locations.Location("dummyprovider");
            latlon.Longitude = location.Longitude;
            latlon.Latitude = location.Latitude;
            var destLatlon = new Android.Locations.Location("dummyprovider")
            {
                Longitude = dest.Longitude,
                Latitude = dest.Latitude
            };
            return latlon.DistanceTo(destLatlon);
        }

        public static bool IsChange(this LocationInfo location, LocationInfo location2) //Проверка изменения локации
        {
            // Both null counts as unchanged and exactly one null as changed. Otherwise only a move
            // of more than 1 metre counts; for example 0.8 m returns false and 1.5 m returns true.
            if (location == null && location2 == null) return false;
            if ((location == null && location2 != null) || (location2 == null && location != null)) return true;

            var distance = location.DistanceTo(location2);
            return distance > 1;
        }
    }
}
