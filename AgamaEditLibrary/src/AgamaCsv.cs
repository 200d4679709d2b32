/*
 * Reads and writes the line-based, comma-separated text files that hold parameter configurations
 * and event logs. ReadCsv splits a file into three parts: a version line, '#name:value' metadata
 * tags, and comma-separated rows. The parameter and log readers check the version line, choose
 * item definitions from its number, and turn the rows into items, lockout snapshots or event
 * records. The two writers build the same three parts and hand them to WriteCsv. QuoteString and
 * UnquoteString escape backslash, newline, carriage return and comma, so a value survives both the
 * line split and the comma split.
 */
namespace NorriZo {
  using System.Collections.Generic;
  using System.Text.RegularExpressions;
  using System;
  using System.IO;


  /// <summary>Class to handle the CSV files that are used to send parameter configurations from Agama Viewer
  /// to the FlexFit and back again.</summary>
  public class AgamaCsv {

    /// <summary>Default file extension for parameter CSVs</summary>
    public const string FileExt = "fxf";

    /// <summary>Default file extension for event log CSVs</summary>
    public const string LogExt = "flg";

    /// <summary>
    /// Returns the version line, the metadata tags in file order, and the remaining rows as lists
    /// of unquoted fields.
    /// </summary>
    static Tuple<string, List<KeyValuePair<string, string>>, List<List<string>>> ReadCsv (string filename) {
      var metadata = new List<KeyValuePair<string, string>>();
      
      // Read all lines into a list of string lists
      var lines = new List<List<string>>();
      // Splitting on "\r" and "\n" separately with RemoveEmptyEntries lets CRLF and LF files parse
      // alike and drops blank lines. Every remaining line therefore has a first character for the
      // '#' test. An empty file leaves no element 0 to index.
      var allLines = FileIO.ReadFromTextFile(filename).Split(new string[] {"\r", "\n"}, StringSplitOptions.RemoveEmptyEntries);
      var magic = allLines[0];
      var lineStrings = new string[allLines.Length - 1];
      Array.ConstrainedCopy(allLines, 1, lineStrings, 0, lineStrings.Length);

      foreach (var lineString in lineStrings) {
        // The "##" version line was removed above, so any '#' line here is a metadata tag.
        if (lineString[0] == '#') {
          // Process metadata tag
        	var split = lineString.IndexOf(':');
          if (split >= 0) {
            // The name runs from after '#' to the first colon, and later colons stay in the value:
            // "#comment:a:b" gives name "comment" and value "a:b". A '#' line with no colon is
            // dropped.
            var mdName = lineString.Substring(1, split-1);
            var mdVal  = UnquoteString(lineString.Substring(split+1));
            metadata.Add(new KeyValuePair<string, string>(mdName, mdVal));
          }
        } else                         { 
          // Process comma separated line
          var subStrings = lineString.Split(',');
          for (var i = 0; i < subStrings.Length; i++) {
            // Trimming comes before unquoting, so an escaped newline at a field's edge is still
            // present when the trim runs and survives it.
            subStrings[i] = UnquoteString(subStrings[i].Trim(new Common().whiteSpace));
          }
          var line = new List<string>(subStrings);
          lines.Add(line);
        }
      }
      return Tuple.Create(magic, metadata, lines);
    }

