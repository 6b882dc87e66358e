namespace Proxy32COMS
{
    /// <summary>
    /// The viewer's full-screen switch setting (an enum of the viewer's COM library, which is not in
    /// the tree). No member is named by any code in the tree, so none is declared; a configuration
    /// value is given by number.
    /// </summary>
    public enum FullScreenSwitch
    {
    }
}
