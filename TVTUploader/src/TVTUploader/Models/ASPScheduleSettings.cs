using System;
using System.Web;

using System.Globalization;

namespace TVTUploader.Models {
public class ASPScheduleSettings {
    public bool limitTimeSlot;
    public DateTime startDay;
    public DateTime startDayTest;
    public int ModeValidationSE;
    public int ModeShowGrille;
    public int ModeShowTimeBlockContentFL;
    public int ModeShowGrid;
    public int ModeShowGrid1;
    public int ModeGroupsInDocumentWindow;
    public int previewFullScreen;
    public int v1;
    public int v2;
    public int v3;
    public double WidthPreviewTemplate;
    public double HeightPreviewTemplate;
    public int prot;
    public int serveurMeteo;
    private CultureInfo _CurrentCulture;
    public CultureInfo CurrentCulture
    {

        get { return _CurrentCulture; }
        set { _CurrentCulture = value; }
    }
    /// <summary>
    /// Falls back to the thread's current culture when none has been set.
    /// </summary>
    public CultureInfo GetActiveCulture ()
    {
        if (_CurrentCulture == null)
            return CultureInfo.CurrentCulture ;
        return _CurrentCulture;
    }
    //
    public int MasterMode = 2;     // week mode
    public int DayNumber = 7;

    public int MaxDayNumber = 7;
    public int TimeRulerWidth = 40;
    public int DayColumnWidth = 200;
    /// <summary>
    /// 1800 seconds is 30 minutes, so 24 hours give 48 slots. At a height of 23.0 each, a full day
    /// is 1104 high.
    /// </summary>
    public int TimeSlot = 1800;      // in seconds
    public int startHour = 9;
    public double nbHours = 24.0;
    public int startHourFromOptionsP1 = 9;
    public double TimeSlotSliceHeight = 23.0;
    /// <summary>
    /// "00" pads to two digits, so hour 9 shows as "09".
    /// </summary>
    public string TimeRulerHourFormatString = "00";
    public string TimeRulerMinuteFormatString = "00";
    public int minimalHeightSchedulerElement = 46;
    public int extentedHeightSchedulerElement = 500;  // idem
    public string m_Layout = "";

    public string key = "";
    public string name = "";
    public string s1 = "";
    public string s2 = "";
    public string s3 = "";
}
}