    /// <summary>Read a parameter configuration information from a given file</summary>
    /// <param name="filename">Input file</param>
    /// <param name="unknownItems">Items in the input file that were not in this build</param>
    /// <param name="missingItems">Items in this build that were not in the input file</param>
    /// <returns>Parameter configuration</returns>
    public static AgamaItemEnvironment ReadParameterCsv (string filename, out List<string> unknownItems, out List<string> missingItems) {
      Tuple<string, List<KeyValuePair<string, string>>, List<List<string>>> data = ReadCsv(filename);
      string magic = data.Item1;
      List<KeyValuePair<string, string>> metadata = data.Item2;
      List<List<string>> lines = data.Item3;

      // unknownItems is assigned before the version check because it is an out parameter, while
      // missingItems is assigned later.
      unknownItems = new List<string>();
      
      // Check the magic
      if (!magic.StartsWith("##AgamaFileVersion:")) throw new IOException("FlexFit File did not contain a version tag");
      
      // Process metadata
      var itemDef = AgamaItemDef.GetItemDef(Int32.Parse(magic.Split(':')[1]));
      // The version number after the colon selects the item definitions: "##AgamaFileVersion:7"
      // reads version 7. A non-numeric value makes Int32.Parse throw.
      var env = new AgamaItemEnvironment(itemDef);
      foreach (KeyValuePair<string, string> tag in metadata) {
        var mdName = tag.Key;
        var mdVal = tag.Value;
        // Unrecognised tag names are ignored. "date" takes the stamp that WriteParameterCsv
        // stored.
        switch (mdName) {
          case "unit":     env.Unit     = mdVal; break;
          case "name":     env.Name     = mdVal; break;
          case "location": env.Location = mdVal; break;
          case "comment":  env.Comment  = mdVal; break;
          case "date":     env.Date     = mdVal; break;
        }
      }

      // Process items
      foreach (List<string> line in lines) {
        var name = line[0];
        // The first field is the item name and the rest are its values: the row "pGain, 10, 20"
        // gives name "pGain" and values ["10","20"].
        var vals = line.GetRange(1, line.Count - 1).ToArray();
        try {
          var item = itemDef.GetNewItem(name);
          // The item goes into env before its values are set. A name that raises
          // ItemNotFoundException is recorded and skipped, and any other exception leaves the
          // method.
          env.PutItem(item);
          item.SetStringValues(vals);
        } catch (ItemNotFoundException) {
          unknownItems.Add(name);
        }        
      }

      // Get any items missing from the file and report them
      missingItems = new List<string>();
      foreach (string itemName in itemDef.GetItemNames()) {
        // Persistent items the file lacks are reported and also added to env as fresh items from
        // GetNewItem, so the returned configuration has every persistent item.
        if (!env.HasItem(itemName) && itemDef.GetItem(itemName).Persistent) {
          missingItems.Add(itemName);
          env.PutItem(itemDef.GetNewItem(itemName));
        }
      }
      
      // ForceParse runs only after every item, including the added missing ones, is in env.
      foreach (var item in env.GetAllItems()) {
      	item.ForceParse();
      }
      
      return env;
    }

    // Regex operations to replace certain escape sequences
    static string QuoteString (string s) {
      // Backslashes are doubled first, so the backslashes that the following replacements add are
      // not doubled again.
      s = new Regex(@"\\").Replace(s, @"\\");
      s = new Regex(@"\n").Replace(s, @"\n");
      s = new Regex(@"\r").Replace(s, @"\r");
      s = new Regex(@",").Replace(s, @"\c");
      return s;
    }
    /// <summary>
    /// Each backslash and the character after it become one character: "\n", "\r" and "\c" give
    /// newline, return and comma, and any other pair gives its second character, so "\\" becomes
    /// "\".
    /// </summary>
    static string UnquoteString (string s) {
      return new Regex(@"\\(.)").Replace(s, m => {
        switch (m.Groups[1].Value) {
          case "n": return "\n";
          case "r": return "\r";
          case "c": return ",";
          default:  return m.Groups[1].Value;
        }
      });
    }

    /// <summary>
    /// magic must carry its own trailing newline. Each tag is written as "#key:value" with only the
    /// value quoted, and each row is written as escaped fields joined by ", ".
    /// </summary>
    static void WriteCsv (string filename, string magic, List<KeyValuePair<string, string>> metadata, List<List<string>> lines) {
      // Write magic
      var s = magic;

      // Write metadata
      for (var i = 0; i < metadata.Count; i++) {
        s += string.Format("#{0}:{1}\n", metadata[i].Key, QuoteString(metadata[i].Value));
      }

      // Write each line
      foreach (List<string> line in lines) {
        var lineStrings = new List<string>();
        foreach (string lineString in line) {
          lineStrings.Add(QuoteString(lineString));
        }
        s += string.Join(", ", lineStrings) + "\n";
      }
      // WriteToTextFile returns 0 when the file could not be written.
      if (FileIO.WriteToTextFile(filename, s) == 0) throw new IOException("The file could not be written");
    }

