-- Part of the stand-in for the server: the few catalog objects of the server that the provider's
-- own queries name (the command builder's sp_special_columns, GetSchema("Columns")'s sysobjects,
-- syscolumns, systypes, db_name() and user_name()), as views and routines over MariaDB's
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
