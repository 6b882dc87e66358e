-- The web console's reports (023 ReportsController): who opened each audited connection and under which subscription,
-- the gateway's recording events and its licence-limit events.
ALTER TABLE PrxConnectionAudit ADD COLUMN IF NOT EXISTS ClientWksId VARCHAR(64) NULL, ADD COLUMN IF NOT EXISTS ClientAppId VARCHAR(64) NULL,
  ADD COLUMN IF NOT EXISTS ClientUserAuthority VARCHAR(255) NULL, ADD COLUMN IF NOT EXISTS ApplicationName VARCHAR(255) NULL,
  ADD COLUMN IF NOT EXISTS Subscription VARCHAR(255) NULL;
-- The gateway's connection events carry them (PrxAuditTransform copies them from the opening event).
ALTER TABLE PrxAuditLog ADD COLUMN IF NOT EXISTS ApplicationName VARCHAR(255) NULL, ADD COLUMN IF NOT EXISTS ClientUserAuthority VARCHAR(255) NULL,
  ADD COLUMN IF NOT EXISTS Subscription VARCHAR(255) NULL;
CREATE TABLE IF NOT EXISTS PrxRecordingAudit (Id BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY, AuditTime BIGINT NOT NULL, EventId INT NOT NULL,
  SessionId CHAR(36) NULL, RecordingFile VARCHAR(1024) NULL, StationName VARCHAR(255) NULL, MachineName VARCHAR(255) NULL, Protocol VARCHAR(32) NULL,
  HostIpAddress VARCHAR(64) NULL, ClientAddress VARCHAR(64) NULL, ClientAddressSortable VARCHAR(64) NOT NULL DEFAULT '', ClientUser VARCHAR(255) NULL,
  ClientUserAuthority VARCHAR(255) NULL, Subscription VARCHAR(255) NULL, KEY IX_PrxRecordingAudit_Time (AuditTime));
CREATE TABLE IF NOT EXISTS PrxLicenseEvent (LicenseEventId BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY, LicenseExceedTime BIGINT NOT NULL, EventId INT NOT NULL,
  ClientWksId VARCHAR(64) NULL, ClientAppId VARCHAR(64) NULL, ClientAddress VARCHAR(64) NULL, ClientAddressSortable VARCHAR(64) NOT NULL DEFAULT '',
  ClientUser VARCHAR(255) NULL, ClientUserAuthority VARCHAR(255) NULL, Subscription VARCHAR(255) NULL, UserCategory INT NOT NULL DEFAULT -1,
  MaxLicenseCount INT NOT NULL DEFAULT 0, StationName VARCHAR(255) NULL, WorkstationId VARCHAR(64) NULL, KEY IX_PrxLicenseEvent_Time (LicenseExceedTime));
