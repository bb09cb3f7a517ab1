// Stand-in for netDxf: the unit an image's resolution is given in (IMAGEDEF group 281).
namespace netDxf.Units
{
    public enum ImageResolutionUnits
    {
        Inches = 5
    }
}
