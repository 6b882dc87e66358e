/*
 * Handles edits to a host's access-control entries, which are kept in session state.
 * UpdateRemoteHostAce receives each checkbox change and applies it to a working
 * ProxyRemoteHostSecurity stored under "PROXYREMOTEHOSTSECURITY", which covers admin, settings and
 * service rights. Each of these areas is gated on the caller's WRITE_DAC right. On "apply", the
 * working entry is merged by unique ID into the full RemoteHostSecurity list under
 * "REMOTEHOSTSECURITY"; on "cancel", it is dropped. The ByUniqueId helpers build a working entry
 * for one ACE, and the TS users pair repeats the build-and-merge pattern for one rights area under
 * "TSUSERSSECURITY".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using System.Security.Principal;
using System.Transactions;
using System.Xml.Serialization;
using System.Data;

using Proxy.Entity.Web;
using Proxy.Entity.Security;
using BrineLio.Core;
using static BrineLio.Core.LogManager;

using Proxy.Entity.Common;
using Proxy.Common.Enums;
using Proxy.Common;
using Proxy.Data;
using Proxy.Common.Utils;
using System.Security.AccessControl;
using System.Data.SqlClient;
using DocumentFormat.OpenXml.ExtendedProperties;
using Newtonsoft.Json.Linq;
using Microsoft.IdentityModel.Protocols;
using Microsoft.IdentityModel.Protocols.OpenIdConnect;
using Microsoft.IdentityModel.JsonWebTokens;
using Microsoft.Owin.Security.OpenIdConnect;
using Newtonsoft.Json;
using System.Web;
using System.Web.UI;
using BrineLio.Models;

namespace BrineLio.Controllers
{
    public partial class HostsController : RefactorController
    {
        /// <summary>
        /// The target code picks both the rights area and the kind of change. The first letter o, d
        /// or s selects admin, settings or service rights. The second letter g or s selects
        /// ProcessGeneralSelection or ProcessSpecificSelection. The codes "cancel" and "apply" end
        /// the edit.
        /// </summary>
        [HttpPost, ValidateAntiForgeryToken]
        public ActionResult UpdateRemoteHostAce(string hostKey, string uniqueId, string target, bool isChecked, int accessMask)
        {
            try
            {
                // The caller's own rights on the three areas decide which areas this request may
                // change. An area without WRITE_DAC is skipped silently, so the call still returns
                // a normal result even though nothing changed there.
                ProxyRemoteHostSecurity gps = RemoteHostAccess();
                bool canEditSvcSec = HostContext.HostSecurityManager.CheckPermission(SecurityRights.WRITE_DAC, gps.HostServiceRights);
                bool canEditSetSec = HostContext.HostSecurityManager.CheckPermission(SecurityRights.WRITE_DAC, gps.HostSettingsRights);
                bool canEditAdmSec = HostContext.HostSecurityManager.CheckPermission(SecurityRights.WRITE_DAC, gps.HostAdminRights);


                // The working entry must already be in session. If it is missing, the first member
                // access below throws, and the catch block returns the error as JSON.
                var sessionsecurity = (ProxyRemoteHostSecurity)PrxContext.Current.HttpContext.Session["PROXYREMOTEHOSTSECURITY"];

                switch (target)
                {
                    case "og":
                        if (canEditAdmSec)
                        {
                            ProcessGeneralSelection(accessMask, isChecked, sessionsecurity.HostAdminRights);
                            // Marking the area Modified makes the response flag below report "1"
                            // for it, even when the new mask equals the computed one.
                            sessionsecurity.HostAdminRights.CurrentState = DataState.Modified;
                        }
                        break;
                    case "os":
                        if (canEditAdmSec)
                        {
                            ProcessSpecificSelection(accessMask, isChecked, sessionsecurity.HostAdminRights);
                            sessionsecurity.HostAdminRights.CurrentState = DataState.Modified;
                        }
                        break;
                    case "dg":
                        if (canEditSetSec)
                        {
                            ProcessGeneralSelection(accessMask, isChecked, sessionsecurity.HostSettingsRights);
                            sessionsecurity.HostSettingsRights.CurrentState = DataState.Modified;
                        }
                        break;
                    case "ds":
                        if (canEditSetSec)
                        {
                            ProcessSpecificSelection(accessMask, isChecked, sessionsecurity.HostSettingsRights);
                            sessionsecurity.HostSettingsRights.CurrentState = DataState.Modified;
                        }

                        break;
                    case "sg":
                        if (canEditSvcSec)
                        {
                            ProcessGeneralSelection(accessMask, isChecked, sessionsecurity.HostServiceRights);
                            sessionsecurity.HostServiceRights.CurrentState = DataState.Modified;
                        }
                        break;
                    case "ss":
                        if (canEditSvcSec)
                        {
                            ProcessSpecificSelection(accessMask, isChecked, sessionsecurity.HostServiceRights);
                            sessionsecurity.HostServiceRights.CurrentState = DataState.Modified;
                        }
                        break;
                    // Clearing the working entry discards every unapplied edit. Any later edit
                    // call made before the entry is rebuilt reaches the catch block.
                    case "cancel":
                        PrxContext.Current.HttpContext.Session["PROXYREMOTEHOSTSECURITY"] = null;
                        break;
                    case "apply":
                        //on apply we need to reapply the security
                        //that is because if the focus is lost while editing a combobox the state of that value is destroyed
                        if (canEditSvcSec)
                            ReApplySpecificSelection(sessionsecurity.HostServiceRights);
                        if (canEditSetSec)
                            ReApplySpecificSelection(sessionsecurity.HostSettingsRights);
                        if (canEditAdmSec)
                            ReApplySpecificSelection(sessionsecurity.HostAdminRights);
                        // Only areas the caller can edit are merged into the full list. Changes
                        // held for a non-editable area never leave the working entry.
                        ProcessApplyRemoteHostUpdateAce(sessionsecurity, uniqueId, hostKey, canEditSvcSec, canEditSetSec, canEditAdmSec);
                        break;

                }

                // Any target not handled above, including an unknown code, still stores the
                // working entry back and returns the change flag.
                if (target != "cancel" && target != "apply")
                {
                    PrxContext.Current.HttpContext.Session["PROXYREMOTEHOSTSECURITY"] = sessionsecurity;
                    // Returns "1" when at least one editable area differs from its computed mask
                    // or is no longer in the Original state. For example, admin editable with
                    // AccessMask 5 and ComputedAccessMask 7 gives "1". When no area is editable,
                    // or every editable area matches and is Original, it returns "0".
                    return GenerateJsonResult((canEditAdmSec && (sessionsecurity.HostAdminRights.AccessMask != sessionsecurity.HostAdminRights.ComputedAccessMask || sessionsecurity.HostAdminRights.CurrentState != DataState.Original))
                                                    || (canEditSetSec && (sessionsecurity.HostSettingsRights.AccessMask != sessionsecurity.HostSettingsRights.ComputedAccessMask || sessionsecurity.HostSettingsRights.CurrentState != DataState.Original))
                                                    || (canEditSvcSec && (sessionsecurity.HostServiceRights.AccessMask != sessionsecurity.HostServiceRights.ComputedAccessMask || sessionsecurity.HostServiceRights.CurrentState != DataState.Original))
                                                    ? "1" : "0");
                }

                // Only "cancel" and "apply" reach this line, and both return an empty JSON result.
                return JsonEmptyResult();
            }
            catch (Exception ex)
            {
                // Errors are logged twice, first as a warning naming the action and then as the
                // exception itself. After that, the exception is sent back as JSON instead of an
                // error page.
                PrxLog.WriteWarning("HostsController::UpdateRemoteHostAce");
                PrxLog.WriteException(ex);
                return GenerateJsonResult(ex);
            }
        }

        /// <summary>
        /// Builds the working entry for one ACE from the full host security. Only areas the caller
        /// can read with READ_DAC are included. The three parse calls collect their results in one
        /// dictionary, and the first value found is returned.
        /// </summary>
        private ProxyRemoteHostSecurity RemoteHstSecurityByUniqueId(RemoteHostSecurity hstSec, string hostKey, string uniqueId, ProxyAccountType accountType)
        {
            ProxyRemoteHostSecurity gps = RemoteHostAccess();

            bool canReadAdmSec = HostContext.HostSecurityManager.CheckPermission(SecurityRights.READ_DAC, gps.HostAdminRights);
            bool canReadSetSec = HostContext.HostSecurityManager.CheckPermission(SecurityRights.READ_DAC, gps.HostSettingsRights);
            bool canReadSvcSec = HostContext.HostSecurityManager.CheckPermission(SecurityRights.READ_DAC, gps.HostServiceRights);

            Dictionary<string, ProxyRemoteHostSecurity> sec = new Dictionary<string, ProxyRemoteHostSecurity>();

            if (canReadAdmSec)
            {
                HostAdminRights adminRights = (HostAdminRights)CloneSecurityRights(hstSec.HostAdminRights.Where(p => p.UniqueIdWithACE == uniqueId).FirstOrDefault());

                // When no entry comes back, a new ACE is created, and its type is taken from the
                // third '|' segment of uniqueId. For example, "a|b|Allow" gives AccessAllowed. Any
                // other value, including "allow" in lower case, gives AccessDenied. A uniqueId
                // with fewer than three segments throws IndexOutOfRangeException.
                if (adminRights == null)
                    adminRights = (HostAdminRights)AddNewAce(ProxySecurityType.RemoteHostSecurity, string.Empty, ParseUniqueId(uniqueId), string.Empty, accountType, PropagationType.Let_Children_Decide, uniqueId.Split('|')[2].Equals("Allow") ? AceType.AccessAllowed : AceType.AccessDenied);
                

                // The dictionary is passed by ref so that the admin, settings and service parse
                // calls all add to the same collection.
                ParseRemoteHostAdminACE(ref sec, uniqueId, adminRights, canReadSvcSec, canReadSetSec, canReadAdmSec, hostKey);
            }

            if (canReadSetSec)
            {
                HostSettingsRights setRights = (HostSettingsRights)CloneSecurityRights(hstSec.HostSettingsRights.Where(p => p.UniqueIdWithACE == uniqueId).FirstOrDefault());

                if (setRights == null)
                    setRights = (HostSettingsRights)AddNewAce(ProxySecurityType.RemoteHostSettingsSecurity, string.Empty, ParseUniqueId(uniqueId), string.Empty, accountType, PropagationType.Let_Children_Decide, uniqueId.Split('|')[2].Equals("Allow") ? AceType.AccessAllowed : AceType.AccessDenied);


                ParseRemoteHostSettingsACE(ref sec, uniqueId, setRights, canReadSvcSec, canReadSetSec, canReadAdmSec, hostKey);
            }

            if (canReadSvcSec)
            {
                HostServiceRights svcRights = (HostServiceRights)CloneSecurityRights(hstSec.HostServiceRights.Where(p => p.UniqueIdWithACE == uniqueId).FirstOrDefault());

                if (svcRights == null)
                    svcRights = (HostServiceRights)AddNewAce(ProxySecurityType.RemoteHostServiceSecurity, string.Empty, ParseUniqueId(uniqueId), string.Empty, accountType, PropagationType.Let_Children_Decide, uniqueId.Split('|')[2].Equals("Allow") ? AceType.AccessAllowed : AceType.AccessDenied);


                ParseRemoteHostServiceACE(ref sec, uniqueId, svcRights, canReadSvcSec, canReadSetSec, canReadAdmSec, hostKey);
            }

            // If the caller can read none of the areas, or the parse calls add nothing, the
            // dictionary is empty and First throws InvalidOperationException.
            return sec.Values.First();
        }

        /// <summary>
        /// Merges the edited working entry into the session-held host security list. Only the areas
        /// flagged as editable are merged, and each one is matched on the uniqueId argument.
        /// </summary>
        private void ProcessApplyRemoteHostUpdateAce(ProxyRemoteHostSecurity gps, string uniqueId, string hostKey, bool editSvcSec, bool editSetSec, bool editAdmSec)
        {
            // If the initialization check fails, the method returns without merging, and the
            // caller gets no sign of it.
            if (CheckInitialization(true))
            {
                ProxyRemoteHostSecurity security = HostContext.HostSecurityManager.GetRemoteHostPermission();

                bool canReadAdmSec = HostContext.HostSecurityManager.CheckPermission(SecurityRights.READ_DAC, security.HostAdminRights);
                bool canReadSetSec = HostContext.HostSecurityManager.CheckPermission(SecurityRights.READ_DAC, security.HostSettingsRights);
                bool canReadSvcSec = HostContext.HostSecurityManager.CheckPermission(SecurityRights.READ_DAC, security.HostServiceRights);

                // The full list is loaded from the security manager only when the session holds
                // none. This load uses the caller's read rights and the browser locale. Later
                // applies reuse and extend the copy held in session.
                RemoteHostSecurity hostsec = PrxContext.Current.HttpContext.Session["REMOTEHOSTSECURITY"] == null ?
                    HostContext.HostSecurityManager.GetRemoteHostSecurity(this.BrowserLocale(), canReadSvcSec, canReadSetSec, canReadAdmSec) :
                    (RemoteHostSecurity)PrxContext.Current.HttpContext.Session["REMOTEHOSTSECURITY"];

                if (editSvcSec)
                {
                    // A matching entry is replaced at its own index, so list order is kept. With
                    // no match, the edited entry is appended. Applying the same uniqueId twice
                    // therefore replaces the entry and does not duplicate it.
                    HostServiceRights rights = hostsec.HostServiceRights.Where(p => p.UniqueIdWithACE == uniqueId).FirstOrDefault();
                    if (rights == null)
                    {
                        hostsec.HostServiceRights.Add(gps.HostServiceRights);
                    }
                    else
                        hostsec.HostServiceRights[hostsec.HostServiceRights.IndexOf(rights)] = gps.HostServiceRights;
                }

                if (editSetSec)
                {
                    HostSettingsRights rights = hostsec.HostSettingsRights.Where(p => p.UniqueIdWithACE == uniqueId).FirstOrDefault();
                    if (rights == null)
                        hostsec.HostSettingsRights.Add(gps.HostSettingsRights);
                    else
                        hostsec.HostSettingsRights[hostsec.HostSettingsRights.IndexOf(rights)] = gps.HostSettingsRights;

                }

                if (editAdmSec)
                {
                    HostAdminRights rights = hostsec.HostAdminRights.Where(p => p.UniqueIdWithACE == uniqueId).FirstOrDefault();
                    if (rights == null)
                        hostsec.HostAdminRights.Add(gps.HostAdminRights);
                    else
                        hostsec.HostAdminRights[hostsec.HostAdminRights.IndexOf(rights)] = gps.HostAdminRights;

                }

                // The merged list is written back so that the next apply, or whatever reads this
                // key, sees every change made so far.
                PrxContext.Current.HttpContext.Session["REMOTEHOSTSECURITY"] = hostsec;
            }
        }


        /// <summary>
        /// Same pattern as the remote host builder, but for the single TS users area, gated on
        /// READ_DAC over TSUsersRights.
        /// </summary>
        private ProxyTSUsersSecurity TSUsersByUniqueId(TSUsersSecurity hstSec, string hostKey, string uniqueId, ProxyAccountType accountType)
        {
            ProxyTSUsersSecurity gps = TSUsersAccess();

            bool canReadtSec = HostContext.HostSecurityManager.CheckPermission(SecurityRights.READ_DAC, gps.TSUsersRights);

            Dictionary<string, ProxyTSUsersSecurity> sec = new Dictionary<string, ProxyTSUsersSecurity>();

            if (canReadtSec)
            {
                TSUsersRights tsRights = (TSUsersRights)CloneSecurityRights(hstSec.TSUsersRights.Where(p => p.UniqueIdWithACE == uniqueId).FirstOrDefault());

                // As for remote hosts, a new ACE takes its type from the third '|' segment.
                // "Allow" gives AccessAllowed and anything else gives AccessDenied.
                if (tsRights == null)
                    tsRights = (TSUsersRights)AddNewAce(ProxySecurityType.TSUsersSecurity, string.Empty, ParseUniqueId(uniqueId), string.Empty, accountType, PropagationType.Let_Children_Decide, uniqueId.Split('|')[2].Equals("Allow") ? AceType.AccessAllowed : AceType.AccessDenied);

                ParseTSUsersACE(ref sec, uniqueId, tsRights, canReadtSec, hostKey);
            }



            // Throws InvalidOperationException when the caller lacks READ_DAC, because the
            // dictionary is then still empty.
            return sec.Values.First();
        }

        /// <summary>
        /// Merges an edited TS users entry into the session list, but only when edittsSec is true.
        /// The entry replaces the match on uniqueId, or is appended when there is none.
        /// </summary>
        private void ProcessApplyTSUsersUpdateAce(ProxyTSUsersSecurity gps, string uniqueId, string hostKey, bool edittsSec)
        {
            if (CheckInitialization(true))
            {
                // Unlike the remote host list, the TS users list is fetched with only the browser
                // locale, with no read flags, when the session holds none.
                TSUsersSecurity tssec = PrxContext.Current.HttpContext.Session["TSUSERSSECURITY"] == null ?
                    HostContext.HostSecurityManager.GetTSUsersSecurity(this.BrowserLocale()) :
                    (TSUsersSecurity)PrxContext.Current.HttpContext.Session["TSUSERSSECURITY"];

                if (edittsSec)
                {
                    // Replacing by index keeps list order and prevents a second entry for the same
                    // uniqueId.
                    TSUsersRights rights = tssec.TSUsersRights.Where(p => p.UniqueIdWithACE == uniqueId).FirstOrDefault();
                    if (rights == null)
                    {
                        tssec.TSUsersRights.Add(gps.TSUsersRights);
                    }
                    else
                        tssec.TSUsersRights[tssec.TSUsersRights.IndexOf(rights)] = gps.TSUsersRights;
                }


                // The list is stored back even when edittsSec is false. A list just loaded from
                // the manager is therefore cached for later calls.
                PrxContext.Current.HttpContext.Session["TSUSERSSECURITY"] = tssec;
            }
        }
    }
}
