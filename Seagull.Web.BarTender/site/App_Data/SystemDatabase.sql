-- System Database tables of the Print Portal (SQLite): the admin settings and the portal's users.
CREATE TABLE IF NOT EXISTS PrintPortalSettings (
  SettingsID INTEGER PRIMARY KEY AUTOINCREMENT,
  SettingsXML TEXT
);
CREATE TABLE IF NOT EXISTS PrintPortalUsers (
  UserID UNIQUEIDENTIFIER PRIMARY KEY DEFAULT (randomblob(16)),
  UserName NVARCHAR(256),
  Password NVARCHAR(1024),
  SettingsXML TEXT
);
