/*
 * Records game events as one JSON object per line into a log under the persistent data folder,
 * replays such logs entry by entry, and queues finished logs for gzip compression and FTP upload.
 * A single shared instance comes from GetInstance, and StartLog opens either a reader or a writer.
 * Every event method builds its text with EntryToJson and the DataToJson helpers, then hands it to
 * WriteEntry. A .lock file marks a log still being written; locked logs are never uploaded, and
 * locks left over at startup turn their log into a .corrupted file. ManageFilesToSend must be
 * called repeatedly, because it both starts uploads and counts the retry delay.
 */
using System.IO;
using UnityEngine;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Text;
using System.Net;
using System;
using System.IO.Compression;

public class LogControler
{
	/// <summary>
	/// Name passed to the last StartLog. Its base name, without extension, is reused for the .lock,
	/// .gquest and .quest files that sit beside the log.
	/// </summary>
	private string filename;
	//used to uncompress game logs
	private List<LogEntry> logEntries;
	//used to uncompress game logs
	private int nextEntryId;
	//used to uncompress game logs
	private bool forward;
	//used to create logs
	private StreamWriter writer;
	//used to read logs
	private StreamReader reader;

	/// <summary>
	/// Created on the first GetInstance call and then shared by every caller.
	/// </summary>
	private static LogControler instance = null;

	/// <summary>
	/// Upload state is static because the static UploadFileCallback updates it when an upload
	/// completes. pendingUpload holds the path of the file being sent, without .gz, and blocks new
	/// uploads while it is set.
	/// </summary>
	private static bool uploadFailure = false;
	private static float uploadTimer;
	/// <summary>
	/// Seconds that must pass after a failed upload before ManageFilesToSend clears pendingUpload
	/// so another attempt can start.
	/// </summary>
	private const float deltaTimeFailure = 10.0f;
	private static string pendingUpload = null;

	public enum Mode
	{
		READER,
		WRITER,
		NONE
	}

	public enum EventStatus
	{
		DONE,
		PENDING,
		FAIL
	}

	public enum EventType
	{
		DROP,
		DOWN,
		LEFT,
		RIGHT,
		CLOCK,
		COUNTER,
		FALL,
		PAUSE,
		RESUME,
		DESTROY_TETRO,
		DESTROY_CUBE,
		DESTROY_NEXT,
		DESTROY_LINE,
		DESTROY_GRID,
		STARTGAME,
		ENDGAME,
		RELEASE_TETRO,
		RELEASE_CUBE,
		CREATE_NEXT,
		LAUNCH,
		SCORE,
		GAMEOVER,
		MIDI,
		SOUNDFX,
		BPM,
		FPF,
		KEYPRESS,
		KEYRELEASE,
		BUTTONPRESS,
		BUTTONRELEASE,
		ASTEROID_EXPLOSION,
		ASTEROID_STATS,
		HELP,
		HINDER,
		STOPHELP,
		STOPHINDER
	}

	/// <summary>
	/// One parsed line of a read log. data keeps the raw JSON object text of the entry's data
	/// field, or an empty string when that field was null.
	/// </summary>
	public class LogEntry
	{
		public int tick;
		public EventType eventType;
		public EventStatus status;
		public string data;
	}

	//used to determine whether the LogControler is in Reader or in Writer mode.
	Mode mode = Mode.NONE;
	//Properties for upload file
	private string m_FtpHost = Environment.GetEnvironmentVariable("LOG_FTP_HOST") ?? @"ftp://ftp.phpnet.org/";
	private string m_FtpUsername = "ftp_user";
	private string m_FtpPassword = "<FTP_PASSWORD>";

	//Private constructor
	private LogControler()
	{
		// The directory is created first because ManageCorruptedLogs lists files in it, and
		// Directory.GetFiles throws when the directory does not exist.
		createLogDirectory();
		ManageCorruptedLogs();

	}

	//runs after the constructor, used to return the instance of LogController.
	public static LogControler GetInstance()
	{
		if (instance == null)
		{
			instance = new LogControler();
		}
		return instance;
	}

	//Create folder for logs
	public void createLogDirectory()
	{
		// The path ends with a slash, so FileInfo.Directory is the DynaTrisLogs folder itself;
		// Create does nothing if it already exists.
		FileInfo myFile = new FileInfo(Application.persistentDataPath + "/DynaTrisLogs/");
		myFile.Directory.Create();
	}

