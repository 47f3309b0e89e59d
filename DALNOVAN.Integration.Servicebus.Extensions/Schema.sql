-- The tables that message logging (RequestResponseHandlerExtensions) writes to.
CREATE TABLE dbo.Message (MessageId nvarchar(max), EncodedString nvarchar(max), MessageName nvarchar(max), OrganizationName nvarchar(max), MessageType nvarchar(max), ParentMessageName nvarchar(max));
CREATE TABLE dbo.MessageState (MessageId nvarchar(max), RetryCount int, State nvarchar(max));
CREATE TABLE dbo.[Transaction] (TransactionId nvarchar(max), MessageId nvarchar(max), StartTime nvarchar(max), EndTime nvarchar(max), Result nvarchar(max));
CREATE TABLE dbo.Failure (FailureId nvarchar(max), TransactionId nvarchar(max), Reason nvarchar(max), Detail nvarchar(max));
