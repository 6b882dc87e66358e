-- Settings the installer supplies. @__SECRETCERTTHUMBPRINT is set by DatabaseInstaller.SetParameter;
-- an empty value keeps what an upgraded database already holds.
INSERT INTO PrxPIMSetting (SettingName, SettingValue) VALUES ('SecretStorageCertThumbprint', IFNULL(@__SECRETCERTTHUMBPRINT, ''))
ON DUPLICATE KEY UPDATE SettingValue = IF(IFNULL(@__SECRETCERTTHUMBPRINT, '') = '', SettingValue, @__SECRETCERTTHUMBPRINT), DateModified = UTC_TIMESTAMP(6);
