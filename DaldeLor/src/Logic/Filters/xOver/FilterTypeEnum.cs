namespace DaldeLor.Logic.Filters.xOver
{
    // Filter type byte of the crossover frames and presets.
    public enum FilterTypeEnum
    {
        Butterworth = 1,
        Bessel = 2,
        Chebyshev = 3,
        Linkwitz = 4,
        ChebyshevTypeTag = Chebyshev,
        LinkwitzType = Linkwitz
    }
}
