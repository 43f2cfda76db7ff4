using System;
using System.IO;
using System.Threading;
using SqlServer;
using Xunit;

// Every DataAccess() shares the default connection, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BackEnd.Tests
{
    // Starts the SQL Server stand-in with Exam.sql on a free port and points EXAM_CONNECTION_STRING at it,
    // before any test touches DataAccess or StudentMapper.
    public class StandInFixture
    {
        public StandInFixture()
        {
            Environment.SetEnvironmentVariable("EXAM_CONNECTION_STRING", Start());
        }

        // Each stand-in started is a database of its own; this gives its connection string.
        public static string Start()
        {
            StandInServer server = new StandInServer(0, Path.Combine(AppContext.BaseDirectory, "Exam.sql"));
            new Thread(server.Serve) { IsBackground = true }.Start();
            return "Data Source=127.0.0.1," + server.Port + ";Initial Catalog=Exam;User ID=sa;Password=ANY";
        }
    }

    [CollectionDefinition("Exam")]
    public class ExamCollection : ICollectionFixture<StandInFixture>
    {
    }
}
