-- Stand-in for the program that makes company files, which can't be had here: makes the tables of a
-- company file that the library service reads. Run it on a new SQLite database, then insert the values.
CREATE TABLE DatabaseVersion (MajorVersion int NOT NULL, MinorVersion int NOT NULL);
CREATE TABLE DataFileInformation (CreationFileId uniqueidentifier NOT NULL, CompanyName nvarchar(255), SerialNumber nvarchar(50), ProductCode int, MajorVersion int, MinorVersion int, ComplianceRegion int, IsEducation bit);
CREATE TABLE UserSessions (UserName nvarchar(100) NOT NULL, LogonTime datetime NOT NULL);
