using System;
using Proxy.Common.Enums;

namespace Proxy.Entity.Web
{
    /// <summary>
    /// Full host row for the host lists. Some display text is computed here, while every image,
    /// colour and permission value is set by the caller.
    /// </summary>
    public partial class UserHost : BrineLioBase
    {
        /// <summary>
        /// Host Id associated with the host
        /// </summary>
        public Guid HostId
        {
            get;
            set;
        }
        /// <summary>
        /// Host type of the host
        /// </summary>
        public HostType HostType
        {
            get;
            set;
        }

        /// <summary>
        /// Last connect date time
        /// </summary>
        public string LastConnect
        {
            get;
            set;
        }
        /// <summary>
        /// Last host status
        /// </summary>
        public LastHostStatus LastStatus
        {
            get;
            set;
        }
        /// <summary>
        /// Several statuses fold into one label: the four logon or authorisation failures all show
        /// "Auth Problem", and Error, Refused, Busy, Unsupported and Timeout all show
        /// "Unreachable". NotFound shows "New". Any unlisted value shows "Error".
        /// </summary>
        public string LastStatusDisplay
        {
            get
            {
                switch (LastStatus)
                {
                    case LastHostStatus.Ok:
                        return "OK";
                    case LastHostStatus.NotFound:
                        return "New";
                    case LastHostStatus.HostOff:
                        return "Offline";
                    case LastHostStatus.HostChanged:
                        return "Not at last address";
                    case LastHostStatus.InvalidLogonUserName:
                        return "Auth Problem";
                    case LastHostStatus.LogonFailure:
                        return "Auth Problem";
                    case LastHostStatus.NotAuthorised:
                        return "Auth Problem";
                    case LastHostStatus.GatewayError:
                        return "Auth Problem";
                    case LastHostStatus.Error:
                        return "Unreachable";
                    case LastHostStatus.Refused:
                        return "Unreachable";
                    case LastHostStatus.Busy:
                        return "Unreachable";
                    case LastHostStatus.Unsupported:
                        return "Unreachable";
                    case LastHostStatus.Timeout:
                        return "Unreachable";
                    case LastHostStatus.NoRevConn:
                        return "No Reverse Connection";
                    default:
                        return "Error";
                }
            }
        }
        /// <summary>
        /// Last update
        /// </summary>
        public string LastUpdate
        {
            get;
            set;
        }

        /// <summary>
        /// Host key
        /// </summary>
        public string HostKey
        {
            get;
            set;
        }
        /// <summary>
        /// Display name of the host
        /// </summary>
        public string DisplayName
        {
            get;
            set;
        }
        /// <summary>
        /// Station name
        /// </summary>
        public string StationName
        {
            get;
            set;
        }
        /// <summary>
        /// Machine name
        /// </summary>
        public string MachineName
        {
            get;
            set;
        }
        /// <summary>
        /// Logged in user
        /// </summary>
        public string LoggedInUser
        {
            get;
            set;
        }

        /// <summary>
        /// DNS name of the host
        /// </summary>
        public string DNSName
        {
            get;
            set;
        }
        /// <summary>
        /// Ip Address
        /// </summary>
        public string IpAddress
        {
            get;
            set;
        }

        /// <summary>
        /// Last known Ip address
        /// </summary>
        public string LastKnownIpAddress
        {
            get;
            set;
        }

        /// <summary>
        /// Protocol used for the host
        /// </summary>
        public string Protocol
        {
            get;
            set;
        }
        /// <summary>
        /// The replacements run in order. "IP" becomes "UDP/IP" first, then "TCP" becomes "TCP/IP",
        /// so "TCP" gives "TCP/IP", but "TCP/IP" would become "TCP/UDP/IP". Protocol must not be
        /// null.
        /// </summary>
        public string ProtocolDisp
        {
            get
            {
                return Protocol.Replace("IP", "UDP/IP").Replace("TCP", "TCP/IP");
            }
        }
        /// <summary>
        /// Host port
        /// </summary>
        public int Port
        {
            get;
            set;
        }

