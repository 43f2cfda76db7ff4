using System;
using System.IO;
using System.Threading;
using SqlServer;
using Xunit;

// DataAccess keeps one static connection for every instance, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BackEnd.Tests
{
    // Starts the SQL Server stand-in with Exam.sql on a free port and points EXAM_CONNECTION_STRING at it,
    // before any test touches DataAccess or StudentMapper.
    public class StandInFixture
    {
        public StandInFixture()
        {
            StandInServer server = new StandInServer(0, Path.Combine(AppContext.BaseDirectory, "Exam.sql"));
            new Thread(server.Serve) { IsBackground = true }.Start();
            Environment.SetEnvironmentVariable("EXAM_CONNECTION_STRING", "Data Source=127.0.0.1," + server.Port + ";Initial Catalog=Exam;User ID=sa;Password=ANY");
        }
    }

    [CollectionDefinition("Exam")]
    public class ExamCollection : ICollectionFixture<StandInFixture>
    {
    }
}
