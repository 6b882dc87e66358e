// Part of the gateway stand-in (see ProxyGWClass.cs): the settings-write side of the gateway's
// settings object. Each setting is the gateway's data-file attribute of the property's name (a
// missing one reads as 0 or empty), host grouping rules are <groupingRule key ruleType content
// group/> children; what is set is written to the data file, so the companion service's stand-in
// sees the change (RaiseChanges) and a new connection reads it again.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using PRXCMNLib;

namespace ProxyGWLib
{
    public partial class ProxyGWClass : IProxyGWSettings11
    {
        private string Text(string name) => (string)Data.Attribute(name) ?? string.Empty;
        private int Number(string name, int dflt = 0) => (int?)Data.Attribute(name) ?? dflt;
        private void Set(string name, object value) => Edit(data => data.SetAttributeValue(name, value));

        private class Rule : IProxyGWHostGroupingRule
        {
            private readonly ProxyGWClass m_Gateway;
            private readonly XElement m_Element;
            public Rule(ProxyGWClass gateway, XElement element) { m_Gateway = gateway; m_Element = element; }
            public string key => (string)m_Element.Attribute("key");
            public HostGroupingRuleType ruleType => (HostGroupingRuleType)(int)m_Element.Attribute("ruleType");
            public string content => (string)m_Element.Attribute("content");
            public string group => (string)m_Element.Attribute("group");
            public void deleteRule() => m_Gateway.Edit(data => data.Elements("groupingRule").FirstOrDefault(r => (string)r.Attribute("key") == key)?.Remove());
        }

        private class Rules : GwList, IProxyGWHostGroupingRules
        {
            public Rules(IEnumerable<object> rules) : base(rules) { }
            public IProxyGWHostGroupingRule Item(object varIndex) =>
                varIndex is int i ? this.Cast<IProxyGWHostGroupingRule>().ElementAt(i) : this.Cast<IProxyGWHostGroupingRule>().FirstOrDefault(r => r.key == (string)varIndex);
        }

        IProxyGWHostGroupingRule IProxyGWSettings11.addHostGroupingRule(HostGroupingRuleType ruleType, string bstrContent, string bstrGroup)
        {
            var rule = new XElement("groupingRule", new XAttribute("key", Guid.NewGuid().ToString("B").ToUpper()), new XAttribute("ruleType", (int)ruleType),
                new XAttribute("content", bstrContent ?? string.Empty), new XAttribute("group", bstrGroup ?? string.Empty));
            Edit(data => data.Add(new XElement(rule)));
            return new Rule(this, rule);
        }

        IProxyGWHostGroupingRules IProxyGWSettings11.getHostGroupingRules() => new Rules(Data.Elements("groupingRule").Select(r => (object)new Rule(this, r)));

        HostGroupingPolicy IProxyGWSettings11.globalHostGroupingPolicy { get => (HostGroupingPolicy)Number("globalHostGroupingPolicy"); set => Set("globalHostGroupingPolicy", (int)value); }
        int IProxyGWSettings11.useGlobalHostGroupingGroup { get => Number("useGlobalHostGroupingGroup"); set => Set("useGlobalHostGroupingGroup", value); }
        string IProxyGWSettings11.globalHostGroupingGroup { get => Text("globalHostGroupingGroup"); set => Set("globalHostGroupingGroup", value); }
        int IProxyGWSettings11.autoRecordingEnabled { get => Number("autoRecordingEnabled"); set => Set("autoRecordingEnabled", value); }
        string IProxyGWSettings11.autoRecordingGroups { get => Text("autoRecordingGroups"); set => Set("autoRecordingGroups", value); }
        IProxySecurity IProxyGWSettings11.autoRecordingSecurity =>
            new GwSecurity((string)Data.Attribute("autoRecordingSecurity"), typeof(AutoRecordingRights), Caller, s => SaveSecurity(Data, "autoRecordingSecurity", s));

