using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using DataAccessTool;

namespace StudentsBusiness
{
    /// <summary>
    /// Maps Student objects to the Exam database's stored procedures; every call goes through the
    /// one DataAccess instance created with this mapper.
    /// </summary>
    public class StudentMapper
    {
        // Connection string to the Exam database
        private static readonly string _connectionString = Environment.GetEnvironmentVariable("EXAM_CONNECTION_STRING") ?? @"Data Source=dbserver.example\SQLEXPRESS;Initial Catalog=Exam;Integrated Security=True";

        // Initialize a DataAccess object with the connection string
        DataAccess _da = new DataAccess(_connectionString);

        // Constructor
        public StudentMapper()
        {
            // Call the GetConnection() method within DataAccess class
            _da.GetConnection();
        }

        // Delete a student
        public string deleteStudent(int studentID)
        {
            // Build incoming parameter
            SqlParameter[] paramArray = new SqlParameter[1];  // size equals to the number of parameters to be sent

            // The parameter names must match the stored procedure's parameter names, and the array
            // size must match the number of parameters filled in, or the unfilled slots stay null.
            paramArray[0] = new SqlParameter("studentID", studentID);

            // Execute
            return _da.Execute(CommandType.StoredProcedure, "deleteStudent", paramArray);
        }

        // search all students
        public List<Student> getAllStudents()
        {
            // declare/initialize the array list to hold all students
            List<Student> allStudentsArrayList = new List<Student>();

            // Execute the stored procedure to get the whole list of students
            DataSet dataSet = _da.GetDataSet("getAllStudents", null);

            // Convert the DataTable to arraylist
            foreach (DataRow incomingStudentRecord in dataSet.Tables[0].Rows)
            {
                // Each row must carry every column the Student(DataRow) constructor reads, so the
                // procedure's result set decides whether this line throws.
                Student nextStudent = new Student(incomingStudentRecord);
                allStudentsArrayList.Add(nextStudent);  //add it to the array list
            }

            // Return the arraylist with all students
            return allStudentsArrayList;
        }

        // Search a student by ID
        public Student getStudentByID(int studentID)
        {
            // Build param array
            SqlParameter[] paramArray = new SqlParameter[1];

            // Only the first row is used below, so if the procedure returns more than one row for
            // an ID, the rest are ignored.
            paramArray[0] = new SqlParameter("studentID", studentID);

            // Execute stored procedure
            DataSet dataSet = _da.GetDataSet("getStudentByID", paramArray);

            // Convert dataTable to student object and return it
            if (dataSet.Tables[0].Rows.Count > 0)
            {
                // A lookup that finds nothing returns null rather than throwing, so callers must
                // check for null.
                return new Student(dataSet.Tables[0].Rows[0]);
            }
            else
            {
                // Not found
                return null;
            }
        }

        // Insert a student
        public string insertStudent(Student newStudent)
        {
            // Build param array
            SqlParameter[] paramArray = new SqlParameter[11];

            // Name, class1, status, date and ranking are passed as-is, so a null name or class1
            // reaches the procedure without the DBNull substitution used for the optional fields.
            paramArray[0] = new SqlParameter("studentName", newStudent.StudentName);

            paramArray[1] = new SqlParameter("studentDescriptionText", SqlDbType.VarChar);
            // The null-coalescing sends DBNull when the description is null, since a parameter
            // whose Value is null is not sent at all and the procedure would then fall back to its
            // default or fail.
            paramArray[1].Value = (object)newStudent.StudentDescriptionText ?? DBNull.Value;

            paramArray[2] = new SqlParameter("class1", newStudent.Class1);

            // The type is given up front because DBNull carries no type from which SqlParameter
            // could infer one.
            paramArray[3] = new SqlParameter("class2", SqlDbType.VarChar);
            paramArray[3].Value = (object)newStudent.Class2 ?? DBNull.Value;

            paramArray[4] = new SqlParameter("class3", SqlDbType.VarChar);
            paramArray[4].Value = (object)newStudent.Class3 ?? DBNull.Value;

            paramArray[5] = new SqlParameter("class4", SqlDbType.VarChar);
            paramArray[5].Value = (object)newStudent.Class4 ?? DBNull.Value;

            paramArray[6] = new SqlParameter("class5", SqlDbType.VarChar);
            paramArray[6].Value = (object)newStudent.Class5 ?? DBNull.Value;

            paramArray[7] = new SqlParameter("studentImage", SqlDbType.VarChar);
            paramArray[7].Value = (object)newStudent.StudentImage ?? DBNull.Value;

            paramArray[8] = new SqlParameter("status", newStudent.Status);
            paramArray[9] = new SqlParameter("enteredDate", newStudent.EnteredDate);
            paramArray[10] = new SqlParameter("ranking", newStudent.Ranking);

            // Execute
            return _da.Execute(CommandType.StoredProcedure, "insertStudent", paramArray);
        }

