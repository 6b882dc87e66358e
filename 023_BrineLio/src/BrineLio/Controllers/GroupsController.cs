using System.Web;
using System.Web.Mvc;
using System.Web.Script.Serialization;
using PIMInterface;
using PIMInterfaceAPI.EntityAPI;
using PIMInterfaceAPI.EntityAPI.LookupTables;
using PIMInterfaceAPI.ObjectAPI;
using PIMInterfaceAPI.ObjectAPI.LookupTables;
using PIMlnterfaceEntity;
using Proxy;
using Proxy.Communications;
using Proxy.Communications.Requests;
using Proxy.Communications.Responses;
using Proxy.Entity.Settings;
using Proxy.Security;
using BrineLio;
using BrineLio.Core;
using BrineLio.Core.DynaTree;
using BrineLio.Core.Extensions;
using BrineLio.Models;
using BrineLio.Models.Common;
using BrineLio.Models.User;
using BrineLio.Models.Groups;
using EntitySettings = Proxy.Entity.Settings.Settings;

namespace BrineLio.Controllers
{
    /// <summary>
    /// Declares no actions, so it inherits only what ApplicationController provides.
    /// </summary>
    public class GroupsController : ApplicationController
    {
        /// <summary>
        /// The constructor is empty and adds no setup beyond the base class.
        /// </summary>
        public GroupsController()
        {
        }
    }
}
