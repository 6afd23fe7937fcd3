/*
 * Holds one point as longitude and latitude doubles, with no range check.
 */
namespace DRATETIX.Portable.Models
{
  public class GeoFenceLocation
  {
    public double Longitude { get; set; }
    public double Latitude { get; set; }
  }
}
