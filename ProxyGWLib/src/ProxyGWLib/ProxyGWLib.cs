/*
 * Declares enums whose property members are single bits, covering active clients, host control
 * connections, hosts, masters and recordings. Each All member is the union of its property bits;
 * for example, controlpropAll 1023 is 1+2+...+512. The Added (0x40000000) and Deleted (0x80000000)
 * members occupy the top two bits, apart from every property bit, so they can be combined with
 * property bits. Deleted is negative because it is the int sign bit.
 */
namespace ProxyGWLib {
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;
    
    
    public enum ActiveClientProperty {
        
        activeclientpropAppName = 1,
        
        activeclientpropAppTags = 2,
        
        activeclientpropAll = 3,
        
        activeclientpropAdded = 1073741824,
        
        activeclientpropDeleted = -2147483648,
    }
    
    public enum ActiveHostCtrlConnectionProperty {

        controlpropWorkstationID = 1,
        
        controlpropProtocol = 2,
        
        controlpropAddress = 4,

        controlpropStationName = 8,

        controlpropIsConnected = 16,

        controlpropIsEncrypted = 32,

        controlpropEncryptionDescription = 64,

        controlpropIsControl = 128,

        controlpropIsInbound = 256,

        controlpropStatus = 512,
        
        controlpropAll = 1023,
        
        controlAdded = 1073741824,
        
        controlDeleted = -2147483648,
    }
    
    public enum ActiveHostProperty {

        activehostpropInputControl = 1,
        
        /// <summary>
        /// Equals activehostpropInputControl, since that is the only property bit of this enum.
        /// </summary>
        activehostpropAll = 1,
        
        activehostpropAdded = 1073741824,
        
        activehostpropDeleted = -2147483648,
    }
    
    public enum ActiveMasterProperty {

        activemasterpropInputControl = 1,
        
        activemasterpropHostChanged = 2,
        
        activemasterpropSessionChanged = 4,
        
        activemasterpropAll = 7,
        
        activemasterpropAdded = 1073741824,
        
        activemasterpropDeleted = -2147483648,
    }
    
    public enum ActiveRecordingProperty {

        activerecordingpropStartTime = 1,
        
        activerecordingpropRelativeStopTime = 2,

        activerecordingpropStatus = 4,

        activerecordingpropHostKey = 8,
        
        activerecordingpropSessionKey = 16,
        
        activerecordingpropAll = 31,
        
        activerecordingpropAdded = 1073741824,
        
        activerecordingpropDeleted = -2147483648,
    }
}
