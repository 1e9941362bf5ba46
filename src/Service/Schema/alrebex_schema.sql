-- AlreBex application database: the tables the command handlers read and write.

CREATE TABLE IF NOT EXISTS Users (Logon TEXT PRIMARY KEY, FirstName TEXT, LastName TEXT, IsMtUser INTEGER NOT NULL DEFAULT 0);
CREATE TABLE IF NOT EXISTS UsersPasswords (Logon TEXT PRIMARY KEY, NTPasswordAnsi TEXT);
CREATE TABLE IF NOT EXISTS UserRights (Id INTEGER PRIMARY KEY, Logon TEXT NOT NULL, [Right] TEXT NOT NULL);
CREATE TABLE IF NOT EXISTS Sites (Id INTEGER PRIMARY KEY, Title TEXT);

CREATE TABLE IF NOT EXISTS ServiceLogs (Id INTEGER PRIMARY KEY, ServiceId TEXT, ServiceTimeClocked TEXT, State INTEGER, Verbosity TEXT, ServiceLogUploadTime TEXT);
CREATE TABLE IF NOT EXISTS Errorlog (Id INTEGER PRIMARY KEY, Number TEXT, ThreadId TEXT, DateTime TEXT, CodeApp TEXT, CodeVersion TEXT, Verbosity TEXT, Comment TEXT, [User] TEXT, Error TEXT, Exception TEXT, CodeBuildDate TEXT, CodeRunningPath TEXT, Pid TEXT, CallerClassName TEXT, CallerMethodName TEXT, ThrowerClassName TEXT, ThrowerMehodName TEXT, StackTrace TEXT, CodeErrorLineNo TEXT);
CREATE TABLE IF NOT EXISTS ReportsText (Id INTEGER PRIMARY KEY, Logon TEXT, CreatedUtc TEXT, DateTime TEXT, TxtContent TEXT);

CREATE TABLE IF NOT EXISTS ListValues (ListName TEXT NOT NULL, Value TEXT NOT NULL, SortOrder INTEGER NOT NULL DEFAULT 0);

CREATE TABLE IF NOT EXISTS Patients (PatientId TEXT PRIMARY KEY, CenId TEXT, FullName TEXT, FullAdress TEXT, FirstName TEXT, LastName TEXT, OrginalCenId TEXT, OrginalMrn TEXT, BirthDate TEXT);
CREATE TABLE IF NOT EXISTS DictationTopics (Id TEXT PRIMARY KEY, CreatedUTC TEXT, PerformedBy TEXT, Priority INTEGER);
CREATE TABLE IF NOT EXISTS ResourceLinks (ResourceLinkId TEXT, ResourceType TEXT, ForeignId TEXT, InboundReportId TEXT, DictationInstructionId TEXT);

CREATE TABLE IF NOT EXISTS WorkList (Id TEXT, DictationId TEXT, CreatedBy TEXT, PerformedBy TEXT, CreatedUTC TEXT, ModifiedUTC TEXT, Duration INTEGER, SiteId INTEGER, SiteTitle TEXT, DictationTopicId TEXT, ResourceLinkId TEXT, WorkFlowState TEXT, CMS_SendState TEXT, Orphan TEXT DEFAULT 'No', Removed TEXT DEFAULT 'No', Moved TEXT DEFAULT 'No');
CREATE TABLE IF NOT EXISTS WorkList3 (Id TEXT, DictationId TEXT, CreatedBy TEXT, PerformedBy TEXT, CreatedUTC TEXT, ModifiedUTC TEXT, Duration INTEGER, SiteId INTEGER, SiteTitle TEXT, DictationTopicId TEXT, ResourceLinkId TEXT, WorkFlowState TEXT, CMS_SendState TEXT, Orphan TEXT, Removed TEXT, Moved TEXT);
-- The workstack refresh fills WorkList7's first columns; the data list also reads an entry's site, patient and variation.
CREATE TABLE IF NOT EXISTS WorkList7 (DictationId TEXT, CreatedUTC TEXT, ModifiedUTC TEXT, Duration INTEGER, CreatedBy TEXT, Id TEXT, PerformedBy TEXT, SiteTitle TEXT, wlCount INTEGER, DictCreatedUTC TEXT, WorkFlowState TEXT, CMS_SendState TEXT,
    SiteId INTEGER, CenId TEXT, WariId TEXT, Wariancja TEXT, Pesel TEXT);

