/*
 * One address in a restriction list; ParseRestrictionEntries numbers entries from 1 and tags each
 * with its access mode.
 */
using System;
using Proxy.Common;

namespace Proxy.Entity.Web
{
    public class RestrictionEntry : BrineLioBase
    {
        public int Index { get; set; }
        public int RestrictionIdentifier { get; set; }
        public string RestrictionDisplay { get; set; }
        public string RestrictionAddress { get; set; }
    }

}