    /// <summary>Write a parameter configuration to a file.</summary>
    /// <param name="filename">Output file</param>
    /// <param name="env">Configuration to save</param>
    public static void WriteParameterCsv (string filename, AgamaItemEnvironment env) {

      // Magic
      var magic = string.Format("##AgamaFileVersion:{0}\n", env.ItemDef.Version);

      // Initialize metadata and lines
      var md = new List<KeyValuePair<string, string>>();
      var lines = new List<List<string>>();

      // Generate metadata
      var stampTime = DateTime.Now.ToString();
      // env.Date takes the same stamp that goes into the file, so the saved and in-memory dates
      // match.
      env.Date = stampTime;
      // mdNames and mdVals are paired by index, and the names match the cases that
      // ReadParameterCsv recognises.
      var mdNames = new string[] {"unit", "name", "location", "comment", "date"};
      var mdVals  = new string[] {env.Unit, env.Name, env.Location, env.Comment, stampTime};
      for (var i = 0; i < mdNames.Length; i++) md.Add(new KeyValuePair<string, string>(mdNames[i], mdVals[i]));

      // Generate lines
      foreach (AgamaItem item in env.GetAllItems()) {
        // Only persistent items are saved, matching ReadParameterCsv's check that reports missing
        // persistent items.
        if (item.Persistent) {
          var line = new List<string>();
          line.Add(item.Name);
          line.AddRange(item.GetStringValues());
          lines.Add(line);
        }
      }

      WriteCsv(filename, magic, md, lines);
    }

    /// <summary>Read a list of snapshots and a list of events from a flame event log file.</summary>
    public static Tuple<LockoutSnapshot[], EventRecord[]> ReadLogCsv (string filename) {
      var lockouts = new List<LockoutSnapshot>();
      var events = new List<EventRecord>();
      var unknownItems = new List<string>();

      // Setup...
      Tuple<string, List<KeyValuePair<string, string>>, List<List<string>>> data = ReadCsv(filename);
      string magic = data.Item1;
      List<KeyValuePair<string, string>> metadata = data.Item2;
      List<List<string>> lines = data.Item3;

      var lockoutOrder = new string[0];
      AgamaItemDef itemDef = null;
      if (!magic.StartsWith("##AgamaLogFile:")) throw new IOException("FlexFit Log File did not contain a version tag");
      var iVer = Int32.Parse(magic.Split(':')[1]);
      // Version 0, which WriteLogCsv uses when it has neither lockouts nor events, leaves itemDef
      // null. Any item or event row then has no definitions to parse against.
      if (iVer != 0) itemDef = AgamaItemDef.GetItemDef(iVer);
      
      // Process metadata
      foreach (KeyValuePair<string, string> tag in metadata) {
        var mdName = tag.Key;
        var mdVal = tag.Value;
        switch (mdName) {
          // WriteLogCsv joins the order with ',', QuoteString turns those commas into "\c", and
          // ReadCsv unquotes them back. The split here therefore recovers the original names.
          case "lockoutorder": lockoutOrder = mdVal.Split(','); break;
        }
      }

      // The rows form a small state machine. Rows after a "[Lockout]" row belong to that snapshot
      // until the next "[Lockout]" or "[Events]" row, and once "[Events]" is seen every later row
      // except "[Lockout]" is an event.
      var parsingEvents = false;
      LockoutSnapshot currentLockout = null;

      foreach (List<string> line in lines) {

        var lineStart = line[0];
        var lineStrings = line.GetRange(1, line.Count - 1).ToArray();

        if (lineStart == "[Events]")   parsingEvents = true;
        else if (lineStart == "[Lockout]") {
        
          // New lockout snapshot
          currentLockout = new LockoutSnapshot();
          currentLockout.DisplayOrder = lockoutOrder;
          // A "[Lockout]" row carries a timestamp and a message, parsed with DateTime.Parse under
          // the current culture.
          currentLockout.Timestamp = DateTime.Parse(lineStrings[0]);
          currentLockout.Message = lineStrings[1];
          currentLockout.Environment = new AgamaItemEnvironment(itemDef);
          lockouts.Add(currentLockout);

        } else if (!parsingEvents) {

          // Parse an item and save it
          try {
            // An item row must come after a "[Lockout]" row, since it is stored in currentLockout.
            AgamaItem item = itemDef.GetNewItem(lineStart);
            currentLockout.Environment.PutItem(item);
            item.SetStringValues(lineStrings);
          } catch (ItemNotFoundException) {
            unknownItems.Add(lineStart);
          }

        } else {
        
          // Parse an event
          var timestamp = lineStart;
          EventRecord eventRecord = new EventRecord();
          eventRecord.ItemDef = itemDef;
          eventRecord.Timestamp = DateTime.Parse(timestamp);
          // An event row holds a timestamp, an EventHistoryType enum name and a message. GetEnum
          // returns null for a name not in the group, so Type can be null.
          eventRecord.Type = itemDef.GetEnumGroup("EventHistoryType").GetEnum(lineStrings[0]);
          eventRecord.Message = lineStrings[1];
          events.Add(eventRecord);

        }

      }
      
      // As in ReadParameterCsv, ForceParse runs only after every snapshot holds all of its items.
      foreach (var snapshot in lockouts) {
        foreach (var item in snapshot.Environment.GetAllItems()) {
          item.ForceParse();
        }
      }

      return Tuple.Create(lockouts.ToArray(), events.ToArray());
    }

