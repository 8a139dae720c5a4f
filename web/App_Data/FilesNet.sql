-- Files.Net 用户数据库 (SQLite, opened through the OleDb stand-in). start.sh and the tests make
-- App_Data/FilesNet.db from this file when it is missing.
-- SpbUserPwd: MD5 hex (upper case) of the password; SpbUserGrade: 1 admin, 0 normal, -1 read-only;
-- UserMaxFileSize in bytes. The admin account: admin / admin888.
CREATE TABLE FilesUser (
	SpbUserID TEXT NOT NULL PRIMARY KEY COLLATE NOCASE,
	SpbUserPwd TEXT NOT NULL,
	SpbUserGrade INTEGER NOT NULL DEFAULT 0,
	UserFileType TEXT NOT NULL DEFAULT '*',
	UserRootDir TEXT NOT NULL DEFAULT '/',
	UserDefaultDir TEXT NOT NULL DEFAULT '/',
	UserMaxFileSize INTEGER NOT NULL DEFAULT 204800,
	UserDirPageSize INTEGER NOT NULL DEFAULT 20,
	UserFilePageSize INTEGER NOT NULL DEFAULT 20
);
INSERT INTO FilesUser VALUES ('admin', '7FEF6171469E80D32C0559F88B377245', 1, '*', '/', '/', 2097152, 20, 20);
