/*
 * Gives the integer mean of the last size inputs, held in a circular buffer with a running sum.
 */
namespace Net.Core.DSP
{
    public class MovingAverage
    {
        int[] buffer;
        int index;
        long sum;

        public MovingAverage(int size)
        {
            buffer = new int[size];
            index = 0;
            sum = 0;
        }

        public int Input(int value)
        {
            int mean;

            sum -= buffer[index];
            sum += value;
            buffer[index] = value;
            // Slots not yet filled count as zero, so with size 4 a first input of 8 gives 2.
            mean = (int)(sum / buffer.Length); index++;
            if (index >= buffer.Length) index = 0;

            return mean;
        }
    }
}
