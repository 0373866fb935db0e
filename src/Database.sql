-- The posting account and the links that TwittiBot posts, read and marked through the three
-- procedures below. Plain T-SQL that SQLite runs too, so stubs/SqlServer runs this very file.
CREATE TABLE TwitterClients (
	UserName nvarchar(50) PRIMARY KEY,
	Password nvarchar(50) NOT NULL
);
CREATE TABLE RelationshipLinks (
	ID int PRIMARY KEY,
	Title nvarchar(200) NOT NULL,
	URL nvarchar(400) NOT NULL,
	DateLastTweeted datetime NULL
);
GO
CREATE PROCEDURE usp_GetTwitterClients
AS
SELECT UserName, Password FROM TwitterClients
GO
CREATE PROCEDURE usp_GetRelationshipLinks
AS
SELECT ID, Title, URL FROM RelationshipLinks
GO
CREATE PROCEDURE usp_UpdateRelationshipsDateLastTweeted
	@ID int
AS
UPDATE RelationshipLinks SET DateLastTweeted = CURRENT_TIMESTAMP WHERE ID = @ID
GO
