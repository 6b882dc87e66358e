// Stand-in gateway (see ProxyGWClass.cs): the recording operations. They change the data file, as
// the gateway changes its own data; the file watcher then raises the change events.
using System;
using System.Linq;
using System.Xml.Linq;

namespace ProxyGWLib
{
    public partial class ProxyGWClass : IProxyGWRecordingControl
    {
        public IProxyGWActiveRecording startRecording(string bstrHostKey, int minutes, string bstrExtensionTag)
        {
            XElement host = Data.Elements("host").FirstOrDefault(h => (string)h.Attribute("key") == bstrHostKey)
                ?? throw new ArgumentException("No host " + bstrHostKey + ".");
            string sessionKey = Guid.NewGuid().ToString("B");
            var recording = new XElement("recording", new XAttribute("key", DateTime.UtcNow.Ticks.ToString("X")), new XAttribute("hostKey", bstrHostKey),
                new XAttribute("sessionKey", sessionKey), new XAttribute("workstationID", (string)host.Attribute("workstationID") ?? ""),
                new XAttribute("user", (string)host.Attribute("user") ?? ""), new XAttribute("filename", bstrHostKey + "-" + sessionKey.Trim('{', '}') + ".prx"),
                new XAttribute("startedBy", accountName ?? ""), new XAttribute("extensiontag", bstrExtensionTag ?? ""), new XAttribute("status", 0),
                new XAttribute("relativeStopTime", minutes), new XAttribute("processID", Guid.NewGuid().ToString("B")),
                new XAttribute("startTime", DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ")));
            Edit(data => data.Add(recording));
            return new GwItem(recording, this);
        }

        /// <summary>An ended recording becomes a recorded session of its host.</summary>
        internal void EndRecording(XElement recording)
        {
            var start = DateTime.Parse((string)recording.Attribute("startTime")).ToUniversalTime();
            var session = new XElement("session", new XAttribute("key", (string)recording.Attribute("sessionKey")),
                recording.Attribute("hostKey"), recording.Attribute("workstationID"), recording.Attribute("user"), recording.Attribute("filename"),
                new XAttribute("sizebytes", 0), recording.Attribute("startTime"), new XAttribute("duration", Math.Round((DateTime.UtcNow - start).TotalSeconds, 1)),
                recording.Attribute("startedBy"), recording.Attribute("extensiontag"));
            string hostKey = (string)recording.Attribute("hostKey");
            Edit(data =>
            {
                SameItem(data, recording)?.Remove();
                data.Elements("host").FirstOrDefault(h => (string)h.Attribute("key") == hostKey)?.Add(session);
            });
        }

        /// <summary>An active recording's new stop time (minutes after its start).</summary>
        internal void AdjustRecording(XElement recording, double minutes)
        {
            Edit(data => SameItem(data, recording)?.SetAttributeValue("relativeStopTime", minutes));
        }

        internal void Remove(XElement element)
        {
            Edit(data => SameItem(data, element)?.Remove());
        }

        private static XElement SameItem(XElement data, XElement element) =>
            data.Descendants(element.Name).FirstOrDefault(e => (string)e.Attribute("key") == (string)element.Attribute("key"));

        /// <summary>Applies a change to the data in memory and to the data file.</summary>
        internal void Edit(Action<XElement> change)
        {
            lock (m_Lock)
            {
                change(Data);
                EditFile(change);
            }
        }

        /// <summary>Applies a change to the data file, one writer at a time in the process; the file is replaced whole, so a reader never sees it half written.</summary>
        internal static void EditFile(Action<XElement> change)
        {
            lock (s_FileLock)
            {
                XElement file = XElement.Load(DataPath);
                change(file);
                file.Save(DataPath + ".new");
                System.IO.File.Replace(DataPath + ".new", DataPath, null);
            }
        }
    }
}
