// Stand-in for the device server that the client (LoginWnd, BusinessLogic) logs in to. The real
// server relays the client's commands to GSM, relay and temperature units over GPRS and pushes their
// heartbeats; this one keeps each unit's state itself, so that the client's windows can be used on one
// machine. Users are checked against the `user` table of src/schema.sql, the units come from
// devices.txt beside this file, and each temperature reading is stored in `tmperhistory`.
//   dotnet run --project stubs/DeviceServer -- [port, 9042] [MySQL connection string]
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using MySql.Data.MySqlClient;

// Listens on the given port and serves each client on its own background thread, cutting the
// incoming ASCII stream into whole JSON objects. A cmd 100 message logs the session in after the
// password is looked up in MySQL. cmd 101 messages are accepted only after login and carry
// '#PWD<password>#<command>' strings; the password is checked against the named unit's, and the
// command then changes that unit's in-memory state. A second thread sends each logged-in holder
// one heartbeat per unit every five seconds, skipping units whose GPRS is off.
int port = args.Length > 0 ? int.Parse(args[0]) : 9042;
string connStr = args.Length > 1 ? args[1] : "Server=127.0.0.1;User ID=root;Password=YOUR_DB_PASSWORD;Database=devicedb";
new DeviceServer(connStr, Path.Combine(AppContext.BaseDirectory, "devices.txt")).Run(port);

/// <summary>One unit and the state it reports: outputs, settings and texts, number lists, call log.</summary>
class Unit
{
    public string Name, Type, Password;
    public char[] Out;
    public readonly Dictionary<string, string> Values = new();
    public readonly Dictionary<string, SortedDictionary<int, string>> Lists = new()
    {
        ["WHL"] = new(), ["SHL"] = new(), ["PHL"] = new(), ["QHL"] = new(),
    };
    public readonly string[] Alarm = { "0000", "0000", "0000", "0000", "0000" };
    public readonly List<string> Log = new();
    public int LogCount, AlarmTimes;
    public TimeSpan ClockOffset;
    public DateTime GprsOffUntil;
    public double Temperature = 22;

    public bool IsGsm => Type is "000001" or "000002" or "000041";
    public bool IsTemper => Type == "000010";
    public DateTime Clock => DateTime.Now + ClockOffset;
    public bool TemperatureAlarm => Temperature < double.Parse(Values["MIN1"]) || Temperature > double.Parse(Values["MAX1"]);

    public Unit(string name, string type, string password)
    {
        Name = name;
        Type = type;
        Password = password;
        Out = new string('0', type == "000004" ? 7 : 2).ToCharArray();
        foreach (var (key, value) in new[] { ("NAME", name), ("ACM", "ON"), ("REPORT", "ON"), ("REPLY", "ON"), ("MODE", "MODE1"),
            ("GOT", "5"), ("DIV", "S"), ("ALARMTEXT", "Input1 Alarm&Input2 Alarm"), ("MIN1", "10"), ("MAX1", "30") })
        {
            Values[key] = value;
        }
        string[] texts = IsGsm ? new[] { "OPEN", "CLOSE", "TRIG" } : new[] { "ON", "OFF", "ONREPLY", "OFFREPLY", "RLYTEXT", "RLYREPLY" };
        for (int i = 1; i <= Out.Length; i++)
        {
            foreach (string text in texts)
            {
                Values[text + i] = text + i;
            }
        }
    }
}

/// <summary>A logged-in client connection.</summary>
class Session
{
    public NetworkStream Stream;
    public string User;
    private DateTime _LastSend;

    /// <summary>
    /// The client reads each message with one read and routes the whole buffer by its first
    /// fields, so messages to one client are kept apart in time.
    /// </summary>
    public void Send(IEnumerable<string> messages)
    {
        lock (this)
        {
            foreach (string message in messages)
            {
                TimeSpan wait = _LastSend.AddMilliseconds(150) - DateTime.Now;
                if (wait > TimeSpan.Zero) Thread.Sleep(wait);
                try { Stream.Write(Encoding.ASCII.GetBytes(message)); }
                catch (Exception e) when (e is IOException or ObjectDisposedException) { }
                _LastSend = DateTime.Now;
            }
        }
    }
}

class DeviceServer
{
    private readonly string _ConnStr;
    private readonly List<Unit> _Units = new();
    private readonly List<Session> _Sessions = new();
    private readonly Dictionary<string, HashSet<string>> _Deleted = new(StringComparer.OrdinalIgnoreCase);
    private readonly Random _Random = new();

