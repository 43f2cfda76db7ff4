/*
 * Holds one student record in memory: an optional ID, a name, an optional description, five class
 * slots, an image reference, a status, an entry date and a ranking. It is either built empty and
 * filled through its properties, or filled in one step from a DataRow whose column names match the
 * property names. Nullable columns become C# null; the other columns are cast directly, so the row
 * must carry all twelve columns with matching types.
 */
using System;
using System.Data;

namespace StudentsBusiness
{
    public class Student
    {
        // attributes (data members)
        private int? _studentID;
        private string _studentName;
        private string _studentDescriptionText;
        /// <summary>
        /// Class1 is read from the row with a direct cast, while Class2 to Class5 may come back as
        /// null.
        /// </summary>
        private string _class1;
        private string _class2;
        private string _class3;
        private string _class4;
        private string _class5;
        private string _studentImage;
        private string _status;
        /// <summary>
        /// Non-nullable, so an unset date stays DateTime.MinValue rather than null.
        /// </summary>
        private DateTime _enteredDate;
        private int _ranking;

        //Properties
        public int? StudentID
        {
            get { return _studentID; }
            set { _studentID = value; }
        }

        public string StudentName
        {
            get { return _studentName; }
            set { _studentName = value; }
        }

        public string StudentDescriptionText
        {
            get { return _studentDescriptionText; }
            set { _studentDescriptionText = value; }
        }

        public string Class1
        {
            get { return _class1; }
            set { _class1 = value; }
        }

        public string Class2
        {
            get { return _class2; }
            set { _class2 = value; }
        }

        public string Class3
        {
            get { return _class3; }
            set { _class3 = value; }
        }

        public string Class4
        {
            get { return _class4; }
            set { _class4 = value; }
        }

        public string Class5
        {
            get { return _class5; }
            set { _class5 = value; }
        }

        public string StudentImage
        {
            get { return _studentImage; }
            set { _studentImage = value; }
        }

        public string Status
        {
            get { return _status; }
            set { _status = value; }
        }

        public DateTime EnteredDate
        {
            get { return _enteredDate; }
            set { _enteredDate = value; }
        }

        public int Ranking
        {
            get { return _ranking; }
            set { _ranking = value; }
        }

        // methods
        // default (parameterless constructor) - Important to have it!
        public Student()
        {
            // StudentID stays null until one is assigned. EnteredDate and Ranking are not set
            // here, so they keep DateTime.MinValue and 0.
            _studentID = null;
            _studentDescriptionText = null;
            _class2 = null;
            _class3 = null;
            _class4 = null;
            _class5 = null;
            _studentImage = null;
        }

        // Constructor with DataRow parameter
        public Student(DataRow incomingRecord)
        {
            // These direct casts throw if the column holds DBNull or another type, so StudentID,
            // StudentName, Class1, Status, EnteredDate and Ranking must be non-null. A column
            // missing from the row throws too.
            _studentID = (int)incomingRecord["StudentID"];
            _studentName = (string)incomingRecord["StudentName"];
            // Casting DBNull to string would throw, so the column is checked against DBNull.Value
            // first, and a database NULL becomes null.
            _studentDescriptionText = (incomingRecord["StudentDescriptionText"] == DBNull.Value) ? null : (string)incomingRecord["StudentDescriptionText"];
            _class1 = (string)incomingRecord["Class1"];
            _class2 = (incomingRecord["Class2"] == DBNull.Value) ? null : (string)incomingRecord["Class2"];
            _class3 = (incomingRecord["Class3"] == DBNull.Value) ? null : (string)incomingRecord["Class3"];
            _class4 = (incomingRecord["Class4"] == DBNull.Value) ? null : (string)incomingRecord["Class4"];
            _class5 = (incomingRecord["Class5"] == DBNull.Value) ? null : (string)incomingRecord["Class5"];
            _studentImage = (incomingRecord["StudentImage"] == DBNull.Value) ? null : (string)incomingRecord["StudentImage"];
            _status = (string)incomingRecord["Status"];
            _enteredDate = (DateTime)incomingRecord["EnteredDate"];
            _ranking = (int)incomingRecord["Ranking"];
        }
    }
}
