/*
 * Holds small shared helpers. One checks whether the update server is reachable, using the URL
 * from general settings or the built-in default. The others compute the integer sum of a
 * collection and the index of the largest value in an array.
 */
using System;
using System.Collections;
using System.Net;

namespace DaldeLor.Help
{
    public static class Helper
    {
        // True when the update server answers at all (any HTTP status counts).
        public static bool checkConnection()
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(DSPGeneralSettings.GetInstance().stringForKey(Constants.kUpdateServerURLKey, Constants.kUpdateServerURL));
                // Waits at most 5000 ms (5 seconds) for a response.
                request.Timeout = 5000;
                using (request.GetResponse())
                    return true;
            }
            catch (WebException e)
            {
                // A WebException that carries a response means the server replied with an error
                // status, which still counts as reachable. Timeouts and name-resolution failures
                // have no response and give false.
                return e.Response != null;
            }
            catch (Exception)
            {
                return false;
            }
        }

        // Sum of the routing weights of one output row.
        public static int summIntInArray(IEnumerable values)
        {
            int sum = 0;
            foreach (object value in values)
                sum += Convert.ToInt32(value);
            return sum;
        }

        public static int getIndexOfMaxValue(int[] values)
        {
            // Only a strictly larger value moves the index, so ties keep the first one: {3,7,7}
            // gives 1. An empty array gives 0.
            int index = 0;
            for (int i = 1; i < values.Length; i++)
            {
                if (values[i] > values[index])
                    index = i;
            }
            return index;
        }
    }
}
