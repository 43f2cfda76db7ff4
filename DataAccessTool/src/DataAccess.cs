using System;
using System.Data;
using System.Data.SqlClient;

namespace DataAccessTool
{
    public class DataAccess
    {
        //Create a default connection to use to access any database.
        private static readonly string _defaultConnectionString = Environment.GetEnvironmentVariable("EXAM_CONNECTION_STRING") ?? @"Data Source=db-server.example\SQLEXPRESS;Initial Catalog=Exam;Integrated Security=True";
        private static SqlConnection _defaultDataConnection = new SqlConnection(_defaultConnectionString);
        //Create a connection that can be changed if needed to use a different database.
        
        private SqlConnection _dataConnection;

        //default constructor sets connection to default connection
        public DataAccess()
        {
            _dataConnection = _defaultDataConnection;
        }

        //Provide a constructor that ask what connection you want to use.
        //Set as a string.
        public DataAccess(string customConnectionString)
        {
            _dataConnection = new SqlConnection(customConnectionString);
        }
        //Provide a way to open up the connection.
        public SqlConnection GetConnection()
        {
            try
            {
                // Open throws if the connection is already open; the exception is only written to
                // the console, so the caller still gets the connection back either way.
                _dataConnection.Open();
            }
            catch (Exception e)
            {
                Console.WriteLine("Error: " + e.Message);
            }
            return _dataConnection;
        }

        //Provide a way to close the connection.
        public SqlConnection CloseConnection()
        {
            try
            {
                _dataConnection.Close();
            }
            catch (Exception e)
            {
                Console.WriteLine("Error: " + e.Message);
            }
            return _dataConnection;
        }

        //Modifying Database - INSERT, UPDATE, DELETE, procedure that inserts, updates, or deletes
        public int ModifyDB( CommandType commandType, string commandText, SqlParameter[] commandParameters)
        {
            SqlCommand cmd = new SqlCommand();
            GetConnection();
            PrepareCommand(_dataConnection, cmd, null, commandType, commandText, commandParameters);
            int result = cmd.ExecuteNonQuery();
            cmd.Parameters.Clear();
            _dataConnection.Close();
            return result;
        }

        //DataReader that returns a single item
        public static object GetSingleDataItem(SqlConnection connection, CommandType commandType, string commandText, SqlParameter[] commandParameters)
        {
            SqlCommand command = new SqlCommand();
            PrepareCommand(connection, command, null, commandType, commandText, commandParameters);
            object result = command.ExecuteScalar();
            command.Parameters.Clear();
            return result;
        }

        //Get DataSet, use when SqlDataAdapter is needed WILL NOT WORK WITH SqlTransaction
        public DataSet GetDataSet( string commandText, SqlParameter[] commandParameters)
        {
            SqlCommand cmd = new SqlCommand();
            DataSet ds = new DataSet();
            GetConnection();
            // Always runs commandText as a stored procedure name.
            PrepareCommand(_dataConnection, cmd, null, CommandType.StoredProcedure, commandText, commandParameters);
            SqlDataAdapter adp = new SqlDataAdapter(cmd);
            adp.Fill(ds);
            _dataConnection.Close();
            // Parameters are cleared so the same SqlParameter objects can be added to another
            // command, since a parameter may belong to only one collection at a time.
            cmd.Parameters.Clear();
            return ds;
        }

        //Any SQL Statement, that can accept a DataTransaction; like updating and deleting
        public static int ExecuteTransaction(SqlTransaction transaction, CommandType commandType, string commandText, SqlParameter[] commandParameters)
        {
            SqlCommand cmd = new SqlCommand();
            PrepareCommand(transaction.Connection, cmd, transaction, commandType, commandText, commandParameters);
            int val = cmd.ExecuteNonQuery();
            cmd.Parameters.Clear();
            return val;
        }

        //prepare the command and connection you are using
        private static void PrepareCommand(SqlConnection connection, SqlCommand command, SqlTransaction transaction, CommandType commandType, string commandText, SqlParameter[] commandParameters)
        {
            // Opens the connection only when fully Closed, so a Broken connection is passed on as is.
            if(connection.State == ConnectionState.Closed)
            {
                connection.Open();
            }
            command.Connection = connection;
            command.CommandText = commandText;
            if(transaction != null)
            {
                command.Transaction = transaction;
            }
            command.CommandType = commandType;
            if (commandParameters != null)
            {
                AttachParameters(command, commandParameters);
            }
        }

        //A catch all that does all the actions specified within the one call to the database.
        public string Execute(CommandType type, string cmdText, SqlParameter[] cmdParams)
        {
            try
            {
                GetConnection();
                SqlCommand cmd = new SqlCommand();
                PrepareCommand(_dataConnection, cmd, null, type, cmdText, cmdParams);
                cmd.ExecuteNonQuery();
                CloseConnection();
                return "Success!";
            }
            catch(Exception e)
            {
                // Any failure comes back as text rather than an exception, and the connection
                // stays open when the error happens after it is opened.
                return "Error: " + e.Message;
            }
            
            

        }

        //Attaches the parameters to the command if any SQL parameters are needed.

        private static void AttachParameters(SqlCommand command, SqlParameter[] commandParameters)
        {
            foreach (SqlParameter p in commandParameters)
            {
                command.Parameters.Add(p);
            }
        }
    }
}