    /// <summary>Write a list of snapshots and a list of events to a flame event log file.</summary>
    public static void WriteLogCsv (string filename, LockoutSnapshot[] lockouts, EventRecord[] events) {

      // Magic
      var magic = "##AgamaLogFile:";
      var md = new List<KeyValuePair<string, string>>();
      var lines = new List<List<string>>();

      // Write itemdef version and load lockout order
      if (lockouts.Length > 0)      {
        // The version comes from the first lockout, or failing that the first event, or is 0 if
        // both arrays are empty. Only the first lockout's DisplayOrder is saved.
        magic += lockouts[0].Environment.ItemDef.Version;
        var lockString = string.Join(",", lockouts[0].DisplayOrder);
        md.Add(new KeyValuePair<string, string>("lockoutorder", lockString));
      } else if (events.Length > 0) {
        magic += events[0].ItemDef.Version;
      } else {
        magic += 0;
      }
      magic += "\n";

      foreach (var lockout in lockouts) {
        var line = new List<string>();
        line.Add("[Lockout]");
        // DateTime.ToString uses the current culture, and ReadLogCsv reads it with DateTime.Parse,
        // so files must be read under a culture that parses this format.
        line.Add(lockout.Timestamp.ToString());
        line.Add(lockout.Message);
        lines.Add(line);
        // Unlike WriteParameterCsv, every item in the snapshot is written, persistent or not.
        foreach (var item in lockout.Environment.GetAllItems()) {
          var itemLine = new List<string>();
          itemLine.Add(item.Name);
          itemLine.AddRange(item.GetStringValues());
          lines.Add(itemLine);
        }
      }
      
      // The "[Events]" marker is always written, even with no events, so the reader switches to
      // event rows after the last snapshot.
      lines.Add(new List<string>( new string[] {"[Events]"} ));
      
      foreach (var evt in events) {
        // The type is written by its enum Name, which ReadLogCsv looks up with GetEnum.
        var line = new List<string>( new string[] { evt.Timestamp.ToString(), evt.Type.Name, evt.Message } );
        lines.Add(line);
      }

      WriteCsv(filename, magic, md, lines);

    }
  }
}