CREATE TABLE IF NOT EXISTS MtInboundTest (Id TEXT, InboundReportId TEXT, WorkflowStatus TEXT, PredefinedReportId TEXT, VersionNo INTEGER, DictationText TEXT, DictationSize INTEGER, PrintableText TEXT, ReportTitle TEXT, NumberOfLines INTEGER, DocxContent BLOB, TxtContent TEXT, AdditionalInfo TEXT, WorkDescription TEXT, TemplateName TEXT, FirstLetter TEXT, SignLevels INTEGER, ModifiedUtc TEXT, CustomDictatorCode TEXT, CustomDictatorDestinationCode TEXT, ImageContent BLOB, AudioContent BLOB);
-- A report copied into MtReport was created when it was last written: CreatedUtc follows ModifiedUtc.
CREATE TABLE IF NOT EXISTS MtReport (Id TEXT, WorkflowStatus TEXT, PredefinedReportId TEXT, VersionNo INTEGER, DictationText TEXT, DictationSize INTEGER, PrintableText TEXT, ReportTitle TEXT, NumberOfLines INTEGER, DocxContent BLOB, TxtContent TEXT, AdditionalInfo TEXT, WorkDescription TEXT, TemplateName TEXT, FirstLetter TEXT, SignLevels INTEGER, ModifiedUtc TEXT, CustomDictatorCode TEXT, CustomDictatorDestinationCode TEXT, ImageContent BLOB, AudioContent BLOB, ResourceLinkId TEXT, PatientId TEXT,
    CreatedUtc TEXT GENERATED ALWAYS AS (ModifiedUtc));
CREATE TABLE IF NOT EXISTS DictationInstruction (Id TEXT, DictationInstructionId TEXT, WorkflowStatus TEXT, PredefinedReportId TEXT, VersionNo INTEGER, DictationText TEXT, DictationSize INTEGER, PrintableText TEXT, ReportTitle TEXT, NumberOfLines INTEGER, DocxContent BLOB, TxtContent TEXT, AdditionalInfo TEXT, WorkDescription TEXT, TemplateName TEXT, FirstLetter TEXT, SignLevels INTEGER, ModifiedUtc TEXT, CustomDictatorCode TEXT, CustomDictatorDestinationCode TEXT, ImageContent BLOB, AudioContent BLOB);
CREATE TABLE IF NOT EXISTS SeeInstruction (Id TEXT, WorkflowStatus TEXT, PredefinedReportId TEXT, VersionNo INTEGER, DictationText TEXT, DictationSize INTEGER, PrintableText TEXT, ReportTitle TEXT, NumberOfLines INTEGER, DocxContent BLOB, TxtContent TEXT, AdditionalInfo TEXT, WorkDescription TEXT, TemplateName TEXT, FirstLetter TEXT, SignLevels INTEGER, ModifiedUtc TEXT, CustomDictatorCode TEXT, CustomDictatorDestinationCode TEXT, ImageContent BLOB, AudioContent BLOB, ApplicationData TEXT);
CREATE TABLE IF NOT EXISTS WorkListDetails (Id TEXT, DictationId TEXT, CreatedBy TEXT, PerformedBy TEXT, CreatedUTC TEXT, ModifiedUTC TEXT, Duration INTEGER, SiteId INTEGER, SiteTitle TEXT, DictationTopicId TEXT, ResourceLinkId TEXT, WorkFlowState TEXT, CMS_SendState TEXT, Orphan TEXT, Removed TEXT, Moved TEXT,
    na TEXT, DTCreatedUTC TEXT, DTPerformedBy TEXT, ReportTitle TEXT, NumberOfLines INTEGER, WorkFlowStatus TEXT, SignLevels INTEGER, PredefinedReportId TEXT, WorkDescription TEXT, FullName TEXT, FullAdress TEXT, CenId TEXT, FirstName TEXT, LastName TEXT, OrginalCenId TEXT, OrginalMrn TEXT, DTPriority INTEGER, DictationText TEXT, DADate TEXT, WLDate TEXT, AudioContent BLOB, Status INTEGER, SiteTitle2 TEXT);
