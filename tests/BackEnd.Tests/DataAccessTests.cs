/*
 * Exercises DataAccess against the database the Exam collection fixture starts, and against a
 * second, separate database started once for this class to show that each DataAccess keeps its
 * own. Every test works only with rows under a fresh GUID-based name, so tests sharing one
 * database never see each other's rows. xUnit builds a new instance for each test and disposes it
 * afterwards. The tests cover Execute's success and error strings, the row counts from ModifyDB
 * and ExecuteTransaction, scalar reads through GetSingleDataItem, and procedure results through
 * GetDataSet.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using DataAccessTool;
using Xunit;

namespace BackEnd.Tests
{
    [Collection("Exam")]
    public class DataAccessTests : IDisposable
    {
        private const string InsertText = "INSERT INTO Students (StudentName, Class1, Status, EnteredDate, Ranking) VALUES (@name, @class1, @status, @enteredDate, @ranking)";
        private const string RankingText = "SELECT Ranking, StudentName FROM Students WHERE StudentName = @name";
        /// <summary>
        /// Static, so it starts once for the class; rows inserted through the default connection
        /// never reach this database, which is what the null and empty assertions below rely on.
        /// </summary>
        private static readonly string OtherDatabase = StandInFixture.Start();

        private readonly DataAccess _dataAccess = new DataAccess();
        /// <summary>
        /// The GUID's 32 hex characters make the name unique per test, and because they contain no
        /// quotes the name can be put straight into the DataTable.Select filter further down.
        /// </summary>
        private readonly string _name = "Barbara " + Guid.NewGuid().ToString("N");

        // The static calls leave the shared connection open; close it for the next test.
        public void Dispose()
        {
            _dataAccess.CloseConnection();
        }

        /// <summary>
        /// Fills all five placeholders of InsertText; only the name and ranking change between
        /// tests.
        /// </summary>
        private static SqlParameter[] Row(string name, int ranking)
        {
            return new[] { new SqlParameter("@name", name), new SqlParameter("@class1", "Algebra"), new SqlParameter("@status", "Active"),
                new SqlParameter("@enteredDate", new DateTime(2024, 9, 1)), new SqlParameter("@ranking", ranking) };
        }

        private static SqlParameter[] Name(string name)
        {
            return new[] { new SqlParameter("@name", name) };
        }

        [Fact]
        public void GetConnection_OpensTheDefaultDatabase_AndCloseConnectionClosesIt()
        {
            Assert.Equal(ConnectionState.Open, _dataAccess.GetConnection().State);
            Assert.Equal(ConnectionState.Closed, _dataAccess.CloseConnection().State);
        }

        [Fact]
        public void Execute_GivesSuccess_OrErrorWithTheServersMessage()
        {
            Assert.Equal("Success!", _dataAccess.Execute(CommandType.Text, InsertText, Row(_name, 4)));
            // GetSingleDataItem gives the first column of the first row, and RankingText puts
            // Ranking first, so the boxed 4 comes back.
            Assert.Equal(4, DataAccess.GetSingleDataItem(_dataAccess.GetConnection(), CommandType.Text, RankingText, Name(_name)));

            // Execute takes null parameters and returns "Error: " plus the server's message
            // instead of throwing; the test requires that message to quote the bad word.
            string result = _dataAccess.Execute(CommandType.Text, "SELEC nonsense", null);
            Assert.StartsWith("Error: ", result);
            Assert.Contains("SELEC", result);
        }

        [Fact]
        public void ModifyDB_ReturnsTheRowsAffected()
        {
            Assert.Equal(1, _dataAccess.ModifyDB(CommandType.Text, InsertText, Row(_name + " one", 1)));
            _dataAccess.Execute(CommandType.Text, InsertText, Row(_name + " two", 1));

            // The pattern name% matches both the " one" and " two" rows inserted above, so exactly
            // 2 rows change.
            int count = _dataAccess.ModifyDB(CommandType.Text, "UPDATE Students SET Ranking = @ranking WHERE StudentName LIKE @pattern",
                new[] { new SqlParameter("@ranking", 7), new SqlParameter("@pattern", _name + "%") });

            Assert.Equal(2, count);
        }

        [Fact]
        public void GetSingleDataItem_GivesTheFirstColumnOfTheFirstRow_OfAQueryOrAProcedure_OnTheConnectionGiven()
        {
            _dataAccess.Execute(CommandType.Text, InsertText, Row(_name, 5));
            using (SqlConnection other = new SqlConnection(OtherDatabase))
            {
                // The connection is passed in without being opened, so the test expects
                // GetSingleDataItem to work on a closed connection; null means the row is not in
                // this database.
                Assert.Null(DataAccess.GetSingleDataItem(other, CommandType.Text, RankingText, Name(_name)));
            }

            Assert.Equal(5, DataAccess.GetSingleDataItem(_dataAccess.GetConnection(), CommandType.Text, RankingText, Name(_name)));
            // The test requires the procedure's first column to equal the StudentID selected by
            // name below.
            object id = DataAccess.GetSingleDataItem(_dataAccess.GetConnection(), CommandType.StoredProcedure, "getStudentByName",
                new[] { new SqlParameter("@studentName", _name) });
            Assert.Equal(id, DataAccess.GetSingleDataItem(_dataAccess.GetConnection(), CommandType.Text, "SELECT StudentID FROM Students WHERE StudentName = @name", Name(_name)));
        }

        [Fact]
        public void EachDataAccess_KeepsItsOwnDatabase()
        {
            DataAccess other = new DataAccess(OtherDatabase);
            _dataAccess.Execute(CommandType.Text, InsertText, Row(_name, 3));

            Assert.Single(_dataAccess.GetDataSet("getStudentByName", new[] { new SqlParameter("@studentName", _name) }).Tables[0].Rows);
            Assert.Empty(other.GetDataSet("getStudentByName", new[] { new SqlParameter("@studentName", _name) }).Tables[0].Rows);
        }

        [Fact]
        public void GetDataSet_GivesTheProceduresRows_WithAndWithoutParameters()
        {
            _dataAccess.Execute(CommandType.Text, InsertText, Row(_name, 2));

            DataTable all = _dataAccess.GetDataSet("getAllStudents", null).Tables[0];
            Assert.Single(all.Select("StudentName = '" + _name + "'"));
            DataTable found = _dataAccess.GetDataSet("getStudentByName", new[] { new SqlParameter("@studentName", _name) }).Tables[0];
            Assert.Equal(_name, ((DataRow)Assert.Single(found.Rows))["StudentName"]);
        }

        [Fact]
        public void ExecuteTransaction_GivesRowsAffected_CommitKeepsAndRollbackUndoes()
        {
            // Both transactions are finished before the checks below, because SqlClient refuses a
            // command without a transaction while its connection has a local transaction pending.
            SqlTransaction kept = _dataAccess.GetConnection().BeginTransaction();
            Assert.Equal(1, DataAccess.ExecuteTransaction(kept, CommandType.Text, InsertText, Row(_name, 6)));
            kept.Commit();
            SqlTransaction undone = _dataAccess.GetConnection().BeginTransaction();
            Assert.Equal(1, DataAccess.ExecuteTransaction(undone, CommandType.Text, InsertText, Row(_name + " undone", 6)));
            undone.Rollback();

            // 6 shows that the committed row stayed, and null shows that the rolled-back row is
            // gone.
            Assert.Equal(6, DataAccess.GetSingleDataItem(_dataAccess.GetConnection(), CommandType.Text, RankingText, Name(_name)));
            Assert.Null(DataAccess.GetSingleDataItem(_dataAccess.GetConnection(), CommandType.Text, RankingText, Name(_name + " undone")));
        }
    }
}