    public DeviceServer(string connStr, string unitsFile)
    {
        _ConnStr = connStr;
        foreach (string line in File.ReadAllLines(unitsFile).Where(l => l.Trim().Length > 0 && !l.StartsWith('#')))
        {
            string[] f = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            _Units.Add(new Unit(f[0], f[1], f[2]));
        }
    }

    public void Run(int port)
    {
        TcpListener listener = new(IPAddress.Any, port);
        listener.Start();
        Console.WriteLine($"Device server stand-in on port {port}: {string.Join(", ", _Units.Select(u => u.Name))}");
        new Thread(HeartbeatLoop) { IsBackground = true }.Start();
        while (true)
        {
            TcpClient client = listener.AcceptTcpClient();
            new Thread(() => Serve(client)) { IsBackground = true }.Start();
        }
    }

    private IEnumerable<Unit> UnitsOf(string user) =>
        _Units.Where(u => !(_Deleted.TryGetValue(user, out var names) && names.Contains(u.Name)));

    private static string Msg(string cmd, string from, string info) =>
        "{\"cmd\":\"" + cmd + "\",\"from\":\"" + from + "\",\"info\":\"" + info.Replace("\\", "/").Replace("\"", "'") + "\",\"id\":1}";

    private void Serve(TcpClient client)
    {
        client.NoDelay = true;
        Session session = new() { Stream = client.GetStream() };
        StringBuilder buffer = new();
        byte[] data = new byte[4096];
        try
        {
            int n;
            while ((n = session.Stream.Read(data, 0, data.Length)) > 0)
            {
                // A registration is announced by the bytes FF FE FD on a connection of its own.
                if (buffer.Length == 0 && n >= 3 && data[0] == 0xFF && data[1] == 0xFE && data[2] == 0xFD)
                {
                    Console.WriteLine("A new user was registered");
                    break;
                }
                buffer.Append(Encoding.ASCII.GetString(data, 0, n));
                foreach (string json in TakeObjects(buffer))
                {
                    Handle(session, json);
                }
            }
        }
        catch (IOException) { }
        catch (MySqlException e)
        {
            Console.WriteLine("user: " + e.Message);
        }
        finally
        {
            lock (_Sessions) _Sessions.Remove(session);
            client.Close();
        }
    }

    /// <summary>Removes and returns the complete JSON objects at the start of the buffer.</summary>
    private static List<string> TakeObjects(StringBuilder buffer)
    {
        List<string> result = new();
        string text = buffer.ToString();
        int depth = 0, start = 0, used = 0;
        bool inString = false, escaped = false;
        for (int i = 0; i < text.Length; i++)
        {
            char c = text[i];
            if (inString)
            {
                if (escaped) escaped = false;
                else if (c == '\\') escaped = true;
                else if (c == '"') inString = false;
            }
            else if (c == '"') inString = true;
            else if (c == '{' && depth++ == 0) start = i;
            else if (c == '}' && depth > 0 && --depth == 0)
            {
                result.Add(text[start..(i + 1)]);
                used = i + 1;
            }
        }
        buffer.Remove(0, used);
        return result;
    }

    private void Handle(Session session, string json)
    {
        JsonElement msg;
        try { msg = JsonDocument.Parse(json).RootElement; }
        catch (JsonException) { return; }
        string Field(string name) => msg.TryGetProperty(name, out JsonElement v) && v.ValueKind == JsonValueKind.String ? v.GetString() : null;

        if (Field("cmd") == "100")
        {
            Login(session, Field("username") ?? "", Field("password") ?? "");
        }
        else if (Field("cmd") == "101" && session.User != null)
        {
            Command(session, Field("sendto") ?? "", Field("info") ?? "");
        }
    }

