/*
 * Controller whose only member is an empty constructor; any behaviour it has comes from
 * ApplicationController.
 */
using System.Web;
using System.Web.Mvc;
using System.Web.Script.Serialization;
using Proxy;
using Proxy.Security;
using BrineLio;
using BrineLio.Core;
using BrineLio.Models;

namespace BrineLio.Controllers
{
    public class GroupsController : ApplicationController
    {
        public GroupsController()
        {
        }
    }
}
