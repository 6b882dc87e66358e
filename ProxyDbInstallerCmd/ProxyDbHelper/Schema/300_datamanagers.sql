-- Tables and procedures of the Proxy.Data managers the gateway companion service (012) and
-- Proxy.SDK (016) use: configuration modules, groups, live gateway activity, imported security
-- and the audit tables. Re-runnable like the other scripts.
ALTER TABLE PrxConfiguration ADD COLUMN IF NOT EXISTS Module VARCHAR(128) NULL;
CREATE TABLE IF NOT EXISTS PrxGroup (GroupId CHAR(36) NOT NULL PRIMARY KEY, Name VARCHAR(255) NOT NULL, Description TEXT NULL, Ordinal INT NOT NULL,
  GroupType INT NOT NULL, DateModified DATETIME(6) NOT NULL DEFAULT UTC_TIMESTAMP(6), DateCreated DATETIME(6) NOT NULL DEFAULT UTC_TIMESTAMP(6));

CREATE TABLE IF NOT EXISTS PrxActiveHost (Id BIGINT NOT NULL PRIMARY KEY, HostKey VARCHAR(255) NULL, EncryptionDescription VARCHAR(255) NULL,
  IpAddress VARCHAR(64) NULL, Protocol VARCHAR(32) NULL, IsEncrypted TINYINT(1) NOT NULL, InputControlId BIGINT NOT NULL, EnumService INT NOT NULL,
  StartTime DATETIME(6) NOT NULL);
CREATE TABLE IF NOT EXISTS PrxActiveMaster (Id BIGINT NOT NULL PRIMARY KEY, HostKey VARCHAR(255) NULL, MasterKey VARCHAR(255) NULL,
  EncryptionDescription VARCHAR(255) NULL, MasterUser VARCHAR(255) NULL, IpAddress VARCHAR(64) NULL, MachineName VARCHAR(255) NULL,
  AuthenticatedUser VARCHAR(255) NULL, Protocol VARCHAR(32) NULL, Port INT NOT NULL, IsEncrypted TINYINT(1) NOT NULL, HasInputControl TINYINT(1) NOT NULL,
  EnumService INT NOT NULL, StartTime DATETIME(6) NOT NULL, ProcessId CHAR(36) NOT NULL, ApplicationName VARCHAR(255) NULL, UserCategory INT NOT NULL,
  SessionKey VARCHAR(255) NULL, AuthPackageName VARCHAR(255) NULL);
CREATE TABLE IF NOT EXISTS PrxActiveClient (Id BIGINT NOT NULL PRIMARY KEY, ApplicationName VARCHAR(255) NULL, ClientKey VARCHAR(255) NULL,
  EncryptionDescription VARCHAR(255) NULL, ClientUser VARCHAR(255) NULL, IpAddress VARCHAR(64) NULL, MachineName VARCHAR(255) NULL,
  AuthenticatedUser VARCHAR(255) NULL, AuthenticationMethod VARCHAR(255) NULL, Protocol VARCHAR(32) NULL, Port INT NOT NULL, IsEncrypted TINYINT(1) NOT NULL,
  StartTime DATETIME(6) NOT NULL, ProcessId CHAR(36) NOT NULL);
CREATE TABLE IF NOT EXISTS PrxActiveRecording (Id BIGINT NOT NULL PRIMARY KEY, WorkstationId CHAR(36) NOT NULL, HostKey VARCHAR(255) NULL,
  WorkstationUser VARCHAR(255) NULL, SessionKey CHAR(36) NOT NULL, IsSessionBased TINYINT(1) NOT NULL, RecordingFile VARCHAR(1024) NULL,
  StartTime DATETIME(6) NOT NULL, RelativeStopTime DOUBLE NOT NULL, RecordingStatus INT NOT NULL, StartedBy VARCHAR(255) NULL, ExtensionTag VARCHAR(255) NULL,
  ProcessId CHAR(36) NOT NULL);
CREATE TABLE IF NOT EXISTS PrxActiveHostConnection (Id BIGINT NOT NULL PRIMARY KEY, WorkstationId CHAR(36) NOT NULL, HostName VARCHAR(255) NULL,
  EncryptionDescription VARCHAR(255) NULL, IpAddress VARCHAR(64) NULL, Protocol VARCHAR(32) NULL, Port INT NOT NULL, IsEncrypted TINYINT(1) NOT NULL,
  IsConnected TINYINT(1) NOT NULL, IsControlConnection TINYINT(1) NOT NULL, IsInbound TINYINT(1) NOT NULL, HostStatus BIGINT NOT NULL,
  StartTime DATETIME(6) NOT NULL, Transience INT NOT NULL);
CREATE TABLE IF NOT EXISTS PrxActiveConcurrentUser (Id BIGINT NOT NULL PRIMARY KEY, WorkstationId CHAR(36) NULL, LicenseCount INT NOT NULL,
  StartTime DATETIME(6) NOT NULL, AuthenticatedUser VARCHAR(255) NULL, UserCategory INT NOT NULL, IpAddress VARCHAR(64) NULL, MasterIdList TEXT NULL,
  ClientIdList TEXT NULL);