    private void Login(Session session, string user, string password)
    {
        string stored;
        using (MySqlConnection conn = new(_ConnStr))
        {
            conn.Open();
            MySqlCommand cmd = new("SELECT Password FROM user WHERE UserName = @name", conn);
            cmd.Parameters.AddWithValue("@name", user);
            stored = cmd.ExecuteScalar() as string;
        }
        string result, devices = "";
        // Send locks the session too: a heartbeat for the newly joined session waits until
        // the login reply, which the client reads first, has gone out.
        lock (session)
        {
            lock (_Sessions)
            {
                if (stored == null) result = "nouser";
                else if (stored != password) result = "failed";
                else if (_Sessions.Any(s => string.Equals(s.User, user, StringComparison.OrdinalIgnoreCase))) result = "online";
                else
                {
                    result = "success";
                    session.User = user;
                    _Sessions.Add(session);
                    lock (_Units)
                    {
                        devices = ",\"devices\":\"" + string.Join(",", UnitsOf(user).Select(u =>
                            u.Name + "-" + u.Type + "-" + (u.GprsOffUntil > DateTime.Now ? "OFF" : "ON"))) + "\"";
                    }
                }
            }
            Console.WriteLine($"Login {user}: {result}");
            session.Send(new[] { "{\"cmd\":\"100\",\"result\":\"" + result + "\"" + devices + ",\"id\":1}" });
        }
    }

    private void Command(Session session, string sendto, string info)
    {
        List<string> replies;
        Unit unit;
        lock (_Units)
        {
            unit = UnitsOf(session.User).FirstOrDefault(u => u.Name.Equals(sendto.Trim(), StringComparison.OrdinalIgnoreCase));
            if (unit == null) return;
            if (info == "Delete this device")
            {
                if (!_Deleted.ContainsKey(session.User)) _Deleted[session.User] = new(StringComparer.OrdinalIgnoreCase);
                _Deleted[session.User].Add(unit.Name);
                session.Send(new[] { Msg("002", unit.Name, "change relate user") });
                return;
            }
            Match m = Regex.Match(info, "^#PWD([^#]*)#(.*)$", RegexOptions.Singleline);
            if (!m.Success) replies = new() { "COMMAND ERROR" };
            else if (m.Groups[1].Value != unit.Password) replies = new() { "Error Old Password" };
            else replies = Execute(unit, m.Groups[2].Value.Trim(), session.User);
        }
        Console.WriteLine($"{session.User} -> {unit.Name}: {info} => {replies[0]}{(replies.Count > 1 ? $" (+{replies.Count - 1})" : "")}");
        // Lists are numbered consecutively from 101, as the client's list parsers expect.
        session.Send(replies.Select((r, i) => Msg((101 + i).ToString(), unit.Name, r)));
        if (replies[0] == "GPRS=OFF OKAY")
        {
            // The unit drops its GPRS link: every client that holds it sees it go offline.
            List<Session> holders;
            lock (_Sessions)
            lock (_Units)
            {
                holders = _Sessions.Where(s => UnitsOf(s.User).Contains(unit)).ToList();
            }
            foreach (Session s in holders)
            {
                s.Send(new[] { Msg("100", unit.Name, "OffLine") });
            }
        }
    }

