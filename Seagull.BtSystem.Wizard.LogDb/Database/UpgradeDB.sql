-- Brings an existing System Database up to the current schema version.
USE [$(dbname)]
GO
IF OBJECT_ID(N'[DbSchemaVersion]') IS NULL CREATE TABLE [DbSchemaVersion] ([Version] int NOT NULL, [Build] nvarchar(50) NULL, [Applied] datetime NOT NULL DEFAULT GETDATE())
GO
IF NOT EXISTS (SELECT * FROM [DbSchemaVersion] WHERE [Version] = 1) INSERT INTO [DbSchemaVersion] ([Version]) VALUES (1)
GO
