using BrineLio.Models;

namespace BrineLio.Controllers
{
    public partial class RefactorController
    {
        /// <summary>All groups the user sees, names as stored (lists, trees and exports encode them themselves).</summary>
        protected UserGroupSearchCriteria GenerateGroupSearchParams()
        {
            return GenerateGroupSearchParams(false);
        }
    }
}