-- One row per ACE of an imported security descriptor. Target: 1 gateway, 2 group, 3 host, 4 auto-recording;
-- ContextId: the gateway, group or host (empty GUID for auto-recording). AceType: 0 allow, 1 deny.
CREATE TABLE IF NOT EXISTS PrxSecurityAce (Id BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY, Target TINYINT UNSIGNED NOT NULL, ContextId CHAR(36) NOT NULL,
  RightTypeName VARCHAR(64) NOT NULL, UserSid VARCHAR(184) NOT NULL, AceType TINYINT UNSIGNED NOT NULL, UserName VARCHAR(255) NULL, UserDomain VARCHAR(255) NULL,
  AccountName VARCHAR(255) NULL, AccountActive TINYINT(1) NOT NULL, AccountType VARCHAR(64) NULL, AccessMask INT NOT NULL, PermissionText VARCHAR(255) NULL,
  DateModified DATETIME(6) NOT NULL DEFAULT UTC_TIMESTAMP(6), UNIQUE KEY UX_PrxSecurityAce (Target, ContextId, RightTypeName, UserSid, AceType));
-- Progress of each security import (Action: 1 started, 2 completed).
CREATE TABLE IF NOT EXISTS PrxImportFlag (RightTypeName VARCHAR(64) NOT NULL, Target TINYINT UNSIGNED NOT NULL, ContextId CHAR(36) NOT NULL,
  Action TINYINT UNSIGNED NOT NULL, DateModified DATETIME(6) NOT NULL, PRIMARY KEY (RightTypeName, Target, ContextId));

-- Audit events as the gateway logs them (AuditTime: UTC FILETIME). EventType 1 opens a connection, 2 closes it,
-- anything else is a plain event. The transform turns them into PrxConnectionAudit rows.
CREATE TABLE IF NOT EXISTS PrxAuditLog (Id BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY, AuditTime BIGINT NOT NULL, EventType INT NOT NULL,
  ConnectionKey VARCHAR(64) NULL, UserName VARCHAR(255) NULL, ClientAddress VARCHAR(64) NULL, HostKey VARCHAR(255) NULL, Status INT NOT NULL DEFAULT 0,
  IsTransformed TINYINT(1) NOT NULL DEFAULT 0, KEY IX_PrxAuditLog_Transformed (IsTransformed, Id));
CREATE TABLE IF NOT EXISTS PrxConnectionAudit (ConnectionKey VARCHAR(64) NOT NULL PRIMARY KEY, BeginTime BIGINT NOT NULL, EndTime BIGINT NULL,
  UserName VARCHAR(255) NULL, ClientAddress VARCHAR(64) NULL, ClientAddressSortable VARCHAR(64) NOT NULL DEFAULT '', HostKey VARCHAR(255) NULL,
  Status INT NOT NULL DEFAULT 0);

CREATE OR REPLACE PROCEDURE PrxAuditTransform()
BEGIN
  DECLARE lastId BIGINT;
  SELECT IFNULL(MAX(Id), 0) INTO lastId FROM PrxAuditLog WHERE IsTransformed = 0;
  INSERT INTO PrxConnectionAudit (ConnectionKey, BeginTime, UserName, ClientAddress, ClientAddressSortable, HostKey, Status, ApplicationName, ClientUserAuthority, Subscription)
    SELECT ConnectionKey, AuditTime, UserName, ClientAddress, IFNULL(HEX(INET6_ATON(ClientAddress)), ''), HostKey, Status, ApplicationName, ClientUserAuthority, Subscription
    FROM PrxAuditLog WHERE IsTransformed = 0 AND Id <= lastId AND EventType = 1 AND ConnectionKey IS NOT NULL
  ON DUPLICATE KEY UPDATE BeginTime = VALUES(BeginTime), UserName = VALUES(UserName), ClientAddress = VALUES(ClientAddress),
    ClientAddressSortable = VALUES(ClientAddressSortable), HostKey = VALUES(HostKey), Status = VALUES(Status),
    ApplicationName = VALUES(ApplicationName), ClientUserAuthority = VALUES(ClientUserAuthority), Subscription = VALUES(Subscription);
  UPDATE PrxConnectionAudit c JOIN PrxAuditLog l ON l.ConnectionKey = c.ConnectionKey
    SET c.EndTime = l.AuditTime, c.Status = l.Status
    WHERE l.IsTransformed = 0 AND l.Id <= lastId AND l.EventType = 2;
  UPDATE PrxAuditLog SET IsTransformed = 1 WHERE IsTransformed = 0 AND Id <= lastId;
END;

-- Drops transformed events and closed connections older than CutoffTime (UTC FILETIME).
CREATE OR REPLACE PROCEDURE PrxAuditCleanup(IN CutoffTime BIGINT)
BEGIN
  DELETE FROM PrxAuditLog WHERE IsTransformed = 1 AND AuditTime < CutoffTime;
  DELETE FROM PrxConnectionAudit WHERE EndTime IS NOT NULL AND EndTime < CutoffTime;
END;

INSERT IGNORE INTO PrxConfiguration (ConfigKey, ConfigValue, Module) VALUES ('AuditTransformInterval', '5', 'Service'), ('ImportGatewayData', '1', 'Gateway');
