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
