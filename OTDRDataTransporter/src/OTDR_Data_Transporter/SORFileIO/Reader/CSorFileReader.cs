/*
 * Parses an in-memory SOR version 2 OTDR trace file into a CSorVer2 object by walking the bytes in
 * order with one shared CDataReader cursor. The map block at the start lists each block's id,
 * revision and size. Every later block is looked up in that map, read by the function paired with
 * it in a fixed-order table, and checked to have consumed exactly its mapped size. ReadSor reads
 * the whole file, including a proprietary special block that carries its own nested map and
 * sub-blocks, while ReadDataPoints stops after the data points and returns only the sample values.
 * A wrong id, a zero revision or a length mismatch makes the public methods return false or null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OTDR_Data_Transporter.SORFileIO.Sor;
using OTDR_Data_Transporter.SORFileIO.Sor.WelbetorSpecial;

namespace OTDR_Data_Transporter.SORFileIO.Reader
{
    /// <summary>
    /// The methods are not independent: they all advance the same m_dataReader cursor, so a reader
    /// instance only moves forward. Each public read starts from the cursor's current position, so
    /// a fresh instance is needed for each pass over the bytes.
    /// </summary>
    public class CSorFileReader
    {
        // SOR Version 2.0

        // Map Block : 01
        private const String BLOCK_ID_MAP = "Map\0";

        // General Parameters Block : 10
        private const String BLOCK_ID_GEN_PARAMS = "GenParams\0";

        // Supplier Parameters Block : 11
        private const String BLOCK_ID_SUP_PARAMS = "SupParams\0";

        // Fixed Parameters Block : 20
        private const String BLOCK_ID_FIXED_PARAMS = "FxdParams\0";

        // Key Events Block : 30
        private const String BLOCK_ID_KEY_EVENTS = "KeyEvents\0";

        // Data Points Block : 40
        private const String BLOCK_ID_DATA_POINTS = "DataPts\0";

        // Proprietary Welbetor Special Block : F0
        private const String BLOCK_ID_YKGW_SPECIAL = "WelbetorSpecial\0";

        // Checksum Block : FF
        private const String BLOCK_ID_CKSUM = "Cksum\0";

        // Welbetor Special Block

        // Welbetor Special Map Block : 01
        private const String BLOCK_ID_YS_MAP = "WelbetorSpecial\0";

        // Misc Parameters Block : 10
        private const String BLOCK_ID_MISC_PARAMS = "MiscParams\0";

        // Analysis Parameters Block : 11
        private const String BLOCK_ID_ANALYSIS_PARAMS = "AnalysisParams\0";

        // Event Parameters Block : 12
        private const String BLOCK_ID_EVENT_PARAMS = "EventParams\0";

        // Section Analysis Parameters Block : 13
        private const String BLOCK_ID_SEC_ANALYSIS_PARAMS = "SectionAnalysisParams\0";

        // Aquisition Parameters Block : 14
        private const String BLOCK_ID_ACQ_PARAMS = "AcqParams\0";

        // View Parameters Block : 15
        private const String BLOCK_ID_VIEW_PARAMS = "ViewParams\0";

        // Multi-Aquisition Parameters Block : 16
        private const String BLOCK_ID_MULTI_ACQ_PARAMS = "MultiAcqParams\0";

        // System Parameters Block : 17
        private const String BLOCK_ID_SYSTEM_PARAMS = "SystemParams\0";

        // Setup Parameters Block : 18
        private const String BLOCK_ID_SETUP_PARAMS = "SetupParams\0";

        // Distance-Adjustable Parameters Block : 19
        private const String BLOCK_ID_DIST_ADJ_PARAMS = "DistAdjParams\0";

        /// <summary>
        /// Pairs a block id with the function that parses that block's body, so that ReadSor,
        /// ReadDataPoints and the special-block reader can each drive their blocks through one
        /// ReadSorBlock loop.
        /// </summary>
        private struct ReadFunc
        {
            public String blockId;
            public ReadBlockFunc func;

            public ReadFunc(String blockId, ReadBlockFunc func)
            {
                this.blockId = blockId;
                this.func = func;
            }
        }
        /// <summary>
        /// Every block reader receives the revision from the map, so it can read the extra fields
        /// that higher revisions append to the end of a block.
        /// </summary>
        private delegate bool ReadBlockFunc(ref CSorVer2 sorVer2, String blockId, int revisionNo);
        /// <summary>
        /// The single read cursor that every method advances; RemainingBytes and the size checks in
        /// ReadSorBlock are measured against its readDataIndex.
        /// </summary>
        private CDataReader m_dataReader;
        /// <summary>
        /// The total byte count, kept separately so that bounds checks can run before large reads;
        /// it is 0 for a null array.
        /// </summary>
        private int m_dataLength;

        /// <summary>
        /// Only wraps the array; nothing is parsed until ReadSor or ReadDataPoints is called.
        /// </summary>
        public CSorFileReader(byte[] sorFileByteArray)
        {
            m_dataReader = new CDataReader(sorFileByteArray);
            m_dataLength = sorFileByteArray != null ? sorFileByteArray.Length : 0;
        }

        /// <summary>
        /// Gives the unread byte count used to reject counts and sizes that would run past the end,
        /// e.g. a length of 5000 with readDataIndex 4200 leaves 800.
        /// </summary>
        private int RemainingBytes()
        {
            return m_dataLength - m_dataReader.readDataIndex;
        }

        /// <summary>
        /// Reads the map and then only the blocks up to and including the data points, without
        /// requiring the special block, so it also works on plain SOR files that lack it.
        /// </summary>
        public List<int> ReadDataPoints()
        {
            CSorVer2 sorVer2 = new CSorVer2();

            // The map must come first, because every block after it is sized and versioned through
            // the map entries read here.
            if (!ReadMapBlockHeader(ref sorVer2)) return null;

            if (!ReadMapBlock(ref sorVer2)) return null;

            // Reading is strictly sequential, so the blocks must lie in the file in this order.
            // Any other listed block sitting between them makes the next id check fail.
            ReadFunc[] readFuncs = {
                new ReadFunc(BLOCK_ID_GEN_PARAMS, ReadGenParamsBlock),
                new ReadFunc(BLOCK_ID_SUP_PARAMS, ReadSupParamsBlock),
                new ReadFunc(BLOCK_ID_FIXED_PARAMS, ReadFixedParamsBlock),
                new ReadFunc(BLOCK_ID_KEY_EVENTS, ReadKeyEventsBlock),
                new ReadFunc(BLOCK_ID_DATA_POINTS, ReadDataPointsBlock)
            };

            foreach (ReadFunc rf in readFuncs)
            {
                if (!ReadSorBlock(ref sorVer2, rf.blockId, rf.func)) return null;
            }

            // Returns the raw unscaled sample values exactly as read; the scale factor stays in
            // the CSorVer2 object, which this method does not return.
            return sorVer2.dataPointsBlock.dataForScaleFactor;
        }

        /// <summary>
        /// Fills the caller's sorVer2 in place and returns false at the first failed step, so on
        /// failure the object may already hold partly read blocks.
        /// </summary>
        public bool ReadSor(ref CSorVer2 sorVer2)
        {

            // read map block
            if (!ReadMapBlockHeader(ref sorVer2)) return false;

            if (!ReadMapBlock(ref sorVer2)) return false;

            // A file whose map does not list the special block is rejected outright, even if the
            // standard blocks would parse.
            if (!sorVer2.mapBlock.Any(block => block.blockId == BLOCK_ID_YKGW_SPECIAL)) return false;

            // read sor blocks
            ReadFunc[] readFuncs = {
                new ReadFunc(BLOCK_ID_GEN_PARAMS, ReadGenParamsBlock),
                new ReadFunc(BLOCK_ID_SUP_PARAMS, ReadSupParamsBlock),
                new ReadFunc(BLOCK_ID_FIXED_PARAMS, ReadFixedParamsBlock),
                new ReadFunc(BLOCK_ID_KEY_EVENTS, ReadKeyEventsBlock),
                new ReadFunc(BLOCK_ID_DATA_POINTS, ReadDataPointsBlock),
                new ReadFunc(BLOCK_ID_YKGW_SPECIAL, ReadWelbetorSpecialBlock),
                new ReadFunc(BLOCK_ID_CKSUM, ReadCheckSumBlock)
            };

            // Stops at the first block that fails, so later blocks are never read; a block missing
            // from the map passes as success with nothing read.
            foreach (ReadFunc rf in readFuncs)
            {
                if (!ReadSorBlock(ref sorVer2, rf.blockId, rf.func)) return false;
            }


            return true;
        }

        /// <summary>
        /// Runs one block: it looks up the size and revision, reads and matches the id, calls func,
        /// and then requires that exactly blockSize bytes were consumed since the start index saved
        /// here. For example, with a mapped size of 120 and a start index of 300, the cursor must
        /// end at 420.
        /// </summary>
        private bool ReadSorBlock(ref CSorVer2 sorVer2, String blockId, ReadBlockFunc func)
        {
            int readDataIndex = m_dataReader.readDataIndex;
            int blockSize = GetBlockSize(sorVer2, blockId);

            // A size of 0 means the id is not in either map (or is listed with size 0), so the
            // block is treated as absent and nothing is read.
            if (blockSize == 0) return true;

            int revisionNo = GetRevisionNumber(sorVer2, blockId);
            // 0 is also the not-found value of GetRevisionNumber, so a listed block with revision
            // 0 is rejected.
            if (revisionNo == 0) return false;

            // The ids compared here end in \0, so a match requires the id read back with its
            // terminator; this also moves the cursor past the id before func runs.
            if (m_dataReader.readString() != blockId) return false;

            if (!func(ref sorVer2, blockId, revisionNo)) return false;

            // Catches any parser that reads too few or too many bytes for the block, which would
            // leave the cursor misaligned for the next block.
            if (blockSize != m_dataReader.readDataIndex - readDataIndex) return false;

            return true;
        }

        /// <summary>
        /// Validates the leading "Map\0" id and stores the header. numberOfBlocks from this header
        /// controls how many map entries ReadMapBlock reads and how far the lookups search.
        /// </summary>
        private bool ReadMapBlockHeader(ref CSorVer2 sorVer2)
        {
            String blockId = m_dataReader.readString();
            if (blockId != BLOCK_ID_MAP) return false;
            sorVer2.mapBlockHeader.mapBlockId = blockId;

            sorVer2.mapBlockHeader.revisionNumber = m_dataReader.readUShort();

            sorVer2.mapBlockHeader.mapBlockSize = m_dataReader.readInteger();

            sorVer2.mapBlockHeader.numberOfBlocks = m_dataReader.readShort();

            return true;
        }

        /// <summary>
        /// Reads one entry per listed block except the map itself, which numberOfBlocks also
        /// counts. For example, numberOfBlocks 8 gives 7 entries, indexed 0 to 6.
        /// </summary>
        private bool ReadMapBlock(ref CSorVer2 sorVer2)
        {
            short numberOfBlocks = sorVer2.mapBlockHeader.numberOfBlocks;
            for (int i = 0; i < numberOfBlocks - 1; i++)
            {
                CMapBlock mapBlock = new CMapBlock();

                mapBlock.blockId = m_dataReader.readString();
                mapBlock.revisionNumber = m_dataReader.readUShort();
                mapBlock.blockSize = m_dataReader.readInteger();

                sorVer2.mapBlock.Add(mapBlock);
            }

            return true;
        }

        /// <summary>
        /// Field order here must match the file layout exactly, since each read consumes bytes in
        /// sequence; the revision is not consulted.
        /// </summary>
        private bool ReadGenParamsBlock(ref CSorVer2 sorVer2, String blockId, int revisionNo)
        {
            sorVer2.genParamsBlock.genParamsBlockId = blockId;

            // Language code and current data flag use the fixed-count readString(2), while the
            // other text fields use the parameterless readString.
            sorVer2.genParamsBlock.languageCode = m_dataReader.readString(2);

            sorVer2.genParamsBlock.cableId = m_dataReader.readString();

            sorVer2.genParamsBlock.fiberId = m_dataReader.readString();

            sorVer2.genParamsBlock.fiberType = m_dataReader.readShort();

            sorVer2.genParamsBlock.nominalWavelength = m_dataReader.readShort();

            sorVer2.genParamsBlock.originatingLocation = m_dataReader.readString();

            sorVer2.genParamsBlock.terminatingLocation = m_dataReader.readString();

            sorVer2.genParamsBlock.cableCode = m_dataReader.readString();

            sorVer2.genParamsBlock.currentDataFlag = m_dataReader.readString(2);

            sorVer2.genParamsBlock.userOffset = m_dataReader.readInteger();

            sorVer2.genParamsBlock.userOffsetDistance = m_dataReader.readInteger();

            sorVer2.genParamsBlock.operatorName = m_dataReader.readString();

            sorVer2.genParamsBlock.comment = m_dataReader.readString();

            return true;
        }

        /// <summary>
        /// This block's content is not needed, so its bytes are skipped by size.
        /// </summary>
        private bool ReadSupParamsBlock(ref CSorVer2 sorVer2, String blockId, int revisionNo)
        {
            return SkipBlockData(ref sorVer2, blockId, revisionNo);
        }

        /// <summary>
        /// Reads a fixed sequence with no revision branches, ending with four window coordinates;
        /// the signed and unsigned read widths must match the file or the size check in
        /// ReadSorBlock fails.
        /// </summary>
        private bool ReadFixedParamsBlock(ref CSorVer2 sorVer2, String blockId, int revisionNo)
        {
            sorVer2.fixedParamsBlock.fixedParametersBlockId = blockId;

            sorVer2.fixedParamsBlock.dateTimeStamp = m_dataReader.readUInteger();

            sorVer2.fixedParamsBlock.unitsOfDistance = m_dataReader.readString(2);

            sorVer2.fixedParamsBlock.actualWavelength = m_dataReader.readShort();

            sorVer2.fixedParamsBlock.acquisitionOffset = m_dataReader.readInteger();

            sorVer2.fixedParamsBlock.acquisitionOffsetDistance = m_dataReader.readInteger();

            sorVer2.fixedParamsBlock.totalNumberOfPulseWidthsUsed = m_dataReader.readShort();

            sorVer2.fixedParamsBlock.pulseWidth = m_dataReader.readShort();

            sorVer2.fixedParamsBlock.dataSpacing = m_dataReader.readInteger();

            sorVer2.fixedParamsBlock.numberOfDataPointsForEachPulseWidth = m_dataReader.readInteger();

            sorVer2.fixedParamsBlock.groupIndex = m_dataReader.readInteger();

            sorVer2.fixedParamsBlock.backScatterCoefficient = m_dataReader.readShort();

            sorVer2.fixedParamsBlock.numberOfAverages = m_dataReader.readInteger();

            sorVer2.fixedParamsBlock.averagingTime = m_dataReader.readUShort();

            sorVer2.fixedParamsBlock.acquisitionRange = m_dataReader.readInteger();

            sorVer2.fixedParamsBlock.acquisitionRangeDistance = m_dataReader.readInteger();

            sorVer2.fixedParamsBlock.frontPanelOffset = m_dataReader.readInteger();

            sorVer2.fixedParamsBlock.noiseFloorLevel = m_dataReader.readUShort();

            sorVer2.fixedParamsBlock.noiseFloorScaleFactor = m_dataReader.readShort();

            sorVer2.fixedParamsBlock.powerOffsetFirstPoint = m_dataReader.readUShort();

            sorVer2.fixedParamsBlock.lossThreshold = m_dataReader.readUShort();

            sorVer2.fixedParamsBlock.reflectanceThreshold = m_dataReader.readUShort();

            sorVer2.fixedParamsBlock.endOfFiberThreshold = m_dataReader.readUShort();

            sorVer2.fixedParamsBlock.traceType = m_dataReader.readString(2);

            // Always four integers, the window coordinate values.
            for (int i = 0; i < 4; i++)
            {
                sorVer2.fixedParamsBlock.windowCoordinates.Add(m_dataReader.readInteger());
            }

            return true;
        }

        /// <summary>
        /// The event count read first drives the loop; a count of 0 or less reads no events but
        /// still reads the footer.
        /// </summary>
        private bool ReadKeyEventsBlock(ref CSorVer2 sorVer2, String blockId, int revisionNo)
        {
            sorVer2.keyEventBlockHeader.keyEventBlockId = blockId;

            // Stored as a short, so a negative value makes the loop below run zero times rather
            // than throw.
            short numberOfKeyEvents = m_dataReader.readShort();

            sorVer2.keyEventBlockHeader.numberOfKeyEvents = numberOfKeyEvents;

            for (int i = 0; i < numberOfKeyEvents; i++)
            {
                CKeyEventBlock keyEventBlock = new CKeyEventBlock();

                keyEventBlock.eventNumber = m_dataReader.readShort();
                keyEventBlock.eventPropagationTime = m_dataReader.readInteger();
                keyEventBlock.attenuationCoefficientLeadInFiber = m_dataReader.readShort();
                keyEventBlock.eventLoss = m_dataReader.readShort();
                keyEventBlock.eventReflectance = m_dataReader.readInteger();
                keyEventBlock.eventCode = m_dataReader.readString(6);
                keyEventBlock.lossMeasurementTechnique = m_dataReader.readString(2);
                // Each event carries five marker locations, read after its 6-character event code
                // and 2-character technique and before its comment string.
                for (int j = 0; j < 5; j++)
                {
                    keyEventBlock.markerLocations.Add(m_dataReader.readInteger());
                }
                keyEventBlock.comment = m_dataReader.readString();

                sorVer2.keyEventBlock.Add(keyEventBlock);
            }

            // Footer after all events: end-to-end loss, two marker positions, optical return loss
            // as an unsigned short, then two more marker positions.
            sorVer2.keyEventBlockFooter.endToEndLoss = m_dataReader.readInteger();

            for (int i = 0; i < 2; i++)
            {
                sorVer2.keyEventBlockFooter.endToEndMarkerPositions.Add(m_dataReader.readInteger());
            }

            sorVer2.keyEventBlockFooter.opticalReturnLoss = m_dataReader.readUShort();

            for (int i = 0; i < 2; i++)
            {
                sorVer2.keyEventBlockFooter.opticalReturnLossMarkerPositions.Add(m_dataReader.readInteger());
            }

            return true;
        }

        /// <summary>
        /// Reads the header and then numOfDataPoints unsigned 16-bit samples into
        /// dataForScaleFactor, using the single scaleFactor read here.
        /// </summary>
        private bool ReadDataPointsBlock(ref CSorVer2 sorVer2, String blockId, int revisionNo)
        {
            sorVer2.dataPointsBlock.dataPointBlodkId = blockId;

            int numOfDataPoints = m_dataReader.readInteger();
            sorVer2.dataPointsBlock.numOfDataPoints = numOfDataPoints;
            sorVer2.dataPointsBlock.totalNumberScaleFactorsUsed = m_dataReader.readShort();
            sorVer2.dataPointsBlock.totalDataPointsUsingScaleFactor = m_dataReader.readInteger();
            sorVer2.dataPointsBlock.scaleFactor = m_dataReader.readShort();

            // Each sample takes 2 bytes, so 15000 points need 30000 unread bytes. The long cast
            // keeps the multiplication from overflowing int for huge counts, and a negative count
            // is refused before it reaches the loop.
            if (numOfDataPoints < 0 || (long)numOfDataPoints * 2 > RemainingBytes()) return false;

            for (int i = 0; i < numOfDataPoints; i++)
            {
                sorVer2.dataPointsBlock.dataForScaleFactor.Add(m_dataReader.readUShort());
            }

            return true;
        }


        /// <summary>
        /// Runs inside ReadSorBlock, after the special block's id has been read. The nested
        /// sub-block reads all advance the same cursor, so the outer size check covers the whole
        /// special block, including its own map.
        /// </summary>
        private bool ReadWelbetorSpecialBlock(ref CSorVer2 sorVer2, String blockId, int revisionNo)
        {
            // welbetor special map block
            if (!ReadYSMapBlockHeader(ref sorVer2)) return false;

            // The nested map entries must be loaded before the sub-block loop, because
            // GetBlockSize and GetRevisionNumber fall back to them for ids absent from the main
            // map.
            if (!ReadYSMapBlock(ref sorVer2)) return false;

            // Sub-blocks follow the same rules as the main table: they are read in this order,
            // absent ones are skipped, and each must consume exactly its nested-map size.
            ReadFunc[] readFuncs = {
                new ReadFunc(BLOCK_ID_MISC_PARAMS, ReadYSMiscParamsBlock),
                new ReadFunc(BLOCK_ID_ANALYSIS_PARAMS, ReadYSAnalysisParamsBlock),
                new ReadFunc(BLOCK_ID_EVENT_PARAMS, ReadYSEventParamsBlock),
                new ReadFunc(BLOCK_ID_SEC_ANALYSIS_PARAMS, ReadYSSectionAnalysisParamsBlock),
                new ReadFunc(BLOCK_ID_ACQ_PARAMS, ReadYSAcqParamsBlock),
                new ReadFunc(BLOCK_ID_VIEW_PARAMS, ReadYSViewParamsBlock),
                new ReadFunc(BLOCK_ID_MULTI_ACQ_PARAMS, ReadYSMultiAcqParamsBlock),
                new ReadFunc(BLOCK_ID_SYSTEM_PARAMS, ReadYSSystemParamsBlock),
                new ReadFunc(BLOCK_ID_SETUP_PARAMS, ReadYSSetupParamsBlock),
                new ReadFunc(BLOCK_ID_DIST_ADJ_PARAMS, ReadYSDistAdjParamsBlock)
            };

            foreach (ReadFunc rf in readFuncs)
            {
                if (!ReadSorBlock(ref sorVer2, rf.blockId, rf.func)) return false;
            }

            return true;
        }

        /// <summary>
        /// The checksum is not verified; its bytes are skipped so the cursor reaches the end of the
        /// data.
        /// </summary>
        private bool ReadCheckSumBlock(ref CSorVer2 sorVer2, String blockId, int revisionNo)
        {
            // checksum block doesn't require any process
            return SkipBlockData(ref sorVer2, blockId, revisionNo);
        }

        /// <summary>
        /// The special block's id was already read by ReadSorBlock, so this header starts directly
        /// at the revision number, and the id field is set from the constant.
        /// </summary>
        private bool ReadYSMapBlockHeader(ref CSorVer2 sorVer2)
        {
            // The revision here is read with readShort, while the main map header uses readUShort.
            sorVer2.YSMapBlockHeader.mapBlockId = BLOCK_ID_YKGW_SPECIAL;

            sorVer2.YSMapBlockHeader.revisionNumber = m_dataReader.readShort();

            sorVer2.YSMapBlockHeader.mapBlockSize = m_dataReader.readInteger();

            sorVer2.YSMapBlockHeader.numberOfBlocks = m_dataReader.readShort();

            return true;
        }

        /// <summary>
        /// Mirrors ReadMapBlock: it reads numberOfBlocks minus one entries, because the count
        /// includes the nested map itself.
        /// </summary>
        private bool ReadYSMapBlock(ref CSorVer2 sorVer2)
        {
            short numberOfBlocks = sorVer2.YSMapBlockHeader.numberOfBlocks;
            for (int i = 0; i < numberOfBlocks - 1; i++)
            {
                CYSMapBlock ysMapBlock = new CYSMapBlock();

                ysMapBlock.blockId = m_dataReader.readString();
                ysMapBlock.revisionNumber = m_dataReader.readShort();
                ysMapBlock.blockSize = m_dataReader.readInteger();

                sorVer2.YSMapBlock.Add(ysMapBlock);
            }

            return true;
        }

        private bool ReadYSMiscParamsBlock(ref CSorVer2 sorVer2, String blockId, int revisionNo)
        {
            return SkipBlockData(ref sorVer2, blockId, revisionNo);
        }

        /// <summary>
        /// Later fields depend on earlier flags and on the revision, so the number of bytes read
        /// varies. ReadSorBlock then checks the total against the mapped size.
        /// </summary>
        private bool ReadYSAnalysisParamsBlock(ref CSorVer2 sorVer2, String blockId, int revisionNo)
        {
            sorVer2.YSAnalysisParamsBlock.blockId = blockId;

            sorVer2.YSAnalysisParamsBlock.backscatterCoefficient = m_dataReader.readUShort();

            sorVer2.YSAnalysisParamsBlock.waveformSaturationLevel = m_dataReader.readUInteger();

            sorVer2.YSAnalysisParamsBlock.noisePeekDecibel = m_dataReader.readUInteger();

            sorVer2.YSAnalysisParamsBlock.reflectanceThreshold = m_dataReader.readUInteger();

            sorVer2.YSAnalysisParamsBlock.faultEventDetectionState = m_dataReader.readUShort();

            sorVer2.YSAnalysisParamsBlock.faultEventSpliceLossThreshold = m_dataReader.readUInteger();

            sorVer2.YSAnalysisParamsBlock.faultEventReturnLossThreshold = m_dataReader.readUInteger();

            sorVer2.YSAnalysisParamsBlock.firstPointState = m_dataReader.readString();

            sorVer2.YSAnalysisParamsBlock.startingPointIndex = m_dataReader.readInteger();


            // cursor
            Boolean isCursorOn = m_dataReader.readBool();
            sorVer2.YSAnalysisParamsBlock.isCursorOn = isCursorOn;
            // The cursor index is present in the file only when the flag is set; otherwise
            // cursorIndex keeps whatever value the object already had.
            if (isCursorOn)
            {
                sorVer2.YSAnalysisParamsBlock.cursorIndex = m_dataReader.readInteger();
            }


            sorVer2.YSAnalysisParamsBlock.freeMarkerLossMeasurementTechnique = m_dataReader.readString();


            Boolean isFreeMarkerOn = m_dataReader.readBool();
            sorVer2.YSAnalysisParamsBlock.isFreeMarkerOn = isFreeMarkerOn;
            // Six marker indexes are written by position, so freeMarkerIndexes must already have
            // at least six slots.
            if (isFreeMarkerOn)
            {
                for (int i = 0; i < 6; i++)
                {
                    sorVer2.YSAnalysisParamsBlock.freeMarkerIndexes[i] = m_dataReader.readInteger();
                }
            }


            sorVer2.YSAnalysisParamsBlock.eventListLossMeasurementTechnique = m_dataReader.readString();


            // Revision checks are cumulative, so revision 103 reads the 101, 102 and 103 fields in
            // that order. Revision 100 reads none of them and leaves isSplitterInfoOn unchanged.
            if (revisionNo >= 101)
            {
                sorVer2.YSAnalysisParamsBlock.isSplitterInfoOn = true;

                sorVer2.YSAnalysisParamsBlock.splitterThreshold = m_dataReader.readUInteger();

                sorVer2.YSAnalysisParamsBlock.isSplitterSearchOn = m_dataReader.readBool();
            }


            if (revisionNo >= 102)
            {
                sorVer2.YSAnalysisParamsBlock.faultEventSplitterLossThreshold = m_dataReader.readUInteger();
            }


            if (revisionNo >= 103)
            {
                sorVer2.YSAnalysisParamsBlock.faultEventUnitLossThreshold = m_dataReader.readUInteger();

                sorVer2.YSAnalysisParamsBlock.faultEventTotalLossThreshold = m_dataReader.readUInteger();
            }


            if (revisionNo >= 104)
            {
                sorVer2.YSAnalysisParamsBlock.faultEventConnectorLossThreshold = m_dataReader.readUInteger();
            }

            return true;
        }

        /// <summary>
        /// Reads numberOfEvents pairs of refraction index and total loss, interleaved. From
        /// revision 101 on, a separate run of numberOfEvents event codes follows all the pairs.
        /// </summary>
        private bool ReadYSEventParamsBlock(ref CSorVer2 sorVer2, String blockId, int revisionNo)
        {
            sorVer2.YSEventParamsBlock.blockId = blockId;

            short numberOfEvents = m_dataReader.readShort();
            sorVer2.YSEventParamsBlock.numberOfEvents = numberOfEvents;

            for (int i = 0; i < numberOfEvents; i++)
            {
                sorVer2.YSEventParamsBlock.indexOfRefractions.Add(m_dataReader.readInteger());

                sorVer2.YSEventParamsBlock.totalLosses.Add(m_dataReader.readInteger());
            }

            // Reuses the same count, so the codes list lines up one-to-one with the pairs read
            // above.
            if (revisionNo >= 101)
            {
                sorVer2.YSEventParamsBlock.isEventCodeInfoOn = true;

                for (int i = 0; i < numberOfEvents; i++)
                {
                    sorVer2.YSEventParamsBlock.eventCodes.Add(m_dataReader.readInteger());
                }
            }

            return true;
        }

        private bool ReadYSSectionAnalysisParamsBlock(ref CSorVer2 sorVer2, String blockId, int revisionNo)
        {
            return SkipBlockData(ref sorVer2, blockId, revisionNo);
        }

        /// <summary>
        /// Reads fixed acquisition settings, then one averaging field picked by type, then blocks
        /// of extra fields added by each revision from 101 to 104.
        /// </summary>
        private bool ReadYSAcqParamsBlock(ref CSorVer2 sorVer2, String blockId, int revisionNo)
        {
            sorVer2.YSAcqParamsBlock.blockId = blockId;

            sorVer2.YSAcqParamsBlock.acquisitionMode = m_dataReader.readString();
            sorVer2.YSAcqParamsBlock.averageMethod = m_dataReader.readString();
            sorVer2.YSAcqParamsBlock.isAutoRangeOn = m_dataReader.readBool();
            sorVer2.YSAcqParamsBlock.isAutoPulseWidthOn = m_dataReader.readBool();
            sorVer2.YSAcqParamsBlock.samplingIntervalMode = m_dataReader.readString();
            sorVer2.YSAcqParamsBlock.isAutoAttenuationOn = m_dataReader.readBool();
            sorVer2.YSAcqParamsBlock.attenuation = m_dataReader.readInteger();
            sorVer2.YSAcqParamsBlock.isPlugCheckOn = m_dataReader.readBool();
            sorVer2.YSAcqParamsBlock.isAutoSearchOn = m_dataReader.readBool();

            
            // average type
            String typeOfAverages = m_dataReader.readString();
            sorVer2.YSAcqParamsBlock.typeOfAverages = typeOfAverages;
            // Only one of the two strings is present in the file: the index when the type is
            // exactly "Index", and the averaging time for any other value.
            if (typeOfAverages == "Index")
            {
                sorVer2.YSAcqParamsBlock.indexOfAverages = m_dataReader.readString();
            }
            else
            {
                sorVer2.YSAcqParamsBlock.averagingTime = m_dataReader.readString();
            }
            sorVer2.YSAcqParamsBlock.isFiberInUseAlarmOn = m_dataReader.readBool();


            // Each revision level sets its info flags to true only when its fields are read, so
            // the flags show which optional values were actually loaded.
            if (revisionNo >= 101)
            {
                sorVer2.YSAcqParamsBlock.isTemperatureInfoOn = true;

                sorVer2.YSAcqParamsBlock.measureBoardTemperature = m_dataReader.readShort();

                sorVer2.YSAcqParamsBlock.platformBoardTemperature = m_dataReader.readShort();


                sorVer2.YSAcqParamsBlock.isNoiseWidthInfoOn = true;

                sorVer2.YSAcqParamsBlock.noiseWidth = m_dataReader.readInteger();
            }


            if (revisionNo >= 102)
            {
                sorVer2.YSAcqParamsBlock.isPonModeInfoOn = true;
                
                sorVer2.YSAcqParamsBlock.ponMode = m_dataReader.readUShort();


                sorVer2.YSAcqParamsBlock.isLightPowerLevelModeInfoOn = true;

                sorVer2.YSAcqParamsBlock.lightPowerLevel = m_dataReader.readUShort();
            }

            
            if (revisionNo >= 103)
            {
                sorVer2.YSAcqParamsBlock.isNoiseStartPointInfoOn = true;

                sorVer2.YSAcqParamsBlock.noiseStartPoint = m_dataReader.readInteger();
            }

            
            if (revisionNo >= 104)
            {
                sorVer2.YSAcqParamsBlock.isDivisionInfoOn = true;

                // A length-prefixed list: for example, a count of 3 is followed by three unsigned
                // 16-bit decibel values.
                ushort numberOfDivition = m_dataReader.readUShort();
                sorVer2.YSAcqParamsBlock.numberOfDivition = numberOfDivition;
                for (int i = 0; i < numberOfDivition; i++)
                {
                    sorVer2.YSAcqParamsBlock.divisionDecibels.Add(m_dataReader.readUShort());
                }
            }

            return true;
        }

        private bool ReadYSViewParamsBlock(ref CSorVer2 sorVer2, String blockId, int revisionNo)
        {
            return SkipBlockData(ref sorVer2, blockId, revisionNo);
        }

        private bool ReadYSMultiAcqParamsBlock(ref CSorVer2 sorVer2, String blockId, int revisionNo)
        {
            return SkipBlockData(ref sorVer2, blockId, revisionNo);
        }

        private bool ReadYSSystemParamsBlock(ref CSorVer2 sorVer2, String blockId, int revisionNo)
        {
            return SkipBlockData(ref sorVer2, blockId, revisionNo);
        }

        private bool ReadYSSetupParamsBlock(ref CSorVer2 sorVer2, String blockId, int revisionNo)
        {
            return SkipBlockData(ref sorVer2, blockId, revisionNo);
        }

        private bool ReadYSDistAdjParamsBlock(ref CSorVer2 sorVer2, String blockId, int revisionNo)
        {
            return SkipBlockData(ref sorVer2, blockId, revisionNo);
        }

        /// <summary>
        /// The id has already been consumed by ReadSorBlock, so only the rest of the block is
        /// skipped; revisionNo is not used.
        /// </summary>
        private bool SkipBlockData(ref CSorVer2 sorVer2, String blockId, int revisionNo)
        {
            int blockSize = GetBlockSize(sorVer2, blockId);

            // The \0-terminated constant's length equals the bytes of the id already read,
            // assuming one byte per character. For example, "SupParams\0" is 10 characters, so a
            // 100-byte block skips 90.
            int skipLength = blockSize - blockId.Length;
            // Rejects a size smaller than the id or one that runs past the end of the data before
            // the cursor moves.
            if (skipLength < 0 || skipLength > RemainingBytes()) return false;

            m_dataReader.throughData(skipLength);

            return true;
        }

        /// <summary>
        /// Looks in the main map first and falls back to the nested map. A result of 0 means not
        /// found, and ReadSorBlock treats that as an absent block.
        /// </summary>
        private int GetBlockSize(CSorVer2 sorVer2, String blockId)
        {
            int blockSize = 0;

            short numberOfBlocks = sorVer2.mapBlockHeader.numberOfBlocks;
            for (int i = 0; i < numberOfBlocks - 1; i++)
            {
                if (sorVer2.mapBlock[i].blockId == blockId)
                {
                    blockSize = sorVer2.mapBlock[i].blockSize;
                    break;
                }
            }

            // The main map wins when an id appears in both maps; the nested map is searched only
            // if the main search found nothing or a zero size.
            if (blockSize == 0)
            {
                numberOfBlocks = sorVer2.YSMapBlockHeader.numberOfBlocks;
                for (int i = 0; i < numberOfBlocks - 1; i++)
                {
                    if (sorVer2.YSMapBlock[i].blockId == blockId)
                    {
                        blockSize = sorVer2.YSMapBlock[i].blockSize;
                        break;
                    }
                }
            }
            
            return blockSize;
        }

        /// <summary>
        /// Uses the same two-map search as GetBlockSize, so a block's size and revision always come
        /// from the same map entry when that id is listed once.
        /// </summary>
        private int GetRevisionNumber(CSorVer2 sorVer2, String blockId)
        {
            int revisionNo = 0;

            short numberOfBlocks = sorVer2.mapBlockHeader.numberOfBlocks;
            for (int i = 0; i < numberOfBlocks - 1; i++)
            {
                if (sorVer2.mapBlock[i].blockId == blockId)
                {
                    revisionNo = sorVer2.mapBlock[i].revisionNumber;
                    break;
                }
            }

            // Ids found only in the nested map take their revision from it, which is how the
            // special sub-blocks get the revision used in their version checks.
            if (revisionNo == 0)
            {
                numberOfBlocks = sorVer2.YSMapBlockHeader.numberOfBlocks;
                for (int i = 0; i < numberOfBlocks - 1; i++)
                {
                    if (sorVer2.YSMapBlock[i].blockId == blockId)
                    {
                        revisionNo = sorVer2.YSMapBlock[i].revisionNumber;
                        break;
                    }
                }
            }

            return revisionNo;
        }
    }
}
