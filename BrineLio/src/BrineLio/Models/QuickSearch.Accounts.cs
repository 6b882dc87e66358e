namespace BrineLio.Models.Home
{
    /// <summary>The quick search box as an autocomplete over a controller action (value and text of its JSON list).</summary>
    public partial class QuickSearch
    {
        public bool IsAutoComplete { get; set; }
        public string AutoCompletePlaceHolder { get; set; }
        public string AutoCompleteController { get; set; }
        public string AutoCompleteControllerAction { get; set; }
    }
}
