// Stand-in for Online Maps (Infinity Code), in the namespace its caller imports (OnlineMapsExamples):
// OnlineMaps, a map renderer that holds its centre and zoom and works out the coordinates of its
// corners in Web Mercator; it draws nothing.
using System;

namespace OnlineMapsExamples
{
    public class OnlineMaps : UnityEngine.MonoBehaviour
    {
        const int TileSize = 256;
        const double MaxLatitude = 85.0511287798;

        /// <summary>Size of the map in pixels.</summary>
        public int width = 1024;
        public int height = 1024;

        /// <summary>Centre longitude and latitude.</summary>
        public double longitude;
        public double latitude;

        /// <summary>Zoom level: the world is 256 * 2^zoom pixels wide.</summary>
        public float floatZoom = 3f;

        public void SetPosition(double lng, double lat)
        {
            longitude = WrapLongitude(lng);
            latitude = Math.Max(-MaxLatitude, Math.Min(MaxLatitude, lat));
        }

        public void SetPositionAndZoom(double lng, double lat, float zoom)
        {
            SetPosition(lng, lat);
            floatZoom = Math.Max(1f, Math.Min(20f, zoom));
        }

        public void GetPosition(out double lng, out double lat)
        {
            lng = longitude;
            lat = latitude;
        }

        /// <summary>Longitude and latitude of the map's top-left corner.</summary>
        public void GetTopLeftPosition(out double lng, out double lat)
        {
            var worldSize = TileSize * Math.Pow(2, floatZoom);
            var x = (longitude + 180) / 360 * worldSize - width / 2.0;
            var sinLat = Math.Sin(latitude * Math.PI / 180);
            var y = (0.5 - Math.Log((1 + sinLat) / (1 - sinLat)) / (4 * Math.PI)) * worldSize - height / 2.0;
            lng = WrapLongitude(x / worldSize * 360 - 180);
            var n = Math.PI - 2 * Math.PI * y / worldSize;
            lat = 180 / Math.PI * Math.Atan(Math.Sinh(n));
        }

        static double WrapLongitude(double lng)
        {
            while (lng < -180)
            {
                lng += 360;
            }
            while (lng > 180)
            {
                lng -= 360;
            }
            return lng;
        }
    }
}
