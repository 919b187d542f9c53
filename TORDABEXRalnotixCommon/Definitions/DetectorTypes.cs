/*
 * Detector kinds numbered 0 to 11; Magnetic and Panic share values with MagneticContact and
 * PanicButton, so ToString on those values may return either name.
 */
namespace TORDABEX.Ralnotix.Common.Definitions
{
    public enum DetectorTypes
    {
        Volumetric = 0,
        MagneticContact = 1,
        Seismic = 2,
        GlassBreak = 3,
        PanicButton = 4,
        Fire = 5,
        Gas = 6,
        Generic = 7,
        Liquid = 8,
        P2P = 9,
        Technical = 10,
        Temperature = 11,
        // Names under which RalnotixIconManager reads the same types.
        Magnetic = MagneticContact, Panic = PanicButton,
    }
}
