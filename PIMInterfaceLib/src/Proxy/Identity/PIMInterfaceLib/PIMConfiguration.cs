/*
 * Holds the connection settings as write-once values: local access flags, server URL, API client
 * and API key. Each setter throws once its value has been set to something meaningful, and the
 * getters return an empty string for unset text. The Logger setter only forwards the sink to
 * LogManager and keeps nothing itself.
 */
using System;
using System.Linq;
using Proxy.Interface.Log;
using Proxy.Identity.Log;

namespace Proxy.Identity.PIMInterfaceLib
{
    public class PIMConfiguration : IPIMConfiguration
    {
        private  PIMLocalAccessFlags localAccessFlags_;
        private  Uri? serverURL_;
        private string? PIMAPIClient_;
        private string? PIMAPIKey_;

        public PIMConfiguration()
        {
            localAccessFlags_ = PIMLocalAccessFlags.None;
            serverURL_ = null;
        }

        public IParentDiagnosticLogSink Logger
        {
            set
            {
                LogManager.SetParentLogger(value);
            }
        }

        public PIMLocalAccessFlags localAccessFlags
        {
            get
            {
                return localAccessFlags_;
            }
            set
            {
                // The flags can change only while they are still None, so setting None leaves the
                // slot open, and the first non-None value locks it.
                if (localAccessFlags_ != PIMLocalAccessFlags.None)
                    throw new Exception("PIMConfiguration::localAccessFlags may not be changed.");

                localAccessFlags_ = value;
            }
        }
        public string serverURL
        {
            set
            {
                if (serverURL_ != null)
                    throw new Exception("PIMConfiguration::serverURL may not be changed.");

                // A null or empty value is ignored and leaves the URL unset, so a later call may
                // still set it.
                if (value != null && value.Length > 0)
                {
                    // A trailing slash is appended so that text joined onto the returned string
                    // lands beneath the given path; a value ending in "/pim" becomes "/pim/". An
                    // invalid address makes the Uri constructor throw, and the field stays null.
                    if (value.Last() != '/')
                        value += '/';
                    serverURL_ = new Uri(value);
                }
            }
            get
            {
                return (serverURL_ != null ? serverURL_.ToString() : "");
            }
        }

        public string PIMAPIClient
        {
            get
            {
                return (PIMAPIClient_!= null ? PIMAPIClient_ : "");
            }
            set
            {
                if (PIMAPIClient_ != null)
                    throw new Exception("PIMConfiguration::PIMAPIClient may not be changed.");

                // As with serverURL, empty input is skipped and does not lock the value.
                if (value != null && value.Length > 0)
                {
                    PIMAPIClient_ = value;
                }
            }
        }

        public string PIMAPIKey
        {
            get
            {
                return (PIMAPIKey_ != null ? PIMAPIKey_ : "");
            }
            set
            {
                if (PIMAPIKey_ != null)
                    throw new Exception("PIMConfiguration::PIMAPIKey may not be changed.");

                if (value != null && value.Length > 0)
                {
                    PIMAPIKey_ = value;
                }
            }
        }
    }
}
