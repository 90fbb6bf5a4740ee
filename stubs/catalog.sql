-- Part of the stand-in for the server: the few catalog objects of the server that the provider's
-- own queries name (the command builder's sp_special_columns, bulk copy's sp_drv_bcpmetadata,
-- GetSchema("Columns")'s sysobjects, syscolumns, systypes, db_name() and user_name()), as views and routines over MariaDB's
-- information_schema. tests/start-mariadb.sh loads it into the test database.
CREATE OR REPLACE VIEW sysobjects AS
  SELECT TABLE_NAME AS id, TABLE_NAME AS name, 1 AS uid, IF(TABLE_TYPE = 'VIEW', 'V', 'U') AS type
  FROM information_schema.TABLES WHERE TABLE_SCHEMA = DATABASE();
CREATE OR REPLACE VIEW syscolumns AS
  SELECT TABLE_NAME AS id, ORDINAL_POSITION AS colid, COLUMN_NAME AS name, DATA_TYPE AS usertype
  FROM information_schema.COLUMNS WHERE TABLE_SCHEMA = DATABASE();
CREATE OR REPLACE VIEW systypes AS
  SELECT DISTINCT DATA_TYPE AS usertype, DATA_TYPE AS name
  FROM information_schema.COLUMNS WHERE TABLE_SCHEMA = DATABASE();
CREATE OR REPLACE FUNCTION db_name() RETURNS VARCHAR(64) RETURN DATABASE();
CREATE OR REPLACE FUNCTION user_name(uid INT) RETURNS VARCHAR(64) RETURN 'dbo';
-- The row identifier ('R') of a table is its primary key; no version columns ('V') are kept.
CREATE OR REPLACE PROCEDURE sp_special_columns(p_table VARCHAR(64), p_owner VARCHAR(64), p_qualifier VARCHAR(64),
    p_col_type CHAR(1))
  SELECT 2 AS SCOPE, COLUMN_NAME, DATA_TYPE AS TYPE_NAME
  FROM information_schema.COLUMNS
  WHERE TABLE_SCHEMA = COALESCE(p_qualifier, DATABASE()) AND TABLE_NAME = p_table
    AND COLUMN_KEY = 'PRI' AND p_col_type = 'R'
  ORDER BY ORDINAL_POSITION;
-- Bulk copy's column formats: a first result the caller passes over, then per column its position,
-- name, server type and user type, size, precision, scale, nullability, default, identity and lock
-- flag. The types are those that stubs/bulk.c reads the rows in: fixed types for NOT NULL columns,
-- the nullable (N) types otherwise.
DELIMITER //
CREATE OR REPLACE PROCEDURE sp_drv_bcpmetadata(p_table VARCHAR(64), p_owner VARCHAR(64), p_catalog VARCHAR(64))
BEGIN
  SELECT p_table AS name;
  SELECT ORDINAL_POSITION AS colid, COLUMN_NAME AS name,
    CASE WHEN DATA_TYPE = 'bit' THEN 50
      WHEN DATA_TYPE IN ('tinyint', 'smallint', 'mediumint', 'int', 'bigint') THEN
        CASE WHEN IS_NULLABLE = 'YES' THEN IF(COLUMN_TYPE LIKE '%unsigned%' AND DATA_TYPE <> 'tinyint', 68, 38)
          WHEN DATA_TYPE = 'tinyint' THEN 48
          WHEN COLUMN_TYPE LIKE '%unsigned%' THEN IF(DATA_TYPE = 'smallint', 65, IF(DATA_TYPE = 'bigint', 67, 66))
          ELSE IF(DATA_TYPE = 'smallint', 52, IF(DATA_TYPE = 'bigint', 191, 56)) END
      WHEN DATA_TYPE IN ('float', 'double') THEN IF(IS_NULLABLE = 'YES', 109, IF(DATA_TYPE = 'float', 59, 62))
      WHEN DATA_TYPE = 'decimal' THEN 108
      WHEN DATA_TYPE = 'char' THEN 47
      WHEN DATA_TYPE = 'varchar' THEN 39
      WHEN DATA_TYPE = 'binary' THEN 45
      WHEN DATA_TYPE = 'varbinary' THEN 37
      WHEN DATA_TYPE IN ('datetime', 'timestamp') THEN IF(DATETIME_PRECISION > 0, 187, IF(IS_NULLABLE = 'YES', 111, 61))
      WHEN DATA_TYPE = 'date' THEN IF(IS_NULLABLE = 'YES', 123, 49)
      WHEN DATA_TYPE = 'time' THEN IF(IS_NULLABLE = 'YES', 147, 51)
      ELSE 0 END AS type,
    CASE DATA_TYPE WHEN 'char' THEN 1 WHEN 'varchar' THEN 2 WHEN 'binary' THEN 3 WHEN 'varbinary' THEN 4
      WHEN 'decimal' THEN 10 ELSE 0 END AS usertype,
    CASE WHEN DATA_TYPE IN ('bit', 'tinyint') THEN 1 WHEN DATA_TYPE = 'smallint' THEN 2
      WHEN DATA_TYPE IN ('bigint', 'double', 'datetime', 'timestamp') THEN 8
      WHEN DATA_TYPE = 'decimal' THEN 1 + CEIL(NUMERIC_PRECISION * LOG2(10) / 8)
      WHEN CHARACTER_MAXIMUM_LENGTH IS NOT NULL THEN CHARACTER_MAXIMUM_LENGTH ELSE 4 END AS size,
    IFNULL(NUMERIC_PRECISION, 0) AS prec, IFNULL(NUMERIC_SCALE, 0) AS scale,
    IS_NULLABLE = 'YES' AND DATA_TYPE <> 'bit' AS nullable, NULLIF(COLUMN_DEFAULT, 'NULL') AS default_value,
    EXTRA LIKE '%auto_increment%' AS is_identity, 0 AS lock_flag
  FROM information_schema.COLUMNS
  WHERE TABLE_SCHEMA = COALESCE(p_catalog, DATABASE()) AND TABLE_NAME = p_table
  ORDER BY ORDINAL_POSITION;
END//
DELIMITER ;
