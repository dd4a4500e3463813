/*
 * Declares the portrait and landscape print orientations, implicitly valued 0 and 1.
 */
namespace CALRITRA.Compagnons.TAI.TravauxImpression
{
    public enum OrientationImpression
    {
        Portrait,

        Paysage
    }
}