    private List<string> Execute(Unit u, string cmd, string user)
    {
        Match m;
        if ((m = Regex.Match(cmd, @"^CAP(\d{6})#CAP(\d{6})$")).Success)
        {
            if (m.Groups[1].Value != m.Groups[2].Value) return new() { "COMMAND ERROR" };
            u.Password = m.Groups[1].Value;
            return new() { "CAP OK" };
        }
        if (cmd.Equals("GPRS=OFF", StringComparison.OrdinalIgnoreCase))
        {
            u.GprsOffUntil = DateTime.Now.AddSeconds(30);
            return new() { "GPRS=OFF OKAY" };
        }
        if ((m = Regex.Match(cmd, @"^(OUT|RLY)(\d)=(ON|OFF|\d+)$", RegexOptions.IgnoreCase)).Success)
        {
            int n = int.Parse(m.Groups[2].Value);
            bool pulse = m.Groups[1].Value.ToUpper() == "RLY";
            string value = m.Groups[3].Value.ToUpper();
            if (n < 1 || n > u.Out.Length || pulse == (value is "ON" or "OFF")) return new() { "COMMAND ERROR" };
            u.Out[n - 1] = value == "OFF" ? '0' : '1';
            u.Log.Add($"LOG{++u.LogCount:000}:{u.Clock:yyyyMMddHHmmss}:{Regex.Replace(user, "[^A-Za-z0-9]", "")}");
            if (u.Log.Count > 50) u.Log.RemoveAt(0);
            if (!pulse) return new() { $"OUT{n} {value} OK" };
            Task.Delay(int.Parse(value) * 1000).ContinueWith(_ => { lock (_Units) u.Out[n - 1] = '0'; });
            return new() { u.IsGsm ? $"#RLY{n}-ON" : $"OUT{n} Timer Start" };
        }
        if ((m = Regex.Match(cmd, @"^(WHL|SHL|PHL|QHL|LOG)(?:(\d+)G)?=ALL\?$", RegexOptions.IgnoreCase)).Success)
        {
            string kind = m.Groups[1].Value.ToUpper();
            int group = m.Groups[2].Success ? int.Parse(m.Groups[2].Value) : 0;
            IEnumerable<string> items = kind == "LOG" ? u.Log : u.Lists[kind]
                .Where(e => group == 0 || (e.Key - 1) / 100 + 1 == group)
                .Select(e => $"{kind}{e.Key:000} IS {e.Value}");
            List<string> replies = new() { "START" };
            replies.AddRange(items.Chunk(5).Select(c => string.Join(",", c)));
            replies.Add("END");
            return replies;
        }
        if (cmd.Equals("ALARM=ALL?", StringComparison.OrdinalIgnoreCase))
        {
            return new() { "ALARM IS " + string.Join("&", u.Alarm) };
        }
        if ((m = Regex.Match(cmd, @"^ALARM0([1-5])=(\+?\d*)$")).Success)
        {
            u.Alarm[int.Parse(m.Groups[1].Value) - 1] = m.Groups[2].Value.Length > 0 ? m.Groups[2].Value : "0000";
            return new() { $"ALARM0{m.Groups[1].Value} {m.Groups[2].Value} OK" };
        }
        if ((m = Regex.Match(cmd, @"^(WHL|SHL|PHL|QHL)(\d+)=(.*)$")).Success)
        {
            return new() { AddNumber(u, m.Groups[1].Value, int.Parse(m.Groups[2].Value), m.Groups[3].Value) };
        }
        if ((m = Regex.Match(cmd, @"^([A-Z]+\d?[A-Z]*)\?$")).Success)
        {
            return new() { Query(u, m.Groups[1].Value) };
        }
        if ((m = Regex.Match(cmd, @"^([A-Z]+\d?)=(.*)$")).Success)
        {
            return new() { Set(u, m.Groups[1].Value, m.Groups[2].Value) };
        }
        return new() { "COMMAND ERROR" };
    }

    /// <summary>Adds or replaces a list entry; the formats are those the client's list windows send.</summary>
    private static string AddNumber(Unit u, string kind, int serial, string value)
    {
        string format = kind switch
        {
            "WHL" => @"^\+?\d+$",
            "SHL" => @"^\+?\d+:[1-7]*\(\d\d:\d\d-\d\d:\d\d\)$",
            "PHL" => @"^\+?\d+:\d{6}-\d{6}\(\d\d:\d\d-\d\d:\d\d\)$",
            _ => @"^\+?\d+:\d+$",
        };
        if (serial < 1 || serial > 999) return kind == "WHL" ? "WHL overflow" : "COMMAND ERROR";
        if (!Regex.IsMatch(value, format)) return "COMMAND ERROR";
        u.Lists[kind][serial] = value;
        return $"{kind}{serial:000} {value.Split(':')[0]} OK";
    }

    private static string Query(Unit u, string key)
    {
        if (key == "STATUS")
        {
            return $"STATUS={u.Values["NAME"]} OUT:{new string(u.Out)} ACM:{u.Values["ACM"]} MODE:{u.Values["MODE"]} TIME:{u.Clock:yyyy-MM-dd HH:mm:ss}";
        }
        if (key == "TIME") return "TIME=" + u.Clock.ToString("yyyy-MM-dd HH:mm:ss");
        Match m = Regex.Match(key, @"^OUT(\d)(TEXT|REPLY|RLY)$");
        string[] keys = key == "GOT" ? new[] { "GOT", "DIV" }
            : !m.Success ? new[] { key }
            : (m.Groups[2].Value switch
            {
                "TEXT" => u.IsGsm ? new[] { "OPEN", "CLOSE", "TRIG" } : new[] { "ON", "OFF" },
                "REPLY" => new[] { "ONREPLY", "OFFREPLY" },
                _ => new[] { "RLYTEXT", "RLYREPLY" },
            }).Select(k => k + m.Groups[1].Value).ToArray();
        if (!keys.All(u.Values.ContainsKey)) return "COMMAND ERROR";
        return key + "=" + string.Join("&", keys.Select(k => u.Values[k]));
    }