        // Update a student
        public string updateStudent(Student modStudent)
        {
            // Build param array
            SqlParameter[] paramArray = new SqlParameter[12];

            // Unlike insert, update sends the ID first; a Student built with the parameterless
            // constructor has a null ID here.
            paramArray[0] = new SqlParameter("studentID", modStudent.StudentID);
            paramArray[1] = new SqlParameter("studentName", modStudent.StudentName);

            paramArray[2] = new SqlParameter("studentDescriptionText", SqlDbType.VarChar);
            paramArray[2].Value = (object)modStudent.StudentDescriptionText ?? DBNull.Value;

            paramArray[3] = new SqlParameter("class1", modStudent.Class1);

            paramArray[4] = new SqlParameter("class2", SqlDbType.VarChar);
            paramArray[4].Value = (object)modStudent.Class2 ?? DBNull.Value;

            paramArray[5] = new SqlParameter("class3", SqlDbType.VarChar);
            paramArray[5].Value = (object)modStudent.Class3 ?? DBNull.Value;

            paramArray[6] = new SqlParameter("class4", SqlDbType.VarChar);
            paramArray[6].Value = (object)modStudent.Class4 ?? DBNull.Value;

            paramArray[7] = new SqlParameter("class5", SqlDbType.VarChar);
            paramArray[7].Value = (object)modStudent.Class5 ?? DBNull.Value;

            paramArray[8] = new SqlParameter("studentImage", SqlDbType.VarChar);
            paramArray[8].Value = (object)modStudent.StudentImage ?? DBNull.Value;

            paramArray[9] = new SqlParameter("status", modStudent.Status);
            paramArray[10] = new SqlParameter("enteredDate", modStudent.EnteredDate);
            paramArray[11] = new SqlParameter("ranking", modStudent.Ranking);

            // Execute
            return _da.Execute(CommandType.StoredProcedure, "updateStudent", paramArray);
        }
/// <summary>
/// Returns an empty list, never null, when no student matches; matching rules such as partial names
/// are decided by the procedure.
/// </summary>
public List<Student> getStudentByName(string searchName)
{
    // Create a parameter array to pass to the stored procedure
    SqlParameter[] paramArray = new SqlParameter[1];

    // Assign the search parameter
    paramArray[0] = new SqlParameter("studentName", searchName);

    // Create a list to store the retrieved students
    List<Student> studentList = new List<Student>();

    // Execute the stored procedure to get the students matching the search name
    DataSet dataSet = _da.GetDataSet("getStudentByName", paramArray);

    // Populate the list with the retrieved data
    foreach (DataRow incomingRecord in dataSet.Tables[0].Rows)
    {
        // Rows are converted in the order the procedure returns them.
        Student student = new Student(incomingRecord);
        studentList.Add(student);
    }

    // Return the list of students
    return studentList;
}

    }

}
