-- Stored procedures the web applications call, with the parameters they pass. Parameter names
-- shadow column names inside a body, so columns are always written with a table alias.
CREATE OR REPLACE PROCEDURE PrxGetComponent()
  SELECT c.ComponentId, c.ComponentType, c.ServerName, c.RunAs, c.ComponentVersion, c.InstallDate, c.InstalledBy, c.PIMAPIKey, c.ProcessID
  FROM PrxComponent c ORDER BY c.ComponentType;

CREATE OR REPLACE PROCEDURE PrxGetConfiguration()
  SELECT c.ConfigKey, c.ConfigValue FROM PrxConfiguration c ORDER BY c.ConfigKey;

CREATE OR REPLACE PROCEDURE PrxGetNetworkConfig()
  SELECT c.ConfigKey, c.ConfigValue FROM PrxNetworkConfig c ORDER BY c.ConfigKey;

CREATE OR REPLACE PROCEDURE PrxGetPIMSetting()
  SELECT s.SettingName, s.SettingValue FROM PrxPIMSetting s ORDER BY s.SettingName;

CREATE OR REPLACE PROCEDURE PrxUpdatePIMSetting(IN SettingName VARCHAR(128), IN SettingValue TEXT)
  INSERT INTO PrxPIMSetting (SettingName, SettingValue) VALUES (SettingName, SettingValue)
  ON DUPLICATE KEY UPDATE SettingValue = VALUES(SettingValue), DateModified = UTC_TIMESTAMP(6);

CREATE OR REPLACE PROCEDURE PrxUpdateComponentProcessID(IN ComponentId CHAR(36), IN ComponentType TINYINT UNSIGNED, IN ProcessID INT)
  UPDATE PrxComponent c SET c.ProcessID = ProcessID WHERE c.ComponentId = ComponentId AND c.ComponentType = ComponentType;

-- The account itself, else the most privileged (lowest UserCategory) of its security groups;
-- no row when neither is known. A direct match records the login details.
CREATE OR REPLACE PROCEDURE PrxGetUserCategory(IN AccountName VARCHAR(255), IN AccountId VARCHAR(128), IN SecurityGroupIdList LONGTEXT,
  IN EmailAddress VARCHAR(512), IN DisplayName VARCHAR(512), IN AccountAuthority VARCHAR(512))
BEGIN
  UPDATE PrxAccount a SET a.LastLogin = UTC_TIMESTAMP(6), a.EmailAddress = EmailAddress, a.DisplayName = DisplayName, a.AccountAuthority = AccountAuthority
  WHERE a.AccountSid = AccountId;
  SELECT a.UserCategory, a.TokenId FROM PrxAccount a
  WHERE a.AccountSid = AccountId OR FIND_IN_SET(a.AccountSid, REPLACE(IFNULL(SecurityGroupIdList, ''), ' ', '')) > 0
  ORDER BY a.AccountSid = AccountId DESC, a.UserCategory, a.TokenId LIMIT 1;
END;

CREATE OR REPLACE PROCEDURE PrxGetGatewayPermission(IN TokenId INT, IN UserCategory INT)
  SELECT a.SettingMaxAccess FROM PrxAccount a WHERE a.TokenId = TokenId AND a.UserCategory = UserCategory;

-- The comma-separated subset of the input account ids that are known accounts, in input order.
CREATE OR REPLACE PROCEDURE PrxFilterExistingAccountIdsAsString(IN InputAccountIdList LONGTEXT, OUT ValidatedAccountIdList LONGTEXT)
BEGIN
  DECLARE rest LONGTEXT DEFAULT REPLACE(IFNULL(InputAccountIdList, ''), ' ', '');
  DECLARE item VARCHAR(128);
  SET ValidatedAccountIdList = '';
  WHILE rest <> '' DO
    SET item = SUBSTRING_INDEX(rest, ',', 1);
    SET rest = IF(LOCATE(',', rest) > 0, SUBSTRING(rest, LOCATE(',', rest) + 1), '');
    IF item <> '' AND EXISTS (SELECT 1 FROM PrxAccount a WHERE a.AccountSid = item) THEN
      SET ValidatedAccountIdList = CONCAT(ValidatedAccountIdList, IF(ValidatedAccountIdList = '', '', ','), item);
    END IF;
  END WHILE;