	//If game crashes, less some log files that must be send
	public void ManageCorruptedLogs()
	{
		// A .lock is deleted only when a writer is stopped with normalEnd true, so any lock still
		// present here belongs to a log that was never closed. The matching .log is renamed to
		// .corrupted so it is still sent later, and the lock is removed. A lock with no matching
		// .log is left in place.
		string[] files = GetFiles(".lock");

		foreach (var item in files)
		{
			string corruptedFile = Application.persistentDataPath + "/DynaTrisLogs/" + Path.GetFileNameWithoutExtension(item) + ".corrupted";
			string originalFile = Application.persistentDataPath + "/DynaTrisLogs/" + Path.GetFileNameWithoutExtension(item) + ".log";

			if (File.Exists(originalFile))
			{
				File.Move(originalFile, corruptedFile);
				File.Delete(item);
			}
		}
	}


	private void OnDestroy()
	{
		StopLog(true);
	}

	//File for save gameID
	public string GetNewLogName(int stage)
	{
		// A missing or unreadable counter counts as 0. Example: hash 123, counter 4 and stage 2 at
		// 14:05:09 give a name starting 123-4__ and ending _14h05m09s_stage2.log, and 5 is stored
		// for the next game.
		int index;
		try
		{
			index = int.Parse(File.ReadAllText(Application.persistentDataPath + "/Data/gameId.txt"));
		}
		catch
		{
			index = 0;
		}
		var now = System.DateTime.Now;

		// Casting the hash code to uint keeps its bits, so a negative code such as -1 becomes
		// 4294967295 and the name holds no minus sign.
		var hash = (uint)SystemInfo.deviceUniqueIdentifier.GetHashCode();

        string logName = hash + "-" + index + "__" + now.ToString("yyyy-MM-dd_HH") + "h"
         + now.ToString("mm") + "m"
         + now.ToString("ss") + "s" + "_stage" + stage
         + ".log";

		//recorde game ID
		var file = new FileInfo(Application.persistentDataPath + "/Data/gameId.txt");

		try
		{
			// A failed write is only logged. The next game then reads the same counter, and its
			// name differs only in the time part.
			index++;
			file.Directory.Create();
			File.WriteAllText(file.FullName, index.ToString());
		}
		catch (System.Exception e)
		{
			Debug.Log("Can not create file " + file.FullName);
			Debug.Log(e.ToString());
		}
		return logName;
	}

	//for uncompress/read gamelogs
	public void StartLog(string fname, Mode m)
	{
		// Any open log is closed first, so a writer gets its ENDGAME entry and closing bracket
		// before the new log is opened.
		StopLog();
		filename = fname;

		try
		{
			// The mode is set only once its stream is open, so a file that can't be opened or
			// created leaves the log closed.
			if (m == Mode.READER)
			{
				// The reader path is used as given, while the writer path below is placed inside
				// the DynaTrisLogs folder.
				reader = new StreamReader(filename);
				mode = m;

				ReadFile();
			}
			else
			{
				// The lock is created before the log, so a crash at any later point leaves a lock
				// behind. The writer appends, and the opening bracket starts the JSON array that
				// StopLog closes.
				File.Create(Application.persistentDataPath + "/DynaTrisLogs/" + Path.GetFileNameWithoutExtension(fname) + ".lock").Close();
				writer = new StreamWriter(Application.persistentDataPath + "/DynaTrisLogs/" + fname, true);
				mode = m;
				writer.Write("[");
			}
		}
		catch (System.Exception e)
		{
			Debug.Log("Can not open/create file " + fname);
			Debug.Log(e.ToString());
		}
	}

	//used to stop reading/writing logs
	public void StopLog(bool normalEnd = true)
	{
		// In writer mode, ENDGAME is written with last true, so it has no trailing comma, and the
		// bracket that follows closes the array. Passing normalEnd false keeps the .lock: the log
		// is not uploaded and becomes .corrupted at the next startup.
		if (mode == Mode.READER)
		{
			reader.Close();

		}
		else if (mode == Mode.WRITER)
		{
			string entry = EntryToJson(Time.frameCount, EventType.ENDGAME, EventStatus.DONE, null, true);
			WriteEntry(entry);
			writer.Write("]");
			writer.Close();

			if (normalEnd)
			{
				File.Delete(Application.persistentDataPath + "/DynaTrisLogs/" + Path.GetFileNameWithoutExtension(filename) + ".lock");
			}
		}

		// Resetting the mode makes every later event call a no-op through WriteEntry.
		mode = Mode.NONE;
	}

