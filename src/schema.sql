-- Database of the client's registration (LoginWnd) and temperature history (TmperShowWnd), also
-- read by the device server stand-in (stubs/DeviceServer). Load it with: mysql -u root < schema.sql
CREATE DATABASE IF NOT EXISTS devicedb DEFAULT CHARACTER SET utf8mb4;
USE devicedb;

-- Registered users: registration (LoginWnd) reads column 1 as the user name and inserts
-- (ID,UserName,Password,EmailAddr) with ID 0, which takes the next number.
CREATE TABLE IF NOT EXISTS user (
    ID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    UserName VARCHAR(64) NOT NULL,
    Password VARCHAR(64) NOT NULL,
    EmailAddr VARCHAR(128) NOT NULL DEFAULT ''
);

-- Readings of the temperature units, queried by DeviceID and a Time range.
CREATE TABLE IF NOT EXISTS tmperhistory (
    ID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    DeviceID VARCHAR(64) NOT NULL,
    T1 DOUBLE NOT NULL,
    Time DATETIME NOT NULL,
    KEY idx_device_time (DeviceID, Time)
);

-- The default account that a new ServerInfo.xml holds, so a first start can log in.
SET @name = 'admin', @psd = 'YOUR_PASSWORD', @mail = '';
PREPARE addUser FROM 'INSERT INTO user (UserName, Password, EmailAddr) SELECT ?, ?, ? FROM DUAL WHERE NOT EXISTS (SELECT 1 FROM user WHERE UserName = ?)';
EXECUTE addUser USING @name, @psd, @mail, @name;
DEALLOCATE PREPARE addUser;