        string IProxyGWSettings11.gatewayName { get => gatewayName; set => Set("gatewayName", value); }
        HostManagementPolicy IProxyGWSettings11.HostManagementPolicy { get => (HostManagementPolicy)Number("HostManagementPolicy"); set => Set("HostManagementPolicy", (int)value); }
        int IProxyGWSettings11.maxRecordedSessionSize { get => Number("maxRecordedSessionSize"); set => Set("maxRecordedSessionSize", value); }
        int IProxyGWSettings11.maxRecordedSessionDuration { get => Number("maxRecordedSessionDuration"); set => Set("maxRecordedSessionDuration", value); }
        int IProxyGWSettings11.maxRecordedSessionAge { get => Number("maxRecordedSessionAge"); set => Set("maxRecordedSessionAge", value); }
        int IProxyGWSettings11.checkpointBytes { get => Number("checkpointBytes"); set => Set("checkpointBytes", value); }
        int IProxyGWSettings11.checkpointSeconds { get => Number("checkpointSeconds"); set => Set("checkpointSeconds", value); }
        int IProxyGWSettings11.minCheckpointBytes { get => Number("minCheckpointBytes"); set => Set("minCheckpointBytes", value); }
        int IProxyGWSettings11.maxHostStatusAge { get => Number("maxHostStatusAge"); set => Set("maxHostStatusAge", value); }
        int IProxyGWSettings11.maxHostAge { get => Number("maxHostAge"); set => Set("maxHostAge", value); }
        int IProxyGWSettings11.auditLogToEventLog { get => Number("auditLogToEventLog"); set => Set("auditLogToEventLog", value); }
        int IProxyGWSettings11.auditLogToTextFile { get => Number("auditLogToTextFile"); set => Set("auditLogToTextFile", value); }
        int IProxyGWSettings11.auditOnlyLogFailures { get => Number("auditOnlyLogFailures"); set => Set("auditOnlyLogFailures", value); }
        string IProxyGWSettings11.auditOutputFileName { get => Text("auditOutputFileName"); set => Set("auditOutputFileName", value); }
        int IProxyGWSettings11.auditMaxFileAge { get => Number("auditMaxFileAge"); set => Set("auditMaxFileAge", value); }
        AuditRollover IProxyGWSettings11.auditFileRollover { get => (AuditRollover)Number("auditFileRollover"); set => Set("auditFileRollover", (int)value); }
        string IProxyGWSettings11.auditDataSource { get => Text("auditDataSource"); set => Set("auditDataSource", value); }
        string IProxyGWSettings11.auditDataProvider => Text("auditDataProvider");
        string IProxyGWSettings11.auditDatabase => Text("auditDatabase");
        int IProxyGWSettings11.auditIsOpen => Number("auditIsOpen");
        int IProxyGWSettings11.encryptServerConnection { get => Number("encryptServerConnection"); set => Set("encryptServerConnection", value); }
        int IProxyGWSettings11.reportUserAuthority { get => Number("reportUserAuthority"); set => Set("reportUserAuthority", value); }
        int IProxyGWSettings11.manageUsers { get => Number("manageUsers"); set => Set("manageUsers", value); }
        string IProxyGWSettings11.recordingDirectory { get => Text("recordingDirectory"); set => Set("recordingDirectory", value); }
        string IProxyGWSettings11.supportedCiphers => Text("supportedCiphers");
        string IProxyGWSettings11.preferredCiphersDataServices { get => Text("preferredCiphersDataServices"); set => Set("preferredCiphersDataServices", value); }
        string IProxyGWSettings11.preferredCiphersConnectionServices { get => Text("preferredCiphersConnectionServices"); set => Set("preferredCiphersConnectionServices", value); }
        int IProxyGWSettings11.overrideHostScrCapSettings { get => Number("overrideHostScrCapSettings"); set => Set("overrideHostScrCapSettings", value); }
        int IProxyGWSettings11.preferUserModeScrCap { get => Number("preferUserModeScrCap"); set => Set("preferUserModeScrCap", value); }
        int IProxyGWSettings11.autoInputTimeoutSeconds { get => Number("autoInputTimeoutSeconds"); set => Set("autoInputTimeoutSeconds", value); }
        string IProxyGWSettings11.allLocalNetworkAddresses => Text("localNetworkAddresses");