	void UploadFile(string path)
	{

        // The remote name is the local file name, so the upload is stored under the same .gz name.
        Uri uri = new Uri(m_FtpHost + "/" + System.IO.Path.GetFileName(path));

		Debug.Log(path + " -----> " + uri);

		WebClient client = new WebClient();
		client.Credentials = new NetworkCredential(m_FtpUsername, m_FtpPassword);

        // UploadFileAsync returns at once. The outcome arrives in UploadFileCallback, and
        // pendingUpload stays set until then.
        client.UploadFileCompleted += new UploadFileCompletedEventHandler(UploadFileCallback);
		client.UploadFileAsync(uri, "STOR", path);

	}


	/// <summary>
	/// Reading e.Result throws when the upload failed or was cancelled, which sends control to the
	/// catch block. On success, both the original and its .gz copy are deleted and pendingUpload is
	/// cleared so the next file can go. On failure, the files stay on disk, uploadFailure is set
	/// and the timer restarts from zero.
	/// </summary>
	private static void UploadFileCallback(object sender, UploadFileCompletedEventArgs e)
	{
		try
		{
			// debug 
			string responseString = UnicodeEncoding.UTF8.GetString(e.Result);

			File.Delete(pendingUpload);
			FileInfo myFile = new FileInfo(pendingUpload + ".gz");
			Debug.Log("Size sending file = " + myFile.Length);
			File.Delete(pendingUpload + ".gz");
			pendingUpload = null;
		}
		catch (Exception ex)
		{
			Debug.Log("Fail to send log file");
			Debug.Log(ex);
			uploadFailure = true;
			uploadTimer = 0f;
		}
	}

	/// <summary>
	/// Reads the whole file as text, encodes it as UTF-8 and writes a gzip copy beside it at f +
	/// .gz, leaving the original in place. Errors are logged and swallowed, so the caller carries
	/// on even when no .gz was written.
	/// </summary>
	public void Compress(string f)
	{
		try
		{
			UTF8Encoding enc = new System.Text.UTF8Encoding();
			byte[] bytesToCompress = enc.GetBytes(File.ReadAllText(f));
			Debug.Log("Size to compress = " + bytesToCompress.Length);

			// Disposing the GZipStream before the FileStream flushes the gzip trailer into the
			// file, which is why the size is read only after both using blocks.
			using (FileStream fileToCompress = File.Create(f + ".gz"))
			{
				using (GZipStream compressionStream = new GZipStream(fileToCompress, CompressionMode.Compress))
				{
					compressionStream.Write(bytesToCompress, 0, bytesToCompress.Length);
				}
			}

			FileInfo myFile = new FileInfo(f + ".gz");
			Debug.Log("Size compressed file = " + myFile.Length);

		}
		catch (Exception ex)
		{
			Debug.LogException(ex);
		}

	}

	/// <summary>
	/// Starts at most one upload per call, and none while one is pending. Extensions are tried in
	/// the order .log, .gquest, .quest, .corrupted, moving on only when no file at all has the
	/// earlier extension. Within the chosen group, the first file without a .lock is compressed and
	/// sent.
	/// </summary>
	public void ManageFilesToSend()
	{
		if (pendingUpload == null)
		{
			string[] files = GetFiles(".log");

			if (files.Length == 0)
			{
				files = GetFiles(".gquest");
			}

			if (files.Length == 0)
			{
				files = GetFiles(".quest");
			}

			if (files.Length == 0)
			{
				files = GetFiles(".corrupted");
			}

			foreach (var f in files)
			{
				if (!File.Exists(Application.persistentDataPath + "/DynaTrisLogs/" + Path.GetFileNameWithoutExtension(f) + ".lock"))
				{
					Compress(f);
					pendingUpload = f;
					UploadFile(pendingUpload + ".gz");
					Debug.Log("send file <" + pendingUpload + ".gz>");
					break;
				}
			}

		}
		else if (uploadFailure && uploadTimer > deltaTimeFailure)
		{
			// After a failed upload, once the timer exceeds deltaTimeFailure, pendingUpload is
			// cleared so the next call picks a file again; at 60 calls per second that is about
			// 600 calls.
			uploadFailure = false;
			pendingUpload = null;
		}

		// The timer grows on every call whatever the state, so the retry delay only advances while
		// this method keeps being called.
		uploadTimer += Time.deltaTime;


	}

	//write logs
	public void SurveyToFile(string data, bool first = false)
	{
		// The survey shares the current log's base name, with .gquest when first is true and
		// .quest otherwise. File.CreateText replaces any earlier content, so each call keeps only
		// the latest data.
		string filenamePath;
		if (first)
		{
			filenamePath = Application.persistentDataPath + "/DynaTrisLogs/" + Path.GetFileNameWithoutExtension(filename) + ".gquest";
		}
		else
		{
			filenamePath = Application.persistentDataPath + "/DynaTrisLogs/" + Path.GetFileNameWithoutExtension(filename) + ".quest";
		}

		using (StreamWriter sw = File.CreateText(filenamePath))
		{
			sw.Write(data);
		}

	}