        /// <summary>
        /// Zero means the default port, so it shows "&lt;standard&gt;" instead of "0".
        /// </summary>
        public string PortDisplay
        {
            get
            {
                if (Port != 0)
                    return Port.ToString();
                else
                    return "<standard>";
            }
        }
        /// <summary>
        /// Host serial number
        /// </summary>
        public string SerialNumber
        {
            get;
            set;
        }
        /// <summary>
        /// Host CRC
        /// </summary>
        public int HostCRC
        {
            get;
            set;
        }
        /// <summary>
        /// Host version
        /// </summary>
        public string HostVersion
        {
            get;
            set;
        }
        /// <summary>
        /// Host operating system
        /// </summary>
        public string OS
        {
            get;
            set;
        }
        /// <summary>
        /// Host mac address
        /// </summary>
        public string MacAddress
        {
            get;
            set;
        }
        /// <summary>
        /// Capabilities of the host
        /// </summary>
        public int HostCaps
        {
            get;
            set;
        }

        /// <summary>
        /// GPX Flags
        /// </summary>
        public uint GpxFlags
        {
            get;
            set;
        }

        /// <summary>
        /// Check if the host a gateway
        /// </summary>
        public bool IsKnownGateway
        {
            get;
            set;
        }
        /// <summary>
        /// Check if host is managed
        /// </summary>
        public bool IsManaged
        {
            get;
            set;
        }
        /// <summary>
        /// Check if host is running
        /// </summary>
        public bool IsRunning
        {
            get;
            set;
        }
        /// <summary>
        /// Check if host shared secret exists
        /// </summary>
        public Boolean IsSharedSecret
        {
            get;
            set;
        }

        /// <summary>
        /// This is to check if this host is eligible for screenshot encryption
        /// </summary>
        public bool Enc
        {
            get;
            set;
        }
        /// <summary>
        /// This is to check if this host is eligible for reverse connect
        /// </summary>
        public bool RevC
        {
            get;
            set;
        }
        /// <summary>
        /// This is to check if this host is eligible for recording
        /// </summary>
        public bool Rec
        {
            get;
            set;
        }
        /// <summary>
        /// This is to check if this host is eligible for remote control
        /// </summary>
        public bool RC
        {
            get;
            set;
        }
        /// <summary>
        /// This is to check if this host is eligible for clipboard
        /// </summary>
        public bool CB
        {
            get;
            set;
        }
        /// <summary>
        /// This is to check if this host is eligible for file transfer
        /// </summary>
        public bool FT
        {
            get;
            set;
        }
        /// <summary>
        /// This is to check if this host is eligible for remote printing
        /// </summary>
        public bool RP
        {
            get;
            set;
        }
        /// <summary>
        /// This is to check if this host is eligible for remote desktop
        /// </summary>
        public bool RD
        {
            get;
            set;
        }
        /// <summary>
        /// This is to check if this host is eligible for chat
        /// </summary>
        public bool CH
        {
            get;
            set;
        }

        /// <summary>
        /// Signed code for the kind of host. Negative values are the recording variants of the
        /// positive ones, for example -1 for 1 and -4 for 4.
        /// </summary>
        public int Transience
        {
            get;
            set;
        }
        /// <summary>
        /// Recording hosts return a fixed label with no state suffix. For any other value a state
        /// is appended: " (in use)" when ConnImage is "on", else " (ready)" when the last status is
        /// Ok, else the status text. For example, 0 with status Offline gives "Installed Host
        /// (status: Offline)".
        /// </summary>
        public string ConnLabel
        {
            get
            {
                string connLabel = string.Empty;
                switch (Transience)
                {
                    case -4:
                        return "Host for VDI Recordings";
                    case -2:
                        return "Host on Demand Recordings";
                    case -1:
                        return "Host for RDS Recordings";
                    case 0:
                        connLabel = "Installed Host";
                        break;
                    case 1:
                        connLabel = "Host for RDS";
                        break;
                    case 2:
                        connLabel = "Session Host on Demand";
                        break;
                    case 4:
                        connLabel = "Host for VDI";
                        break;
                    case 5:
                        connLabel = "Pinned Host on Demand";
                        break;
                    default:
                        // Any unlisted negative code, -3 for instance, is still treated as a
                        // recording host.
                        if (Transience < 0)
                            return "Transient Host Recordings";
                        connLabel = "Host";
                        break;
                }

                // Depends on ConnImage having been set by the caller, since it is not derived
                // here.
                if (ConnImage == "on")
                    connLabel += " (in use)";
                else if (LastStatus == LastHostStatus.Ok)
                    connLabel += " (ready)";
                else
                    connLabel += " (status: " + LastStatusDisplay + ")";

                return connLabel;
            }
        }

