using System;
using System.Collections.Generic;
using PCLStorage;
using ICSharpCode.SharpZipLib.Zip;

namespace OTDR_Data_Transporter.OTDRCore
{
    // event 정보를 저장할 구조체
    public class CEvent
    {
        // 이벤트의 marker
        public int[] eventMarkers { get; set; }

        /// <summary>
        /// Starts with six markers at zero, empty strings and zero measurements, so a new event
        /// never holds null fields.
        /// </summary>
        public CEvent()
        {
            eventMarkers = new int[6];

            rasterIndex = 0;
            eventNo = "";
            distance = 0.0;
            spliceLoss = 0.0;
            returnLoss = 0.0;
            cumulateLoss = 0.0;
            unitLoss = 0.0;
            eventType = "";
            sectionIOR = 0.0;

        }

        // rasterIndex
        public int rasterIndex { get; set; }

        // eventNo
        public String eventNo { get; set; }

        // distance
        public double distance { get; set; }

        // spliceLoss
        public double spliceLoss { get; set; }

        // returnLoss
        public double returnLoss { get; set; }

        // cumulateLoss
        public double cumulateLoss { get; set; }

        // unitLoss
        public double unitLoss { get; set; }

        // eventType
        public String eventType { get; set; }

        // sectionIORn
        public double sectionIOR { get; set; }
    }

    // event 리스트
    public class CEventList
    {
        // current event list에서 기준점(0) 인지 여부
        public Boolean isStartPoint { get; set; }

        // 기준점 인덱스 (샘플링된 입력파일의 포인트)
        public int startPointIndex { get; set; }

        // 기준점 인덱스 (화면 좌표상 인덱스)
        public int refPointIndex { get; set; }

        // 현재 설정되어 있는 이벤트 번호
        public String currentEventNo { get; set; }

        /// <summary>
        /// Defaults are no reference point, index 0, an empty event list and a reference event with
        /// zero values. The current event number starts as "E".
        /// </summary>
        public CEventList()
        {
            isStartPoint = false;

            startPointIndex = 0;

            refPointIndex = 0;

            currentEventNo = "E";

            refEvent = new CEvent();

            events = new List<CEvent>();
        }

        // 기준점 이벤트 정보
        public CEvent refEvent { get; set; }

        // 이벤트 리스트
        public List<CEvent> events { get; set; }
    }
}
