/*
 * Holds one parsed file object and one waveform in static fields shared across the whole process,
 * so one screen can store them with the setters and another can read them back with the getters;
 * each setter replaces the previous value.
 */
using OTDR_Data_Transporter.SORFileIO;
using OTDR_Data_Transporter.OTDRCore;

namespace OTDR_Data_Transporter.Droid.Activity.Common
{
    static class CSorFileDataStore
    {
        public static CSorVer2 m_sorVer2;
        public static CWaveform m_waveform;

        public static void SetSorVer2(CSorVer2 sorVer2)
        {
            m_sorVer2 = sorVer2;
        }

        public static CSorVer2 GetSorVer2()
        {
            return m_sorVer2;
        }

        public static void SetWaveform(CWaveform waveform)
        {
            m_waveform = waveform;
        }

        public static CWaveform GetWaveform()
        {
            return m_waveform;
        }
    }
}