        string IProxyGWSettings11.localNetworkAddresses { get => Text("localNetworkAddresses"); set => Set("localNetworkAddresses", value); }
        string IProxyGWSettings10.localNetworkAddresses { get => Text("localNetworkAddresses"); set => Set("localNetworkAddresses", value); }
        int IProxyGWSettings11.autoLogoutWarningSeconds { get => autoLogoutWarningSeconds; set => Set("autoLogoutWarningSeconds", value); }
        int IProxyGWSettings10.autoLogoutWarningSeconds { get => autoLogoutWarningSeconds; set => Set("autoLogoutWarningSeconds", value); }
        int IProxyGWSettings11.autoLogoutAdditionalSeconds { get => autoLogoutAdditionalSeconds; set => Set("autoLogoutAdditionalSeconds", value); }
        int IProxyGWSettings10.autoLogoutAdditionalSeconds { get => autoLogoutAdditionalSeconds; set => Set("autoLogoutAdditionalSeconds", value); }
        int IProxyGWSettings11.useLDAPS { get => Number("useLDAPS"); set => Set("useLDAPS", value); }
        int IProxyGWSettings10.useLDAPS { get => Number("useLDAPS"); set => Set("useLDAPS", value); }
        string IProxyGWSettings11.localNetworkAddressExceptions { get => Text("localNetworkAddressExceptions"); set => Set("localNetworkAddressExceptions", value); }
        string IProxyGWSettings10.localNetworkAddressExceptions { get => Text("localNetworkAddressExceptions"); set => Set("localNetworkAddressExceptions", value); }
        string IProxyGWSettings11.trustedDeviceList { get => Text("trustedDeviceList"); set => Set("trustedDeviceList", value); }
        string IProxyGWSettings10.trustedDeviceList { get => Text("trustedDeviceList"); set => Set("trustedDeviceList", value); }

        IProxyVersion IProxyGWSettings11.gatewayVersion => ((IProxyGWSettings)this).gatewayVersion;
        IProxySecurity IProxyGWSettings11.security => ((IProxyGWSettings)this).security;

        /// <summary>
        /// The gateway's protocols (&lt;protocol protocol isEnabled port actualPort fullAddress status/&gt;), its cleanup
        /// schedule and its current screen profile (the attributes of &lt;cleanupSchedule/&gt; and &lt;userModeProfile/&gt;,
        /// missing ones empty or 0), as read; the stand-in changes none of them.
        /// </summary>
        private class Part : IProxyProtocolDescriptor, IProxyGWSchedule, IProxyUserModeProfile
        {
            private readonly XElement m_Element;
            public Part(XElement element) { m_Element = element ?? new XElement("none"); }
            private string S([CallerMemberName] string name = null) => (string)m_Element.Attribute(name);
            private int I([CallerMemberName] string name = null) => (int?)m_Element.Attribute(name) ?? 0;
            private static NotSupportedException Fixed => new NotSupportedException("The stand-in gateway's protocols, schedule and profiles are read only.");
            public string protocol => S();
            public int isEnabled => I();
            public int port => I();
            public int actualPort => I();
            public string fullAddress => S();
            public int status => I();
            public string months { get => S(); set => throw Fixed; }
            public string daysofmonth { get => S(); set => throw Fixed; }
            public string daysofweek { get => S(); set => throw Fixed; }
            public string hours { get => S(); set => throw Fixed; }
            public string minutes { get => S(); set => throw Fixed; }
            public string profileKey { get => S(); set => throw Fixed; }
            public string description { get => S(); set => throw Fixed; }
            public UserModeImageType imageType { get => (UserModeImageType)I(); set => throw Fixed; }
            public int imageQuality { get => I(); set => throw Fixed; }
            public int fgPollingFrequency { get => I(); set => throw Fixed; }
            public int bgPollingFrequency { get => I(); set => throw Fixed; }
            public int captureFrequency { get => I(); set => throw Fixed; }
            public int bandwidthLimit { get => I(); set => throw Fixed; }
        }

        IProxyGWSchedule IProxyGWSettings11.cleanupSchedule => new Part(Data.Element("cleanupSchedule"));
        IProxyProtocolDescriptors IProxyGWSettings11.getProtocols() => new GwList(Data.Elements("protocol").Select(p => (object)new Part(p)));
        IProxyUserModeProfile IProxyGWSettings11.currentUserModeProfile { get => new Part(Data.Element("userModeProfile")); set => throw new NotSupportedException(); }

        // Not held by the stand-in: certificates, the screen profiles to choose from, poll schedules and the local-network check.
        IProxyUserModeProfiles IProxyGWSettings11.getUserModeProfiles() => throw new NotSupportedException();
        IProxyEncodedCert IProxyGWSettings11.gatewayCertificate { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        IProxyEncodedCert IProxyGWSettings7.gatewayCertificate { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        IProxyGWPollSchedules IProxyGWSettings7.getPollSchedules() => throw new NotSupportedException();
        string IProxyGWSettings7.addPollSchedule(string bstrProtocol, string bstrAddress, string bstrMonths, string bstrDaysOfMonth, string bstrDaysOfWeek, string bstrHours, string bstrMinutes) => throw new NotSupportedException();
        int IProxyGWSettings10.EvaluateLocalNetworkAddress(string bstrInputIPAddress) => throw new NotSupportedException();
    }
}
