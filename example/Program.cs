/*
 * Runs StudentMapper through one full cycle against a single database and prints each step's
 * result: it inserts two students, lists them all, finds one by part of its name and again by ID,
 * updates it, deletes it, and finally checks that the ID no longer finds anyone.
 */
using System;
using StudentsBusiness;

namespace Example
{
    // Uses StudentMapper against the database that EXAM_CONNECTION_STRING names (see README.md).
    public class Program
    {
        public static void Main()
        {
            StudentMapper mapper = new StudentMapper();

            Student ada = new Student { StudentName = "Ada Lovelace", StudentDescriptionText = "Mathematics", Class1 = "Algebra", Class2 = "Logic", Status = "Active", EnteredDate = new DateTime(2024, 9, 1), Ranking = 1 };
            Student alan = new Student { StudentName = "Alan Turing", Class1 = "Computing", Status = "Active", EnteredDate = new DateTime(2024, 9, 2), Ranking = 2 };
            Console.WriteLine("Insert Ada: " + mapper.insertStudent(ada));
            Console.WriteLine("Insert Alan: " + mapper.insertStudent(alan));

            foreach (Student student in mapper.getAllStudents())
            {
                Console.WriteLine("Listed: " + Describe(student));
            }

            // getStudentByName matches part of the name, so "Tur" finds Alan; indexing with [0]
            // throws if the list comes back empty, for example when the insert above failed.
            Student found = mapper.getStudentByName("Tur")[0];
            Console.WriteLine("Found by part of the name \"Tur\": " + Describe(found));
            // StudentID is nullable and is filled in only when a student is read back, so the ID
            // is taken from the found row, not from the alan object that was inserted.
            Console.WriteLine("Found by ID " + found.StudentID + ": " + Describe(mapper.getStudentByID(found.StudentID.Value)));

            found.Status = "Graduated";
            found.Ranking = 5;
            Console.WriteLine("Update: " + mapper.updateStudent(found));
            Console.WriteLine("After the update: " + Describe(mapper.getStudentByID(found.StudentID.Value)));

            Console.WriteLine("Delete: " + mapper.deleteStudent(found.StudentID.Value));
            // getStudentByID gives null for an ID that no row has, and that null is what proves
            // the delete worked.
            Console.WriteLine("After the delete, found by ID: " + (mapper.getStudentByID(found.StudentID.Value) == null ? "nobody" : "still there"));
        }

        private static string Describe(Student student)
        {
            // Class2 is the only field given a placeholder; any other null field is concatenated
            // as an empty string.
            return student.StudentID + " " + student.StudentName + ", " + student.Class1 + ", " + (student.Class2 ?? "no second class") + ", " + student.Status + ", entered " + student.EnteredDate.ToString("yyyy-MM-dd") + ", ranking " + student.Ranking;
        }
    }
}
