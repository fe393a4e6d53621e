using System;

namespace DaldeLor.Logic.Filters.xOver
{
    public class ButterworthType : FilterType
    {
        private static ButterworthType instance = null;

        public static ButterworthType GetInstance()
        {
            if (instance == null)
            {
                instance = new ButterworthType();
                instance.filterName = "Butterworth";
                instance.filterType = FilterTypeEnum.Butterworth;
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
