-- The web console (023): the schema generation it is built for, checked by its Startup.
INSERT IGNORE INTO PrxConfiguration (ConfigKey, ConfigValue) VALUES ('CompatibleWebConsole', '1005170');
