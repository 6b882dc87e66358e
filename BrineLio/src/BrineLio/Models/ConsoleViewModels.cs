using System;

namespace BrineLio.Models.Misc
{
    /// <summary>What the error popup (ErrorDisplay.ascx) shows; ViewMode "logoff" offers only the log-off button, "textonly" the message alone.</summary>
    public class ErrorData
    {
        public Exception ExceptionToReport { get; set; }
        public string Message { get; set; }
        public string ViewMode { get; set; }
    }
}

namespace BrineLio.Models.Home
{
    /// <summary>Which dashboard grids the home page wraps (DynamicWrapper.ascx).</summary>
    public class HomeGrids
    {
        public bool DisplayHosts { get; set; }
        public bool DisplayAuditsGrid { get; set; }
        public bool DisplayStatistics { get; set; }
        public bool DisplayMastersGrid { get; set; }
        public bool DisplayAccountsGrid { get; set; }
    }

    /// <summary>The quick search box of a list page.</summary>
    public partial class QuickSearch
    {
        public string LabelClass { get; set; }
        public int Width { get; set; }
        public string ClickAction { get; set; }
        public string Hint { get; set; }
        public string Label { get; set; }
        public string DefaultValue { get; set; }
        public bool DisplayAdvancedLink { get; set; }
        public bool DisplayRequired { get; set; }
        public bool ReSize { get; set; }
    }

    /// <summary>The quick-connect fields given back to the Hosts page when no unique host matched.</summary>
    public class LaunchRemoteControl
    {
        public string StationName { get; set; }
        public string MachineName { get; set; }
        public string IpAddress { get; set; }
        public string User { get; set; }
        public string HostPIN { get; set; }
    }
}
