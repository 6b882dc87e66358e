/*
 * Model for a license key form. ProxyKey is required, limited to 500 characters and labeled
 * "License key". The other fields are marked read-only, and ProxyKeyHash, Expiration and
 * RemovePermission are left out of scaffolded views.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel;

namespace Proxy.Entity.Web
{
    public class ProxyLicenseKey : BrineLioBase
    {
        [ScaffoldColumn(false)]
        public string ProxyKeyHash { get; set; }

        [StringLength(500)]
        [Required]
        [DisplayName("License key")]
        public string ProxyKey { get; set; }

        [ReadOnly(true)]
        public string Description { get; set; }

        [ReadOnly(true)]
        [ScaffoldColumn(false)]
        public string Expiration { get; set; }

        [ScaffoldColumn(false)]
        [ReadOnly(true)]
        public string RemovePermission { get; set; }
    }
}
