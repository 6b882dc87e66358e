namespace Proxy.Entity.Security
{
    /// <summary>
    /// Derived Entity class for Access Right dependency
    /// </summary>
    public class DependentRight : AccessRightBase
    { }
}