END;

-- Enabled gateway protocols, SSL first.
CREATE OR REPLACE PROCEDURE PrxGetLoginGateway()
  SELECT g.ServerName, p.ProtocolName, p.Port FROM PrxGateway g JOIN PrxGatewayProtSetting p ON p.GatewayId = g.WorkstationId
  WHERE p.IsEnabled = 1 ORDER BY p.ProtocolName <> 'SSL', g.DateCreated, p.ProtocolName;

CREATE OR REPLACE PROCEDURE PrxLookupWorkstation(IN HostId CHAR(36))
  SELECT w.StationName FROM PrxWorkstation w WHERE w.HostId = HostId;

-- Adds or refreshes a workstation (host row, workstation row, optional group membership).
CREATE OR REPLACE PROCEDURE PrxInsertWorkstation(IN WorkstationId CHAR(36), IN LastConnect DATETIME(6), IN LastStatus BIGINT, IN LastUpdate DATETIME(6),
  IN StationName VARCHAR(255), IN MachineName VARCHAR(255), IN DNSName VARCHAR(255), IN HostPIN VARCHAR(64), IN IpAddress VARCHAR(64),
  IN LastKNownIpAddress VARCHAR(64), IN Protocol VARCHAR(32), IN SerialNumber VARCHAR(128), IN HostCRC INT, IN HostVersion VARCHAR(64),
  IN OperatingSystem VARCHAR(255), IN MacAddress VARCHAR(64), IN HostCaps INT, IN SharedSecret VARCHAR(255), IN GpxFlags INT, IN TrialExp INT,
  IN SessionId INT, IN IsKnownGateway TINYINT(1), IN IsManaged TINYINT(1), IN IsRunning TINYINT(1), IN IsSharedSecret TINYINT(1),
  IN Transience INT, IN TransientRecordingId VARCHAR(255), IN TSClientIpAddress VARCHAR(64), IN TSClientName VARCHAR(255),
  IN LastStatusIsControlConnection TINYINT(1), IN LoggedInUser VARCHAR(255), IN InheritPermissions TINYINT(1), IN GroupId CHAR(36))
BEGIN
  INSERT INTO PrxHost (HostId, HostType, LastConnect, LastStatus, LastUpdate) VALUES (WorkstationId, 0, LastConnect, LastStatus, LastUpdate)
  ON DUPLICATE KEY UPDATE LastConnect = VALUES(LastConnect), LastStatus = VALUES(LastStatus), LastUpdate = VALUES(LastUpdate), DateModified = UTC_TIMESTAMP(6);
  REPLACE INTO PrxWorkstation (HostId, HostKey, StationName, MachineName, DNSName, HostPIN, IpAddress, LastKnownIpAddress, Protocol, SerialNumber,
    HostCRC, HostVersion, OperatingSystem, MacAddress, HostCaps, SharedSecret, GpxFlags, TrialExp, SessionId, IsKnownGateway, IsManaged,
    IsRunning, IsSharedSecret, Transience, TransientRecordingId, TSClientIpAddress, TSClientName, LastStatusIsControlConnection, LoggedInUser,
    InheritPermissions, IpAddressSortable, LastKnownIpAddressSortable, TSClientIpAddressSortable)
  VALUES (WorkstationId, CONCAT('w=', WorkstationId), StationName, MachineName, DNSName, HostPIN, IpAddress, LastKNownIpAddress, Protocol, SerialNumber,
    HostCRC, HostVersion, OperatingSystem, MacAddress, HostCaps, SharedSecret, GpxFlags, TrialExp, SessionId, IsKnownGateway, IsManaged,
    IsRunning, IsSharedSecret, Transience, TransientRecordingId, TSClientIpAddress, TSClientName, LastStatusIsControlConnection, LoggedInUser,
    InheritPermissions, IFNULL(HEX(INET6_ATON(IpAddress)), ''), IFNULL(HEX(INET6_ATON(LastKNownIpAddress)), ''), HEX(INET6_ATON(TSClientIpAddress)));
  IF GroupId IS NOT NULL THEN
    INSERT IGNORE INTO PrxGroupMember (GroupId, HostId) VALUES (GroupId, WorkstationId);
  END IF;
END;
