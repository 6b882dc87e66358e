/*
 * Describes one section entry: its id and parent id, display text, controller and action names,
 * active flag and display order. Private setters make it read-only after construction, so the
 * parameterless form keeps null strings, IsActive false and DisplaySequence 0 for good.
 */
using System;

namespace Proxy.Entity.Common
{
    public partial class ProxySection : BrineLioBase
    {
        public ProxySection()
            : base() { }

        public ProxySection(string id, string parentId, string displayName, string controller, string controllerAction, bool isActive, int displaySequence)
            : base()
        {
            Id = id;
            ParentId = parentId;
            DisplayName = displayName;
            Controller = controller;
            ControllerAction = controllerAction;
            IsActive = isActive;
            DisplaySequence = displaySequence;
        }

        public string Id { get; private set; }
        
        public string ParentId { get; private set; }

        public string DisplayName { get; private set; }
        
        public string Controller { get; private set; }
        
        public string ControllerAction { get; private set; }
        
        public bool IsActive { get; private set; }
        
        public int DisplaySequence { get; private set; }
    }
}
