using System;

namespace DaldeLor.Logic.Filters.xOver
{
    public class BesselType : FilterType
    {
        private static BesselType instance = null;

        public static BesselType GetInstance()
        {
            if (instance == null)
            {
                instance = new BesselType();
                instance.filterName = "Bessel";
                instance.filterType = FilterTypeEnum.Bessel;
            }
            return instance;
        }

        public override double[] getFilterCoeffs(Filter filter, int frequency, int slope)
        {
            throw new NotImplementedException();
        }

        public override double[] getTransferFunction(Filter filter, int[] freqBuffer)
        {
            throw new NotImplementedException();
        }
    }
}
