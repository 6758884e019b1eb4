/*
 * Collects a fixed number of samples into one bucket and, once the bucket is exactly full, records
 * its first, largest and smallest value. Samples beyond the size are ignored. Until the bucket
 * fills, or if its size is zero, all three values stay 0.
 */
using System.Linq;
using System.Collections.Generic;

namespace OTDR_Data_Transporter.OTDRCore
{
    class CRaster
    {
        public CRaster(int rasterSize)
        {
            this.rasterSize = rasterSize;
            this.waveDatas = new List<int>();
            waveDataMax = 0;
            waveDataMin = 0;
        }

        public int rasterSize { get; set; }
        public int waveDataFirst { get; private set; }
        public int waveDataMax { get; private set; }
        public int waveDataMin { get; private set; }
        private List<int> waveDatas;

        public void AddData(int data)
        {
            if (this.waveDatas.Count < rasterSize)
            {
                this.waveDatas.Add(data);
                if (this.waveDatas.Count == rasterSize)
                {
                    this.waveDataFirst = this.waveDatas[0];
                    this.waveDataMax = this.waveDatas.Max();
                    this.waveDataMin = this.waveDatas.Min();
                }
            }
        }
    }
}
