-- The service log: sp_TPA_InsertServiceLog adds a row and returns its id; SP_UpdateLogs writes the reply into it.
CREATE TABLE ServiceLog (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    RequestUri NVARCHAR(2000),
    RequestMessage NVARCHAR(MAX),
    ResponseMessage NVARCHAR(MAX)
);
GO
CREATE PROCEDURE sp_TPA_InsertServiceLog
    @RequestUri NVARCHAR(2000),
    @RequestMessage NVARCHAR(MAX)
AS
BEGIN
    INSERT INTO ServiceLog (RequestUri, RequestMessage) VALUES (@RequestUri, @RequestMessage);
    SELECT SCOPE_IDENTITY();
END
GO
CREATE PROCEDURE SP_UpdateLogs
    @Id INT,
    @ResMessage NVARCHAR(MAX)
AS
BEGIN
    UPDATE ServiceLog SET ResponseMessage = @ResMessage WHERE Id = @Id;
END
GO