	//for the compressed game logs
	public string[] GetFiles(string extension)
	{
		// Returns full paths. Callers strip folder and extension with
		// Path.GetFileNameWithoutExtension to build sibling names.
		return Directory.GetFiles(Application.persistentDataPath + "/DynaTrisLogs/", "*" + extension);
	}

	//For uncompresses game logs: read all the entries and organize them
	public void ReadFile()
	{

		// Each line becomes one LogEntry in file order, so entry ids are line positions. The
		// cursor is then placed before the first entry.
		if (mode != Mode.READER)
		{
			return;
		}

		logEntries = new List<LogEntry>();

		string line;

		while ((line = reader.ReadLine()) != null)
		{
			LogEntry le = new LogEntry();
			JsonToEntry(line, out le.tick, out le.eventType, out le.status, out le.data);
			logEntries.Add(le);

		};

		GotoFirstEntry();
	}

	//For uncompresses game logs
	public LogEntry GetLogEntry(int id)
	{
		// Any id outside 0..Count-1 yields null, which GetNextEntry and GetNextEntryFrame treat as
		// the end of the log in either direction.
		if (id < logEntries.Count && id >= 0)
		{
			return logEntries[id];
		}

		return null;
	}

	//For uncompresses game logs
	public LogEntry GetNextEntry()
	{
		// The cursor holds the id of the entry to return next in the current direction. It moves
		// only when that entry exists, so it stops one step past either end.
		LogEntry le = GetLogEntry(nextEntryId);

		if (le != null)
		{
			nextEntryId += forward ? 1 : -1;
		}

		return le;
	}

	//For uncompresses game logs
	public int GotoLastEntry()
	{
		// The cursor sits one past the end while moving forward, so reads return nothing until
		// SetForward(false) steps it back to Count-1. The returned value is the last entry's tick.
		nextEntryId = logEntries.Count;
		forward = true;
		return GetLogEntry(logEntries.Count - 1).tick;
	}

	//For uncompresses game logs
	public int GotoFirstEntry()
	{
		// Mirror of GotoLastEntry: the cursor sits at -1 moving backward. SetForward(true) then
		// adds 1, so the next GetNextEntry returns entry 0 and leaves the cursor at 1.
		nextEntryId = -1;
		forward = false;
		return GetLogEntry(0).tick;
	}

	//For uncompresses game logs
	public int GetNextEntryFrame()
	{
		// Peeks at the tick under the cursor without moving it; -1 means the cursor is past an
		// end.
		var le = GetLogEntry(nextEntryId);

		if (le == null)
		{
			return -1;
		}

		return le.tick;
	}

	//For uncompresses game logs
	public void SetForward(bool f)
	{
		// On a change of direction, the cursor steps back onto the entry returned last. Example:
		// after entry 5 is returned moving forward, the cursor is 6. SetForward(false) sets it to
		// 5, so the next backward read returns entry 5 again, then entry 4.
		if (forward != f)
		{
			nextEntryId += (forward ? -1 : 1);
		}

		forward = f;
	}

	//read an entry of a log file
	public void JsonToEntry(string entry, out int tick, out EventType eType, out EventStatus status, out string data)
	{
		// Fields are pulled out with regular expressions that expect the exact spacing EntryToJson
		// writes. The data pattern is greedy and needs the entry's closing brace right after the
		// data object, so a null data field gives an empty string. Example: for a line ending
		// "data":{"line":3}}, data becomes {"line":3}.
		Match match = Regex.Match(entry, "\"currentTick\":(\\d+)");

		tick = Convert.ToInt32(match.Groups[1].Value);

		match = Regex.Match(entry, "\"event\":\"(\\w+)\"");
		eType = (EventType)Enum.Parse(typeof(EventType), match.Groups[1].Value);

		match = Regex.Match(entry, "\"status\":\"(\\w+)\"");
		status = (EventStatus)Enum.Parse(typeof(EventStatus), match.Groups[1].Value);

		match = Regex.Match(entry, "\"data\":(\\{.*\\})\\}");
		data = match.Groups[1].Value;

	}

