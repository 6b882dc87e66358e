-- Stand-in for SQL Server's own catalog on MariaDB: the `master` database and the `sys` views the
-- product's SQL reads. Safe to re-run. Views run as the caller (SQL SECURITY INVOKER), so each
-- caller sees only what it may see; the `sys.tables` family describes the caller's current
-- database, with object and partition ids taken from the names, one index (id 1) per table,
-- and sizes counted in SQL Server's 8 KB pages.
CREATE DATABASE IF NOT EXISTS master;
CREATE DATABASE IF NOT EXISTS sys;

CREATE OR REPLACE SQL SECURITY INVOKER VIEW sys.databases AS
  SELECT SCHEMA_NAME AS name, CAST(ROW_NUMBER() OVER (ORDER BY SCHEMA_NAME) AS INT) AS database_id
  FROM information_schema.SCHEMATA;

CREATE OR REPLACE SQL SECURITY INVOKER VIEW sys.schemas AS SELECT 1 AS schema_id, 'dbo' AS name;

CREATE OR REPLACE SQL SECURITY INVOKER VIEW sys.tables AS
  SELECT TABLE_NAME AS name, TABLE_NAME AS object_id, 1 AS schema_id
  FROM information_schema.TABLES WHERE TABLE_SCHEMA = DATABASE() AND TABLE_TYPE = 'BASE TABLE';

CREATE OR REPLACE SQL SECURITY INVOKER VIEW sys.indexes AS SELECT object_id, 1 AS index_id FROM sys.tables;

CREATE OR REPLACE SQL SECURITY INVOKER VIEW sys.partitions AS
  SELECT CONCAT(TABLE_NAME, '/', IFNULL(PARTITION_NAME, '')) AS partition_id, TABLE_NAME AS object_id, 1 AS index_id,
    TABLE_ROWS AS `rows`
  FROM information_schema.PARTITIONS WHERE TABLE_SCHEMA = DATABASE();

CREATE OR REPLACE SQL SECURITY INVOKER VIEW sys.allocation_units AS
  SELECT CONCAT(TABLE_NAME, '/', IFNULL(PARTITION_NAME, '')) AS container_id,
    CEILING((IFNULL(DATA_LENGTH, 0) + IFNULL(INDEX_LENGTH, 0)) / 8192) AS total_pages
  FROM information_schema.PARTITIONS WHERE TABLE_SCHEMA = DATABASE();

GRANT SELECT ON sys.databases TO PUBLIC;
GRANT SELECT ON sys.schemas TO PUBLIC;
GRANT SELECT ON sys.tables TO PUBLIC;
GRANT SELECT ON sys.indexes TO PUBLIC;
GRANT SELECT ON sys.partitions TO PUBLIC;
GRANT SELECT ON sys.allocation_units TO PUBLIC;
