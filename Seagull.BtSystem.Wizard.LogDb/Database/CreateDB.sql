-- Creates the System Database: its tables and its schema version.
CREATE DATABASE [$(dbname)]
GO
USE [$(dbname)]
GO
CREATE TABLE [Applications] ([ApplicationID] int IDENTITY(1,1) PRIMARY KEY, [Name] nvarchar(450) NULL, [Version] nvarchar(450) NULL, [VersionId] int NULL, [VersionMajor] int NULL, [VersionMinor] int NULL, [VersionBuild] int NULL)
GO
CREATE TABLE [BtFormats] ([FormatID] int IDENTITY(1,1) PRIMARY KEY, [FormatGUID] uniqueidentifier NULL, [ChecksumAll] int NULL, [ChecksumPageSetup] int NULL, [ChecksumPCMActions] int NULL, [ChecksumPCMScript] int NULL, [ChecksumPrintMethod] int NULL, [ChecksumRegionalSettings] int NULL, [BTVersion] nvarchar(450) NULL, [FileNameID] int NULL, [BaseFileNameID] int NULL, [Flags] int NULL, [ModifiedDateTime] datetime NULL, [Revision] int NULL)
GO
CREATE TABLE [BtFormatBlobs] ([BlobID] int IDENTITY(1,1) PRIMARY KEY, [FormatGUID] uniqueidentifier NULL, [ChecksumAll] int NULL, [Blob] varbinary(max) NULL)
GO
CREATE TABLE [BtFormatFileNames] ([FileNameID] int IDENTITY(1,1) PRIMARY KEY, [Name] nvarchar(450) NULL, [SecondaryKey] varbinary(20) NULL)
GO
CREATE TABLE [BtObjectChecksums] ([ObjectChecksumID] int IDENTITY(1,1) PRIMARY KEY, [FormatID] int NULL, [ObjectNameID] int NULL, [ObjectTypeStringID] int NULL, [Value] int NULL)
GO
CREATE TABLE [BtObjectNames] ([ObjectNameID] int IDENTITY(1,1) PRIMARY KEY, [Name] nvarchar(450) NULL, [SecondaryKey] varbinary(20) NULL)
GO
CREATE TABLE [BtPrintJobNames] ([PrintJobNameID] int IDENTITY(1,1) PRIMARY KEY, [Name] nvarchar(450) NULL, [SecondaryKey] varbinary(20) NULL)
GO
CREATE TABLE [DsMaintenancePlans] ([PlanID] int IDENTITY(1,1) PRIMARY KEY, [Categories] int NULL, [DeviceName] nvarchar(450) NULL, [DoBackup] bit NULL, [DoPurge] bit NULL, [OlderThan] int NULL, [OlderThanUnits] int NULL, [SerializeFiles] bit NULL)
GO
CREATE TABLE [DsScheduledTasks] ([TaskID] int IDENTITY(1,1) PRIMARY KEY, [Name] nvarchar(450) NULL, [PlanID] int NULL, [Recurrence] int NULL, [ScheduledDayOfWeek] int NULL, [ScheduledTimeOfDay] datetime NULL, [NextScheduledTime] datetime NULL, [LastAttemptedTime] datetime NULL, [LastSuccessfulTime] datetime NULL, [LastAttemptPassed] bit NULL, [ErrorMessage] nvarchar(max) NULL)
GO
CREATE TABLE [MessageLog] ([MessageID] int IDENTITY(1,1) PRIMARY KEY, [GUID] uniqueidentifier NULL, [Number] int NULL, [EventDateTime] bigint NULL, [UTC] bigint NULL, [InstanceId] int NULL, [InstanceGUID] uniqueidentifier NULL, [SeverityStringID] int NULL, [CategoryStringID] int NULL, [ResponseStringID] int NULL, [ApplicationID] int NULL, [ServerID] int NULL, [MessageStringID] int NULL)
GO
CREATE TABLE [MessageStrings] ([StringId] int IDENTITY(1,1) PRIMARY KEY, [Text] nvarchar(450) NULL, [SecondaryKey] varbinary(20) NULL)
GO
CREATE TABLE [Printers] ([PrinterID] int IDENTITY(1,1) PRIMARY KEY, [Name] nvarchar(450) NULL, [Model] nvarchar(450) NULL, [Host] nvarchar(450) NULL, [Port] nvarchar(450) NULL, [Comment] nvarchar(450) NULL, [ComputerId] int NULL)
GO
CREATE TABLE [SystemData] ([DataID] int IDENTITY(1,1) PRIMARY KEY, [Name] nvarchar(450) NULL, [Value] varbinary(max) NULL, [ModifiedTime] bigint NULL)
GO
CREATE TABLE [Test] ([Id] int IDENTITY(1,1) PRIMARY KEY, [Value] smallint NULL)
GO
CREATE TABLE [StringResources] ([StringID] int IDENTITY(1,1) PRIMARY KEY, [Category] int NULL, [Text] nvarchar(450) NULL)
GO
CREATE TABLE [Servers] ([ServerID] int IDENTITY(1,1) PRIMARY KEY, [Name] nvarchar(256) NULL)
GO
IF OBJECT_ID(N'[DbSchemaVersion]') IS NULL CREATE TABLE [DbSchemaVersion] ([Version] int NOT NULL, [Build] nvarchar(50) NULL, [Applied] datetime NOT NULL DEFAULT GETDATE())
GO
INSERT INTO [DbSchemaVersion] ([Version]) VALUES (1)
GO