	public Color JsonToColor(string data)
	{
		// [^}]* stops at the first closing brace, which suffices because ColorToJson writes a flat
		// object; JsonUtility then parses that text into a Color.
		Match match = Regex.Match(data, "\"color\":(\\{[^}]*\\})");
		string colorData = match.Groups[1].Value;
		return JsonUtility.FromJson<Color>(colorData);
	}

	public Vector3 JsonToVector3(string data, string paramName = "pos")
	{
		// paramName lets the same pattern read pos or offset, each matched as a flat object.
		Match match = Regex.Match(data, "\"" + paramName + "\":(\\{[^}]*\\})");
		string posData = match.Groups[1].Value;
		return JsonUtility.FromJson<Vector3>(posData);
	}

	public TetrisSoundControler.SoundFx JsonToSoundFx(string data)
	{
		Match match = Regex.Match(data, "\"fx\":\"(\\w+)\"");
		return (TetrisSoundControler.SoundFx)Enum.Parse(typeof(TetrisSoundControler.SoundFx), match.Groups[1].Value);
	}

	public string JsonToName(string data, string paramName = "name")
	{
		// \w+ matches only letters, digits and underscores, so a name is cut at the first other
		// character.
		Match match = Regex.Match(data, "\"" + paramName + "\":\"(\\w+)\"");
		return match.Groups[1].Value;
	}

	public uint JsonToUint(string data, string paramName)
	{
		Match match = Regex.Match(data, "\"" + paramName + "\":(\\d+)");
		return uint.Parse(match.Groups[1].Value);
	}

	public TetrisSoundControler.MidiEvent JsonToMidi(string data)
	{
		TetrisSoundControler.MidiEvent me = new TetrisSoundControler.MidiEvent();

		// The MIDI type is stored as its enum name and parsed back ignoring case; the numeric
		// fields are narrowed to byte.
		me.type = (AkMIDIEventTypes)Enum.Parse(typeof(AkMIDIEventTypes), JsonToName(data, "type"), true);
		me.chan = (byte)JsonToUint(data, "chan");
		me.onOffNote = (byte)JsonToUint(data, "onOffNote");
		me.velocity = (byte)JsonToUint(data, "velocity");

		return me;
	}

	//For the logs of the game: this function is called by most others below, to give the entry to write a line and "jump a line".
	private void WriteEntry(string data)
	{
		// Nothing is written unless a writer is open, so every event method is a silent no-op
		// during replay or when no log is being recorded.
		if (mode == Mode.WRITER)
		{
			writer.WriteLine(data);
		}
	}

	//all the events are organized with the below functions in a clear way
	private string EntryToJson(EventType eType, EventStatus status, string data = null, bool last = false)
	{
		// Stamps the entry with the current frame number as its tick.
		return EntryToJson(Time.frameCount, eType, status, data, last);
	}
	//all the events are organized with the below functions in a clear way
	private string EntryToJson(int tick, EventType eType, EventStatus status, string data = null, bool last = false)
	{
		// leave this land :) I tried to do something tidy with string buffers, but apparently "format" and "xml" read by humans are not bets friends
		string res = "{";
		// Each entry ends with a comma unless last is true, so the lines between StartLog's and
		// StopLog's brackets form a JSON array. Example: tick 120, SCORE, DONE with data
		// {"score":40} gives {"currentTick":120, "timeStamp":…, "event":"SCORE", "status":"DONE",
		// "data":{"score":40}},
		res += "\"currentTick\":" + tick + ", ";
		// The invariant culture keeps a dot as decimal separator whatever the device locale, with
		// six fractional digits.
		res += "\"timeStamp\":" + Time.time.ToString("0.000000", System.Globalization.CultureInfo.InvariantCulture) + ", "; //unity time
		res += "\"event\":\"" + eType.ToString() + "\", ";
		res += "\"status\":\"" + status.ToString() + "\", ";
		res += "\"data\":";
		if (data == null)
		{
			// A missing data object is written as the JSON literal null.
			res += "null";
		}
		else
		{
			res += data;
		}
		res += "}";
		if (!last)
		{
			res += ",";
		}
		return res;
	}

	//everything we need to write in the logs files is defined below
	//define logs UInt
	string UintToJson(uint num, string paramName)
	{
		// The value is written unquoted as a JSON number; a uint has no decimal part, so culture
		// does not matter here.
		return "\"" + paramName + "\":" + num;
	}

