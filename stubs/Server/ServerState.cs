// Stand-in for the scheduling API server and the chat service: the in-memory state, seeded from data.json.
// Days in the file count from the first day of the current business week (0 = that day, -1 = the day before),
// times are "HH:mm"; Load turns them into dates, so a run on any day shows a schedule.
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SymeRia.Server
{
    public class ServerState
    {
        public int MinimumVersion;
        public bool ShowAppReview;
        public string DatabaseServerName;
        public int TokenMinutes = 1440;
        public string TokenSecret;
        public Company Company;
        public List<Unit> Units = new List<Unit>();
        public List<Job> Jobs = new List<Job>();
        public List<Employee> Employees = new List<Employee>();
        public List<Shift> Shifts = new List<Shift>();
        public List<ShiftRequest> ShiftRequests = new List<ShiftRequest>();
        public List<PickRequest> PickRequests = new List<PickRequest>();
        public List<RequestOff> RequestsOff = new List<RequestOff>();
        public List<Message> Messages = new List<Message>();
        public List<AvailabilitySet> Availability = new List<AvailabilitySet>();
        public List<ChatGroup> ChatGroups = new List<ChatGroup>();

        // Filled while running.
        public DateTime WeekStart;
        public Dictionary<string, (string Code, DateTime Expires)> Codes = new Dictionary<string, (string, DateTime)>();
        public string LastSmsPhone, LastSmsCode;
        public Dictionary<string, ChatUser> ChatUsers = new Dictionary<string, ChatUser>();
        public Dictionary<string, string> ChatSessions = new Dictionary<string, string>();
        public List<JObject> Reactions = new List<JObject>(), Feedback = new List<JObject>(), NotificationSettings = new List<JObject>(), PushTokens = new List<JObject>();

        public static ServerState Load(string file)
        {
            var s = JsonConvert.DeserializeObject<ServerState>(File.ReadAllText(file));
            s.WeekStart = s.FirstDayOfWeek(DateTime.Today);
            DateTime D(int day) => s.WeekStart.AddDays(day);
            DateTime T(int day, string time) => D(day) + TimeSpan.Parse(time ?? "00:00");
            foreach (var u in s.Units)
                foreach (var b in u.BlockedDates) b.Date = D(b.Day);
            foreach (var sh in s.Shifts)
            {
                sh.Date = D(sh.Day);
                sh.StartTime = T(sh.Day, sh.Start);
                sh.EndTime = T(sh.Day, sh.End);
                if (sh.EndTime < sh.StartTime) sh.EndTime = sh.EndTime.AddDays(1);
            }
            foreach (var r in s.ShiftRequests) r.At = T(r.Day, r.Time);
            foreach (var r in s.RequestsOff)
            {
                r.FromDate = D(r.FromDay);
                r.ToDate = D(r.ToDay);
                r.RequestedAt = T(r.RequestedDay, r.RequestedTime);
            }
            foreach (var m in s.Messages) m.SentAt = T(m.Day, m.Time);
            foreach (var a in s.Availability) a.ProcessedOn = T(a.Day, a.Time);
            return s;
        }

        public DateTime FirstDayOfWeek(DateTime date)
        {
            return date.Date.AddDays(-(((int)date.DayOfWeek - (int)Company.FirstDayOfWeek + 7) % 7));
        }

        public Unit Unit(int unitID) => Units.FirstOrDefault(u => u.UnitID == unitID);
        public Job Job(int jobID) => Jobs.FirstOrDefault(j => j.JobID == jobID);
        public Employee Employee(int unitID, int employeeID) => Employees.FirstOrDefault(e => e.Units.Any(m => m.UnitID == unitID && m.EmployeeID == employeeID));
    }

    public class Company { public short CompanyID; public DayOfWeek FirstDayOfWeek; public short FirstHourOfDay; public int RequestOffLeadDays; }

    public class Unit
    {
        public short UnitID;
        public string UnitName;
        public bool AllowChat, RequestOffEnabled, AvailabilityEnabled, DisableShiftTrade, DisableViewOtherSchedules, DisableRequestToWork;
        public short MaxRequestOffDays;
        public List<BlockedDate> BlockedDates = new List<BlockedDate>();
    }

    public class BlockedDate { public int Day; public string Notes; public DateTime Date; }

    public class Job { public int JobID; public string JobName; }

    public class Employee
    {
        public string Phone, FirstName, LastName;
        public List<Membership> Units = new List<Membership>();
        public string Name => FirstName + " " + LastName;
        public Membership In(int unitID) => Units.FirstOrDefault(m => m.UnitID == unitID);
    }

    public class Membership { public short UnitID; public int EmployeeID; public List<int> JobIDs = new List<int>(); }

    // A scheduled shift (EmployeeID 0 = unassigned) or, with Off, a posted day off.
    public class Shift
    {
        public int ScheduleID;
        public short UnitID;
        public int EmployeeID, Day, JobID;
        public string Start, End, Comments;
        public bool Off, Posted;
        public List<Break> Breaks = new List<Break>();
        public DateTime Date, StartTime, EndTime;
    }

    public class Break { public string Start; public int Length; public bool IsPaid; }

    // An employee's request to pick up a posted shift (Open Shifts).
    public class ShiftRequest { public int ScheduleID; public short UnitID; public int EmployeeID, Day; public string Time; public DateTime At; }

    // A direct shift trade request made from the roster; the owner answers through the message.
    public class PickRequest { public int ScheduleID; public short UnitID; public int EmployeeID, MessageID; public string Status; }

    public class RequestOff
    {
        public int RequestOffID;
        public short UnitID;
        public int EmployeeID, FromDay, ToDay, RequestedDay;
        public string TimeMode, FromTime, ToTime, Reason, Status, RequestedTime;
        public DateTime FromDate, ToDate, RequestedAt;
    }

    // A message in an employee's inbox (EmployeeID 0 = the unit's manager); FromSSN -2 = announcement.
    public class Message
    {
        public int MessageID;
        public short UnitID;
        public int EmployeeID, FromSSN, Day;
        public string SenderName, MsgSubject, MsgBody, Time, New = "Y", Status;
        public DateTime SentAt;
    }

    public class AvailabilitySet
    {
        public short UnitID;
        public int EmployeeID, Day;
        public bool Pending;
        public string Time;
        public DateTime ProcessedOn;
        public List<AvailabilityRow> Rows = new List<AvailabilityRow>();
    }

    public class AvailabilityRow { public string DOW, Available, Start, End, Comments; public int SelectedIndex = -1; }

    public class ChatGroup
    {
        public int id;
        public string name;
        public List<string> Members = new List<string>();
        public Dictionary<string, int> Unread = new Dictionary<string, int>();
    }

    public class ChatUser { public string userId, displayName; }
}
