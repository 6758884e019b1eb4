/*
 * Reads values one after another from a SOR byte array through a single cursor, readDataIndex,
 * which each read advances by the bytes it consumes. Numeric reads copy bytes in file order into
 * BitConverter, so byte order follows the host's endianness. No read checks the cursor against
 * readDataMax, so callers must keep within it or array indexing throws.
 */
using System;

namespace OTDR_Data_Transporter.SORFileIO
{
    public class CDataReader
    {
        /// <summary>
        /// 文字列データをビッド終わるまで読むときの最大のサイズ
        /// </summary>
        private const int MAX_SIZE_OF_READ_STRING = 128;



        /// <summary>
        /// SORファイルのバイト列
        /// </summary>
        private byte[] m_sorFileByteArray;

        /// <summary>
        /// 次に読むデータのインデックス
        /// </summary>
        public int readDataIndex { get; private set; }


        /// <summary>
        /// 読むことのできる最大値
        /// </summary>
        public int readDataMax { get; }



        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="sorFileByteArray">SORファイルのバイト列</param>
        public CDataReader(byte[] sorFileByteArray)
        {
            m_sorFileByteArray = sorFileByteArray;
            readDataIndex = 0;
            // readDataMax is fixed to the array length at construction.
            readDataMax = sorFileByteArray.Length;
        }


        /// <summary>
        /// ストリング型のデータを読む
        /// </summary>
        public string readString()
        {
            string ret = "";
            // Reads up to 128 bytes and stops after a '\0', which is kept in the result. For
            // example, 'M','a','p',0 gives "Map\0" and moves the cursor by 4. With no terminator,
            // 128 characters are returned.
            for (int i = 0; i < MAX_SIZE_OF_READ_STRING; i++)
            {
                // Each byte is cast straight to a char (U+0000 to U+00FF), with no text decoding.
                char c = (char)m_sorFileByteArray[readDataIndex];
                ret += c.ToString();
                if (c == '\0')
                {
                    readDataIndex++;
                    break;
                }
                readDataIndex++;
            }
            return ret;
        }


        /// <summary>
        /// ストリング型のデータを読む
        /// </summary>
        /// <param name="length">文字列の長さ</param>
        public string readString(int length)
        {
            string ret = "";
            // Reads exactly length bytes; '\0' bytes are kept, not treated as an end.
            for (int i = 0; i < length; i++)
            {
                ret += ((char)m_sorFileByteArray[readDataIndex]).ToString();
                readDataIndex++;
            }
            return ret;
        }


        /// <summary>
        /// ショート型のデータを読む
        /// </summary>
        public short readShort()
        {
            // The array initializer evaluates left to right, so bytes are taken in file order. On
            // a little-endian host, 0x34,0x12 gives 0x1234 = 4660.
            return BitConverter.ToInt16(new byte[]{m_sorFileByteArray[readDataIndex++],
                                                   m_sorFileByteArray[readDataIndex++]}, 0);
        }

        /// <summary>
        /// unsignedショート型のデータを読む
        /// </summary>
        public ushort readUShort()
        {
            return BitConverter.ToUInt16(new byte[]{m_sorFileByteArray[readDataIndex++],
                                                   m_sorFileByteArray[readDataIndex++]}, 0);
        }


        /// <summary>
        /// integer型のデータを読む
        /// </summary>
        public int readInteger()
        {
            return BitConverter.ToInt32(new byte[]{m_sorFileByteArray[readDataIndex++],
                                                   m_sorFileByteArray[readDataIndex++],
                                                   m_sorFileByteArray[readDataIndex++],
                                                   m_sorFileByteArray[readDataIndex++]}, 0);
        }


        /// <summary>
        /// unsigned integer型のデータを読む
        /// </summary>
        public uint readUInteger()
        {
            return BitConverter.ToUInt32(new byte[]{m_sorFileByteArray[readDataIndex++],
                                                   m_sorFileByteArray[readDataIndex++],
                                                   m_sorFileByteArray[readDataIndex++],
                                                   m_sorFileByteArray[readDataIndex++]}, 0);
        }

        /// <summary>
        /// Bool型のデータを読む
        /// </summary>
        /// <returns>Bool型のデータ</returns>
        public bool readBool()
        {
            bool ret = true;
            // Consumes two bytes; any nonzero short reads as true.
            if (readShort() == 0)
            {
                ret = false;
            }
            return ret;
        }



        /// <summary>
        /// 指定されたバイト数、読んだことにする
        /// </summary>
        /// <param name="length">読み飛ばすバイト数</param>
        public void throughData(int length)
        {
            // Only moves the cursor. A negative length moves it back, and nothing checks the
            // result against readDataMax.
            readDataIndex += length;
        }
    }
}