	string FloatToJson(float num, string paramName)
	{
		// The invariant culture prevents a locale with a decimal comma from producing an invalid
		// number.
		return "\"" + paramName + "\":" + num.ToString(System.Globalization.CultureInfo.InvariantCulture);

	}
	//define logs name
	string NameToJson(string name, string paramName = "name")
	{
		// The name is inserted without escaping, so it must contain no quote or backslash for the
		// line to stay valid JSON.
		return "\"" + paramName + "\":\"" + name + "\"";
	}
	//define logs coordinates
	string Vector3ToJson(Vector3 vec3, string paramName = "pos")
	{
		// JsonUtility.ToJson writes the vector as an object with x, y and z fields, which
		// JsonToVector3 reads back.
		return "\"" + paramName + "\":" + JsonUtility.ToJson(vec3);
	}

	string ColorToJson(Color color)
	{
		return "\"color\":" + JsonUtility.ToJson(color);
	}
	//define logs of the game start information (user, platform, screen, date and stage)
	string DataToJson(uint id, string platform, uint width, uint height, uint dpi, uint year, uint month,
		uint day, uint hour, uint min, uint sec, uint stage)
	{
		// Session header used by StartGame: device hash, platform, screen size and density, local
		// date and time, and stage, all as flat fields.
		return "{"
			+ UintToJson(id, "userId") + ", "
				+ NameToJson(platform, "platform") + ", "
				+ UintToJson(width, "width") + ", "
				+ UintToJson(height, "height") + ", "
				+ UintToJson(dpi, "dpi") + ", "
				+ UintToJson(year, "year") + ", "
				+ UintToJson(month, "month") + ", "
				+ UintToJson(day, "day") + ", "
				+ UintToJson(hour, "hour") + ", "
				+ UintToJson(min, "min") + ", "
				+ UintToJson(sec, "sec") + ", "
				+ UintToJson(stage, "stage")
				+ "}";
	}
	//define logs color,pos and name
	string DataToJson(Color color, Vector3 pos, string name)
	{
		return "{"
			+ ColorToJson(color) + ", "
				+ Vector3ToJson(pos, "pos") + ", "
				+ NameToJson(name, "name")
				+ "}";
	}
	//define logs name and pos
	string DataToJson(string name, Vector3 pos)
	{
		return "{"
			+ NameToJson(name, "name") + ", "
				+ Vector3ToJson(pos, "pos")

				+ "}";
	}
	//define logs offset
	string DataToJson(Vector3 offset)
	{
		return "{"
			+ Vector3ToJson(offset, "offset")
				+ "}";
	}
	//define logs name
	string DataToJson(string name, string paramName = "name")
	{
		return "{" + NameToJson(name, paramName) + "}";
	}
	//define logs a type of data, compilation with name and rotation(for a tetramino)
	string DataToJson(string name, int rotation)
	{
		// The rotation is cast to uint before writing, so a rotation of -90 would be written as
		// 4294967206.
		return "{"
			+ NameToJson(name, "name") + ", "
				+ UintToJson((uint)rotation, "rotation")
				+ "}";
	}
	//define logs of the unsigned interger(to gather score, number of lines and level difficulty infromation)
	string DataToJson(uint num, string paramName)
	{
		return "{" + UintToJson(num, paramName) + "}";
	}

	string DataToJson(float num, string paramName)
	{
		return "{" + FloatToJson(num, paramName) + "}";
	}

	string DataToJson(uint score, uint lines, uint level)
	{
		return "{" + UintToJson(score, "score") + ", " + UintToJson(lines, "lines") + ", " + UintToJson(level, "level") + "}";
	}

