CREATE TABLE Students (
    StudentID INT IDENTITY(1,1) PRIMARY KEY,
    StudentName VARCHAR(100) NOT NULL,
    StudentDescriptionText VARCHAR(500) NULL,
    Class1 VARCHAR(50) NOT NULL,
    Class2 VARCHAR(50) NULL,
    Class3 VARCHAR(50) NULL,
    Class4 VARCHAR(50) NULL,
    Class5 VARCHAR(50) NULL,
    StudentImage VARCHAR(255) NULL,
    Status VARCHAR(50) NOT NULL,
    EnteredDate DATETIME NOT NULL,
    Ranking INT NOT NULL
)
GO

CREATE PROCEDURE getAllStudents
AS
SELECT * FROM Students
GO

CREATE PROCEDURE getStudentByID
    @studentID INT
AS
SELECT * FROM Students WHERE StudentID = @studentID
GO

CREATE PROCEDURE getStudentByName
    @studentName VARCHAR(100)
AS
SELECT * FROM Students WHERE StudentName LIKE CONCAT('%', @studentName, '%')
GO

CREATE PROCEDURE insertStudent
    @studentName VARCHAR(100),
    @studentDescriptionText VARCHAR(500),
    @class1 VARCHAR(50),
    @class2 VARCHAR(50),
    @class3 VARCHAR(50),
    @class4 VARCHAR(50),
    @class5 VARCHAR(50),
    @studentImage VARCHAR(255),
    @status VARCHAR(50),
    @enteredDate DATETIME,
    @ranking INT
AS
INSERT INTO Students (StudentName, StudentDescriptionText, Class1, Class2, Class3, Class4, Class5, StudentImage, Status, EnteredDate, Ranking)
VALUES (@studentName, @studentDescriptionText, @class1, @class2, @class3, @class4, @class5, @studentImage, @status, @enteredDate, @ranking)
GO

CREATE PROCEDURE updateStudent
    @studentID INT,
    @studentName VARCHAR(100),
    @studentDescriptionText VARCHAR(500),
    @class1 VARCHAR(50),
    @class2 VARCHAR(50),
    @class3 VARCHAR(50),
    @class4 VARCHAR(50),
    @class5 VARCHAR(50),
    @studentImage VARCHAR(255),
    @status VARCHAR(50),
    @enteredDate DATETIME,
    @ranking INT
AS
UPDATE Students
SET StudentName = @studentName, StudentDescriptionText = @studentDescriptionText, Class1 = @class1, Class2 = @class2, Class3 = @class3,
    Class4 = @class4, Class5 = @class5, StudentImage = @studentImage, Status = @status, EnteredDate = @enteredDate, Ranking = @ranking
WHERE StudentID = @studentID
GO

CREATE PROCEDURE deleteStudent
    @studentID INT
AS
DELETE FROM Students WHERE StudentID = @studentID
GO
