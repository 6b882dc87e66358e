namespace Proxy.Entity.Web
{
    public partial class UserCategoryData
    {
        /// <summary>A subscription account's state in the directory: Member, Guest, Invitation Pending or Accepted.</summary>
        public string AccountStatus { get; set; }
    }
}