	string DataToJson(AkMIDIEventCallbackInfo midiInfo)
	{
		// The type is written as a quoted enum name so that JsonToMidi can parse it back.
		string midiJson = @"{""type"":""" + midiInfo.byType + @""", ""chan"":" + midiInfo.byChan +
							@", ""onOffNote"":" + midiInfo.byOnOffNote + @", ""velocity"":" + midiInfo.byVelocity + "}";
		return midiJson;
	}

	// "hint_success"
	// state est un etat 'visible' où pas, donc deux valeurs possibles 'visible' ou 'invisible'
	string DataToJson(int sample, float reactionTime, bool success, string state, string direction, float soundShift)
	{
		// Floats are rounded to two decimals with the invariant culture, so a reaction time of
		// 0.4567 is written as 0.46. success becomes a JSON boolean.
		string statsJson = @"{""sample"":" + sample + @", ""reactionTime"":" + reactionTime.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture) + @", ""success"":" + (success ? "true" : "false") + @", ""state"":""" + state + @""", ""direction"":""" + direction + @""", ""soundShift"":" + soundShift.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture) + "}";

		return statsJson;
	}

	string DataToJson(string etat, float average, float accuracy)
	{
		string statsJson = @"{""state"":""" + etat + @""", ""average"":" + average.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture) + ", \"accuracy\":" + accuracy.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture) + "}";

		return statsJson;
	}

	string DataToJsonErreur(int sample, float reactionTime)
	{
		// Here sample is written as a quoted string, and a fixed error text is added under error.
		string statsJson = @"{""sample"":""" + sample + @""", ""reactionTime"":" + reactionTime.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture) + @", ""error"": ""Temps de reaction qui ne peut être negatif !""}";

		return statsJson;
	}

	// GAME EVENTS
	public void StartGame(int stage)
	{
		// Uses the same uint device hash as GetNewLogName, so the entry's userId matches the
		// number at the start of the log name.
		var hash = (uint)SystemInfo.deviceUniqueIdentifier.GetHashCode();
		var now = System.DateTime.Now;
		string data = DataToJson(hash, Application.platform.ToString(), (uint)Screen.width,
			(uint)Screen.height, (uint)Screen.dpi, (uint)now.Year, (uint)now.Month,
			(uint)now.Day, (uint)now.Hour, (uint)now.Minute, (uint)now.Second, (uint)stage);

		string entry = EntryToJson(EventType.STARTGAME, EventStatus.DONE, data);

		WriteEntry(entry);
	}

	public void StatAsteroidErreur(int frameAppear, int sample, float reactionTime)
	{
		string data = DataToJsonErreur(sample, reactionTime);
		// The tick is the caller's frameAppear rather than the current frame, so ticks in the log
		// are not necessarily in increasing order.
		string entry = EntryToJson(frameAppear, EventType.ASTEROID_EXPLOSION, EventStatus.DONE, data);

		WriteEntry(entry);
	}

	public void StatAsteroid(int frameAppear, int sample, float reactionTime, bool success, string state, string direction, float soundShift)
	{
		string data = DataToJson(sample, reactionTime, success, state, direction, soundShift);
		string entry = EntryToJson(frameAppear, EventType.ASTEROID_EXPLOSION, EventStatus.DONE, data);

		WriteEntry(entry);
	}

	public void ComputeStatsAsteroid(string etat, float average, float accuracy)
	{
		string data = DataToJson(etat, average, accuracy);
		string entry = EntryToJson(EventType.ASTEROID_STATS, EventStatus.DONE, data);

		WriteEntry(entry);
	}

	public void MidiEvent(AkMIDIEventCallbackInfo midiInfo)
	{
		string data = DataToJson(midiInfo);
		string entry = EntryToJson(EventType.MIDI, EventStatus.DONE, data);
		WriteEntry(entry);
	}

	public void BpmChange(float bpm)
	{
		string data = DataToJson(bpm, "bpm");
		string entry = EntryToJson(EventType.BPM, EventStatus.DONE, data);
		WriteEntry(entry);
	}

	public void FpfChange(uint fpf)
	{
		string data = DataToJson(fpf, "fpf");
		string entry = EntryToJson(EventType.FPF, EventStatus.DONE, data);
		WriteEntry(entry);
	}

	public void SoundFxEvent(TetrisSoundControler.SoundFx fx)
	{
		string data = DataToJson(fx.ToString(), "fx");
		string entry = EntryToJson(EventType.SOUNDFX, EventStatus.DONE, data);
		WriteEntry(entry);
	}

	// BLOCK EVENTS
	public void Create(string name)
	{
		string data = DataToJson(name);
		string entry = EntryToJson(EventType.CREATE_NEXT, EventStatus.DONE, data);
		WriteEntry(entry);
	}

	public void Launch(Tetromino tetro)
	{
		string data = DataToJson(tetro.type.name, tetro.GetPosition());
		string entry = EntryToJson(EventType.LAUNCH, EventStatus.DONE, data);
		WriteEntry(entry);
	}

	public void Action(GameControler.Move move, EventStatus es, Vector3 offset)
	{
		// The cast keeps the numeric value of move, so the event written is the EventType member
		// at that same position (0 is DROP, 1 is DOWN, and so on).
		EventType eType = (EventType)move;

		string data = DataToJson(offset);
		string entry = EntryToJson(eType, es, data);
		WriteEntry(entry);
	}

	public void Score(uint score, uint lines, uint level, bool done)
	{
		string data = DataToJson(score, lines, level);
		// done chooses DONE; otherwise the score is logged as PENDING.
		string entry = EntryToJson(EventType.SCORE, done ? EventStatus.DONE : EventStatus.PENDING, data);
		WriteEntry(entry);
	}

	public void Key(KeyCode key, bool press)
	{
		// The key is stored by its KeyCode name under key, and press chooses between the press and
		// release events.
		string data = DataToJson(key.ToString(), "key");
		string entry = EntryToJson(press ? EventType.KEYPRESS : EventType.KEYRELEASE, EventStatus.DONE, data);
		WriteEntry(entry);
	}

	public void Button(GameControler.Move move, bool press)
	{
		string data = DataToJson(move.ToString(), "move");
		string entry = EntryToJson(press ? EventType.BUTTONPRESS : EventType.BUTTONRELEASE, EventStatus.DONE, data);
		WriteEntry(entry);
	}

	public void ReleaseBlock(Tetromino tetromino)
	{
		// A release is logged with the same sequence as a destruction, using the RELEASE_ event
		// types.
		DestroyBlock(tetromino, true);
	}

	public void DestroyBlock(Tetromino tetromino, bool release = false)
	{
		// The per-cube entries are wrapped between a PENDING and a DONE entry that carry the same
		// name and rotation, so a reader can tell which cube entries belong to this tetromino.
		string data = DataToJson(tetromino.type.name, tetromino.rotation);

		EventType eType = release ? EventType.RELEASE_TETRO : EventType.DESTROY_TETRO;
		string entry = EntryToJson(eType, EventStatus.PENDING, data);
		WriteEntry(entry);

		DestroyCubes(tetromino.cubes, release);

		entry = EntryToJson(eType, EventStatus.DONE, data);
		WriteEntry(entry);
	}

	public void DestroyAnnounced(Queue<Tetromino> announced)
	{
		// Dequeuing empties the caller's queue while logging.
		while (announced.Count > 0)
		{
			Tetromino tetromino = announced.Dequeue();

			string data = DataToJson(tetromino.type.name, tetromino.rotation);
			string entry = EntryToJson(EventType.DESTROY_NEXT, EventStatus.PENDING, data);
			WriteEntry(entry);

			DestroyCubes(tetromino.cubes);

			entry = EntryToJson(EventType.DESTROY_NEXT, EventStatus.DONE, data);
			WriteEntry(entry);
		}
	}

	public void DestroyGrid(GameObject[,] grid)
	{
		// Empty cells are skipped, and an empty grid still yields the PENDING and DONE pair.
		string entry = EntryToJson(EventType.DESTROY_GRID, EventStatus.PENDING);
		WriteEntry(entry);

		for (int i = 0; i < grid.GetLength(0); ++i)
		{
			for (int j = 0; j < grid.GetLength(1); ++j)
			{
				if (grid[i, j] != null)
				{
					DestroyCube(grid[i, j]);
				}
			}
		}

		entry = EntryToJson(EventType.DESTROY_GRID, EventStatus.DONE);
		WriteEntry(entry);
	}

	public void DestroyLine(uint line, GameObject[] cubes)
	{
		string data = DataToJson(line, "line");
		string entry = EntryToJson(EventType.DESTROY_LINE, EventStatus.PENDING, data);
		WriteEntry(entry);

		DestroyCubes(cubes);

		entry = EntryToJson(EventType.DESTROY_LINE, EventStatus.DONE, data);
		WriteEntry(entry);
	}

	public void DestroyCubes(GameObject[] cubes, bool release = false)
	{
		//we need to go from end to start
		for (int i = cubes.Length - 1; i >= 0; --i)
		{
			DestroyCube(cubes[i], release);
		}
	}

	public void DestroyCube(GameObject cube, bool release = false)
	{
		EventType eType = release ? EventType.RELEASE_CUBE : EventType.DESTROY_CUBE;
		// Records the sprite color, local position and object name, the three fields JsonToColor,
		// JsonToVector3 and JsonToName read back.
		string data = DataToJson(cube.GetComponent<SpriteRenderer>().color, cube.transform.localPosition, cube.name);

		string entry = EntryToJson(eType, EventStatus.DONE, data);
		WriteEntry(entry);
	}

	public void ChangeStage(EventType ev, uint lines, uint holes, uint height)
	{
		// The caller supplies the event type, and the data carries the lines, holes and height
		// counts.
		string data = "{" + UintToJson(lines, "lines") + ", " + UintToJson(holes, "holes") + ", " + UintToJson(height, "height") + "}";
		string entry = EntryToJson(ev, EventStatus.DONE, data);
		WriteEntry(entry);
	}

	public void Gameover()
	{
		// The game-over entry carries no data, so its data field is null.
		string entry = EntryToJson(EventType.GAMEOVER, EventStatus.DONE);
		WriteEntry(entry);
	}
}
