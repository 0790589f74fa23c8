using System.Collections.Generic;
using System.Linq;

namespace Net.UI.View.Oscilloscope
{
    /// <summary>
    /// What SaveTo writes of a channel and LoadFrom reads back: its index, baseline, scale and
    /// samples.
    /// </summary>
    public class ChannelStorage
    {
        public int Index { get; set; }

        public int Baseline { get; set; }

        public float Scale { get; set; }

        public List<int> DataSet { get; set; } = new List<int>();

        public void Copy(Channel channel)
        {
            int[] dataArray;
            int dataLen;
            channel.GetData(out dataArray, out dataLen);

            this.Baseline = channel.Baseline;
            this.Scale = channel.Scale;
            this.DataSet = dataArray.Take(dataLen).ToList();
        }
    }

    public class ChannelStorageSet : List<ChannelStorage>
    {
    }
}
