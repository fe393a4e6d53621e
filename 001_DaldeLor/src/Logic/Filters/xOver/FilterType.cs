namespace DaldeLor.Logic.Filters.xOver
{
    //Abstract class
    public abstract class FilterType
    {

        protected string filterName;
        protected FilterTypeEnum filterType;

        public abstract double[] getTransferFunction(Filter filter, int[] freqBuffer);
        public abstract double[] getFilterCoeffs(Filter filter, int frequency, int slope );
        public string FilterName
        {
            get { return filterName;  }
        }
        public FilterTypeEnum FilterTag
        {
            get { return filterType; }
        }


        public virtual bool allowSlope(int slope)
        {
            bool result = false;
            switch (slope)
            {
                case 0: result = true; break;
                case 6: result = true; break;
                case 12: result = true; break;
                case 18: result = true; break;
                case 24: result = true; break;
                case 30: result = true; break;
            }
            return result;
        }
    }
}
