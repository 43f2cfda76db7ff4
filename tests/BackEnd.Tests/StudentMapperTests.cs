/*
 * Exercises StudentMapper's insert, listing, lookups, update and delete against the fixture's
 * database. NewStudent gives each student a GUID-suffixed name, and Insert reads the row back by
 * that name, so each test continues with the stored StudentID and values rather than the object it
 * built. Because all tests share one database, each one checks only its own rows or compares
 * counts taken before and after.
 */
using System;
using System.Collections.Generic;
using StudentsBusiness;
using Xunit;

namespace BackEnd.Tests
{
    [Collection("Exam")]
    public class StudentMapperTests
    {
        private readonly StudentMapper _mapper = new StudentMapper();

        // A student with a name no other test uses and every optional field null.
        private static Student NewStudent(string name)
        {
            // The 10:30 time of day lets the insert test check that the time survives the round
            // trip, not just the date.
            return new Student { StudentName = name + " " + Guid.NewGuid().ToString("N"), Class1 = "Algebra", Status = "Active", EnteredDate = new DateTime(2024, 9, 1, 10, 30, 0), Ranking = 3 };
        }

        private Student Insert(Student student)
        {
            Assert.Equal("Success!", _mapper.insertStudent(student));
            // Assert.Single also proves the name is unique; the student returned carries the
            // StudentID the database assigned.
            return Assert.Single(_mapper.getStudentByName(student.StudentName));
        }

        [Fact]
        public void InsertStudent_StoresEveryField()
        {
            Student student = NewStudent("Ada");
            student.StudentDescriptionText = "Mathematics";
            student.Class2 = "Logic";
            student.Class3 = "Geometry";
            student.Class4 = "Physics";
            student.Class5 = "Music";
            student.StudentImage = "ada.png";

            Student stored = Insert(student);

            Assert.NotNull(stored.StudentID);
            Assert.Equal(new[] { student.StudentName, "Mathematics", "Algebra", "Logic", "Geometry", "Physics", "Music", "ada.png", "Active" },
                new[] { stored.StudentName, stored.StudentDescriptionText, stored.Class1, stored.Class2, stored.Class3, stored.Class4, stored.Class5, stored.StudentImage, stored.Status });
            Assert.Equal(student.EnteredDate, stored.EnteredDate);
            Assert.Equal(3, stored.Ranking);
        }

        [Fact]
        public void InsertStudent_WithoutName_GivesErrorAndAddsNoRow()
        {
            // Comparing counts works only because tests run one at a time, so no other test
            // inserts in between.
            int before = _mapper.getAllStudents().Count;
            Student student = NewStudent("Nameless");
            student.StudentName = null;

            Assert.StartsWith("Error: ", _mapper.insertStudent(student));
            Assert.Equal(before, _mapper.getAllStudents().Count);
        }

        [Fact]
        public void GetAllStudents_ReturnsEveryRow_WithNullOptionalFields()
        {
            Student first = Insert(NewStudent("Alan"));
            Student second = NewStudent("Grace");
            second.Class2 = "Compilers";
            second = Insert(second);

            List<Student> all = _mapper.getAllStudents();

            // Looking a student up by ID in the full list checks that the row appears exactly once
            // and that nulls come back as null, not as empty strings.
            Student listed = Assert.Single(all, s => s.StudentID == first.StudentID);
            Assert.Null(listed.StudentDescriptionText);
            Assert.Null(listed.Class2);
            Assert.Null(listed.StudentImage);
            Assert.Equal("Compilers", Assert.Single(all, s => s.StudentID == second.StudentID).Class2);
        }

        [Fact]
        public void GetStudentByID_FindsTheStudent_OrNullForAnUnknownID()
        {
            Student stored = Insert(NewStudent("Edsger"));

            Assert.Equal(stored.StudentName, _mapper.getStudentByID(stored.StudentID.Value).StudentName);
            // An ID that no row has gives null rather than throwing.
            Assert.Null(_mapper.getStudentByID(-1));
        }

        [Fact]
        public void GetStudentByName_MatchesPartOfTheName_OrGivesAnEmptyList()
        {
            string tag = Guid.NewGuid().ToString("N");
            Student first = NewStudent("Barbara " + tag);
            Student second = NewStudent("Donald " + tag);
            Insert(first);
            Insert(second);

            // Characters 4 to 23 of the 32-character tag appear only inside these two names, so
            // partial matching finds both, and the test expects them in insertion order.
            List<Student> found = _mapper.getStudentByName(tag.Substring(4, 20));

            Assert.Equal(new[] { first.StudentName, second.StudentName }, found.ConvertAll(s => s.StudentName));
            // The name contains the tag, but no stored name contains "nobody ", so the result is
            // an empty list, not null.
            Assert.Empty(_mapper.getStudentByName("nobody " + tag));
        }

        [Fact]
        public void UpdateStudent_ChangesTheRow()
        {
            Student stored = Insert(NewStudent("Linus"));
            stored.Status = "Graduated";
            stored.Class2 = "Kernels";
            stored.Ranking = 9;

            Assert.Equal("Success!", _mapper.updateStudent(stored));

            Student updated = _mapper.getStudentByID(stored.StudentID.Value);
            // Status and Class2 are read back through getStudentByID, so the update must have
            // written the row, not just changed the object.
            Assert.Equal(new[] { "Graduated", "Kernels" }, new[] { updated.Status, updated.Class2 });
            Assert.Equal(9, updated.Ranking);
        }

        [Fact]
        public void DeleteStudent_RemovesTheRow()
        {
            Student stored = Insert(NewStudent("Ken"));

            Assert.Equal("Success!", _mapper.deleteStudent(stored.StudentID.Value));
            Assert.Null(_mapper.getStudentByID(stored.StudentID.Value));
        }
    }
}