    private static bool IsText(string key) => Regex.IsMatch(key, @"^(OPEN|CLOSE|TRIG|ON|OFF|ONREPLY|OFFREPLY|RLYTEXT|RLYREPLY)\d$");

    private static string Set(Unit u, string key, string value)
    {
        if (key == "TIME")
        {
            if (!DateTime.TryParseExact(value, "yyyyMMddHHmmss", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime time)) return "COMMAND ERROR";
            u.ClockOffset = time - DateTime.Now;
            return "TIME OK";
        }
        if (!u.Values.ContainsKey(key) || key is "MIN1" or "MAX1") return "COMMAND ERROR";
        if (IsText(key) && u.Values.Any(e => e.Key != key && IsText(e.Key) && e.Value.Equals(value, StringComparison.OrdinalIgnoreCase)))
        {
            return "Text defined is duplicated,please change it";
        }
        if (key == "GOT" && value.Contains('&'))
        {
            u.Values["DIV"] = value[(value.IndexOf('&') + 1)..];
            value = value[..value.IndexOf('&')];
        }
        u.Values[key] = value;
        return key + " OK";
    }

    private static string Heartbeat(Unit u)
    {
        StringBuilder sb = new("{\"cmd\":\"003\",");
        void Field(string key, object value) => sb.Append('"').Append(key).Append("\":\"").Append(value).Append("\",");
        Field("from", u.Name);
        if (u.IsTemper)
        {
            Field("t1", u.Temperature.ToString("0.0", CultureInfo.InvariantCulture));
            Field("min1", u.Values["MIN1"]);
            Field("max1", u.Values["MAX1"]);
            Field("alarm1", u.TemperatureAlarm ? "ON" : "OFF");
            Field("alarm1mode", "SMS");
            Field("alarm1t", u.AlarmTimes);
        }
        else
        {
            foreach (string key in new[] { "ACM", "REPORT", "REPLY", "MODE", "GOT", "DIV" })
            {
                Field(key.ToLower(), u.Values[key]);
            }
            if (u.IsGsm)
            {
                // Both inputs enabled and quiet ('1'); a '0' would sound the client's alarm.
                Field("alarm1", "ON"); Field("alarm1mode", "SMS"); Field("alarm1t", "0");
                Field("alarm2", "ON"); Field("alarm2mode", "CALL"); Field("alarm2t", "0");
                Field("alarm", "11");
            }
        }
        Field("out", new string(u.Out));
        if (!u.IsGsm) Field("time", u.Clock.ToString("yyyyMMddHHmmss"));
        return sb.Append("\"id\":1}").ToString();
    }

    private void HeartbeatLoop()
    {
        while (true)
        {
            Thread.Sleep(5000);
            List<(Session, string)> sends = new();
            List<Unit> readings = new();
            lock (_Sessions)
            lock (_Units)
            {
                foreach (Unit u in _Units.Where(u => u.GprsOffUntil <= DateTime.Now))
                {
                    if (u.IsTemper)
                    {
                        bool wasAlarm = u.TemperatureAlarm;
                        u.Temperature = Math.Round(Math.Clamp(u.Temperature + (_Random.NextDouble() - 0.5) * 0.8, 5, 40), 1);
                        if (!wasAlarm && u.TemperatureAlarm) u.AlarmTimes++;
                        readings.Add(u);
                    }
                    string heartbeat = Heartbeat(u);
                    sends.AddRange(_Sessions.Where(s => UnitsOf(s.User).Contains(u)).Select(s => (s, heartbeat)));
                }
            }
            foreach (Unit u in readings)
            {
                try
                {
                    using MySqlConnection conn = new(_ConnStr);
                    conn.Open();
                    MySqlCommand cmd = new("INSERT INTO tmperhistory (DeviceID, T1, Time) VALUES (@dev, @t1, @time)", conn);
                    cmd.Parameters.AddWithValue("@dev", u.Name);
                    cmd.Parameters.AddWithValue("@t1", u.Temperature);
                    cmd.Parameters.AddWithValue("@time", u.Clock);
                    cmd.ExecuteNonQuery();
                }
                catch (MySqlException e)
                {
                    Console.WriteLine("tmperhistory: " + e.Message);
                }
            }
            foreach ((Session s, string heartbeat) in sends)
            {
                s.Send(new[] { heartbeat });
            }
        }
    }
}
