namespace Proxy.Common.Enums
{
    /// <summary>Columns of a list export: the shown ones (New) or every column (the other names of the detailed choice).</summary>
    public enum ExportMode
    {
        New = 0,
        All = 1,
        Full = All,
        Detailed = All,
        ExportAdvanced = All
    }

    /// <summary>File type of a list export.</summary>
    public enum ExportTo
    {
        ExcelXSSF = 0,
        CSV = 1
    }
}

namespace Proxy.Common.Enums
{
    /// <summary>Rows of a report export: the page shown or every row of the search.</summary>
    public enum ExportDataScope
    {
        ExportCurrent = 0,
        ExportAll = 1
    }

    /// <summary>Rows of a list export as the export popup offers them.</summary>
    public enum ExportPage
    {
        FirstPage = 0,
        AllPages = 1
    }

    /// <summary>What the recordings grid groups by.</summary>
    public enum RecordingGroupBy
    {
        StationName = 0,
        WorkstationUser = 1,
        StartedBy = 2
    }
}
