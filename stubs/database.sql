-- Stand-in for the host's SQL databases: the tables, view and procedure that the plug-in reads,
-- and its login. Runs again without error.
CREATE DATABASE IF NOT EXISTS dbo;
USE dbo;

CREATE TABLE IF NOT EXISTS SRC_Source (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    DisplayName VARCHAR(255) NOT NULL
);

CREATE OR REPLACE VIEW vwSRC_Source AS SELECT ID, DisplayName FROM SRC_Source;

CREATE TABLE IF NOT EXISTS ENM_AlarmEvent (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    SourceNameSpace VARCHAR(255) NULL,
    SourceName VARCHAR(255) NULL,
    TimestampUTC DATETIME(3) NULL,
    Cause VARCHAR(255) NULL,
    CauseValue VARCHAR(255) NULL,
    Effect VARCHAR(255) NULL,
    EffectValue VARCHAR(255) NULL,
    Priority INT NULL
);

-- With 0, only the newest event (the reader's start point); otherwise the events after it.
CREATE OR REPLACE PROCEDURE spENM_GetAlarmEvents(IN LastEventId INT)
    SELECT ID, SourceNameSpace, SourceName, TimestampUTC, Cause, CauseValue, Effect, EffectValue, Priority
    FROM ENM_AlarmEvent
    WHERE (LastEventId = 0 AND ID = (SELECT MAX(ID) FROM ENM_AlarmEvent)) OR (LastEventId > 0 AND ID > LastEventId)
    ORDER BY ID;

-- The plug-in's login (host.ini); the tests write their rows through it too.
CREATE USER IF NOT EXISTS 'enm_alarms'@'localhost' IDENTIFIED BY 'enm_alarms';
CREATE USER IF NOT EXISTS 'enm_alarms'@'127.0.0.1' IDENTIFIED BY 'enm_alarms';
GRANT SELECT, INSERT, DELETE, EXECUTE ON dbo.* TO 'enm_alarms'@'localhost', 'enm_alarms'@'127.0.0.1';