        public int ConnCount
        {
            get;
            set;
        }
        /// <summary>
        /// Codes are grouped by kind. 2, 5 and -2 use the on-demand icon, 4 and -4 the VDI icon,
        /// and 1 and -1 the terminal-server icon. Everything else, including 0, uses the generic
        /// icon.
        /// </summary>
        public string ConnIconImage
        {
            get
            {
                if (Transience == 2 || Transience == 5 || Transience == -2)
                    return "connection-icon-hod";
                else if (Transience == 4 || Transience == -4)
                    return "connection-icon-vdi";
                else if (Transience == -1 || Transience == 1)
                    return "connection-icon-ts";
                else
                    return "connection-icon";
            }
        }
        public string ConnImage
        {
            get;
            set;
        }
        public string ConnColor
        {
            get;
            set;
        }

        /// <summary>
        /// These image strings are assigned by the caller. Only "on" is compared against, in
        /// ConnLabel.
        /// </summary>
        public string EncImage
        {
            get;
            set;
        }
        public string PinImage
        {
            get;
            set;
        }
        public string RevCImage
        {
            get;
            set;
        }
        public string RecImage
        {
            get;
            set;
        }
        public string RCImage
        {
            get;
            set;
        }
        public string CBImage
        {
            get;
            set;
        }
        public string FTImage
        {
            get;
            set;
        }
        public string RPImage
        {
            get;
            set;
        }
        public string RDImage
        {
            get;
            set;
        }
        public string CHImage
        {
            get;
            set;
        }

        /// <summary>
        /// Get total count in a group
        /// </summary>
        public int TotalCount
        {
            get;
            set;
        }
        /// <summary>
        /// Host hash of the user host object
        /// </summary>
        public long HostHash
        {
            get;
            set;
        }
        /// <summary>
        /// Start time of the host
        /// </summary>
        public string StartTime
        {
            get;
            set;
        }
        /// <summary>
        /// Check if user has permissions to display logged in user page
        /// </summary>
        public bool SecPerm
        {
            get;
            set;
        }
        /// <summary>
        /// Check if user has effective permissions to display logged in user menu
        /// </summary>
        public bool EffSecPerm
        {
            get;
            set;
        }
        /// <summary>
        /// Check if user has connecting permissions to display rd link
        /// </summary>
        public bool ConnPerm
        {
            get;
            set;
        }
        /// <summary>
        /// Delete permissions
        /// </summary>
        public bool DelPerm
        {
            get;
            set;
        }
        /// <summary>
        /// Right click context menu for the user host
        /// </summary>
        public string ContextMenu
        {
            get;
            set;
        }
        /// <summary>
        /// Check if the display name should be hyperlinked or not
        /// </summary>
        public bool DisplayLink
        {
            get;
            set;
        }

        /// <summary>
        /// Check the license model for the host
        /// </summary>
        public Int32 LicenseModel
        {
            get;
            set;
        }
        public bool DisplayDelete
        {
            get;
            set;
        }
        public bool LastStatusIsControlConnection
        {
            get;
            set;
        }
    }
}
