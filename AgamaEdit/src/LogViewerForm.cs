/*
 * Shows event records and lockout snapshots together in one grid, newest first, and saves them to
 * a log file. The constructor stores both arrays and, when no file name is given, opens the save
 * dialog at once. On Load, SetUpEventsGrid sorts the arrays in place and merges them by timestamp
 * into rows. A row tied to a snapshot keeps that snapshot's index in its Tag, and
 * ShowSnapshotItems reads that index back from the same sorted lockouts array to open a modal
 * LockoutSnapshotForm.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using System.IO;


namespace NorriZo
{
    public partial class LogViewerForm : Form
    {
        /// <summary>
        /// Sorted in place by SetUpEventsGrid; after that, row Tags hold indices into this array.
        /// </summary>
        private LockoutSnapshot[] lockouts;
        private EventRecord[] events;

        // Comparer to sort events and snapshots by timestamp.
        public class TimestampComparer : System.Collections.IComparer
        {
            /// <summary>
            /// Orders newest first by comparing y with x, so after Array.Sort index 0 holds the
            /// latest timestamp. The type of x alone picks the cast, so both arguments must be of
            /// the same type.
            /// </summary>
            int System.Collections.IComparer.Compare(object x, object y)
            {
                if (x.GetType() == typeof(EventRecord))
                {
                    return System.DateTime.Compare(((EventRecord)y).Timestamp, ((EventRecord)x).Timestamp);
                }
                else
                {
                    return System.DateTime.Compare(((LockoutSnapshot)y).Timestamp, ((LockoutSnapshot)x).Timestamp);
                }
            }
        }

        public LogViewerForm(LockoutSnapshot[] lockouts, EventRecord[] events, string FileName)
        {
            this.lockouts = lockouts;
            this.events = events;
            InitializeComponent();
            // With no file name, the save dialog opens before the form is shown and before the
            // arrays are sorted.
            if (FileName == null || FileName == "")
            {
                save();
            }
            if (FileName != null && FileName != "")
            {
                // Only the file name part appears in the title, e.g. a path ending in run.flg
                // gives "Log Viewer : run.flg".
                Text = "Log Viewer : " + Path.GetFileName(FileName);
            }
            else
            {
                Text = "Log Viewer";
            }
        }

        private string TimestampString( DateTime timestamp)
        {
            // Short date and short time follow the current culture and drop seconds, so two
            // entries in the same minute show the same text, even though sorting and matching use
            // the full timestamp.
            return timestamp.ToShortDateString() + " " + timestamp.ToShortTimeString();
        }

        private void SetUpEventsGrid(DataGridView gv, LockoutSnapshot[] lockouts, EventRecord[] events)
        {
            // Columns are rebuilt each time, so calling this again replaces the whole grid.
            gv.Rows.Clear();
            gv.Columns.Clear();
            gv.Columns.Add("Time", "Time");
            gv.Columns.Add("Type", "Type");
            gv.Columns.Add("Message", "Message");
            gv.Columns.Add("Items", "Lockout \n   Data");
            gv.Columns["Time"].AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;
            gv.Columns["Type"].AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;
            gv.Columns["Message"].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            gv.Columns["Items"].AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;
            foreach (DataGridViewColumn col in gv.Columns)
            {
                // Header sorting is turned off, so the time order built below is the only one
                // shown.
                col.SortMode = DataGridViewColumnSortMode.NotSortable;
            }
            // Walk both sorted arrays from their last element, attaching each LockoutSnapshot
            // to the lockout event with the same timestamp, then add any remaining snapshots.
            int first_lockout = lockouts.Length - 1;
            // Taken before sorting, which is harmless because only the lengths are used.
            int first_event = events.Length - 1;
            var rows = new List<DataGridViewRow>();
            Array.Sort(events, new TimestampComparer());
            Array.Sort(lockouts, new TimestampComparer());
            // The two loops take turns in time order: a snapshot older than the next event can match
            // no later event, so it gets a row of its own before that event and the newer snapshots
            // still pair up.
            while (first_event >= 0 || first_lockout >= 0)
            {
                // An event goes next when no snapshot remains or the oldest remaining snapshot is
                // not older than it, so on equal timestamps the event row comes first and can
                // claim that snapshot.
                while (first_event >= 0 && (first_lockout < 0 || lockouts[first_lockout].Timestamp >= events[first_event].Timestamp))
                {
                    EventRecord evt = events[first_event];
                    LockoutSnapshot lockout = null;
                    if (first_lockout >= 0)
                    {
                        lockout = lockouts[first_lockout];
                    }
                    var row = new DataGridViewRow();
                    row.Cells.Add(new DataGridViewTextBoxCell { Value = TimestampString(evt.Timestamp) });
                    row.Cells.Add(new DataGridViewTextBoxCell { Value = evt.Type.Description });
                    row.Cells.Add(new DataGridViewTextBoxCell { Value = evt.Message });
                    // A snapshot is attached only to a Lockout-type event with exactly the same
                    // timestamp; a matched snapshot is consumed, so it does not also get a row of
                    // its own.
                    if (evt.Type == evt.ItemDef.GetEnum("EventHistoryType", "Lockout") && lockout != null)
                    {
                        if (evt.Timestamp == lockout.Timestamp)
                        {
                            row.Cells.Add(new DataGridViewButtonCell { Value = "..." });
                            // The index into the sorted lockouts array, read back by
                            // ShowSnapshotItems.
                            row.Tag = first_lockout;
                            first_lockout--;
                        }
                    }
                    else {
                        row.Cells.Add(new DataGridViewTextBoxCell());
                        row.Tag = null;
                    }
                    rows.Add(row);
                    first_event--;
                }
                // Snapshots strictly older than the next event get their own rows. Example: events
                // at 1:00 (Lockout) and 3:00 and snapshots at 1:00 and 2:00. The 1:00 event takes
                // the 1:00 snapshot, the 2:00 snapshot gets its own row, and then the 3:00 event
                // follows with an empty data cell.
                while (first_lockout >= 0 && (first_event < 0 || lockouts[first_lockout].Timestamp < events[first_event].Timestamp))
                {
                    var row = new DataGridViewRow();
                    LockoutSnapshot lockout = lockouts[first_lockout];
                    row.Cells.Add(new DataGridViewTextBoxCell { Value = TimestampString(lockout.Timestamp) });
                    row.Cells.Add(new DataGridViewTextBoxCell { Value = lockout.Environment.ItemDef.GetEnum("EventHistoryType", "Lockout").Description });
                    string msg = lockout.Message;
                    // The Type column already names the lockout, so the prefix is dropped;
                    // "LOCKOUT: Door open" shows as "Door open".
                    if (msg.StartsWith("LOCKOUT: "))
                    {
                        msg = msg.Substring("LOCKOUT: ".Length);
                    }
                    row.Cells.Add(new DataGridViewTextBoxCell { Value = msg });
                    row.Cells.Add(new DataGridViewButtonCell { Value = "..." });
                    row.Tag = first_lockout;
                    rows.Add(row);
                    first_lockout--;
                }
            }
            // Rows were added oldest first, so reversing puts the newest at the top.
            rows.Reverse();
            gv.Rows.AddRange(rows.ToArray());
        }

        private void LogViewerForm_Load(object sender, EventArgs e)
        {
            // Setting up of the data entry grid
            SetUpEventsGrid(DataGridViewEvents, lockouts, events);
        }

        private void SaveButton_Click(object sender, EventArgs e)
        {
            // Save the data,
            // either called by user or called from the constructor.
            save(); 
        }

        private void save()
        {
            // Clearing FileName stops the dialog from offering the name chosen last time.
            saveFileDialog1.FileName = null;
            saveFileDialog1.Title = "Save BraneLio Logs";
            saveFileDialog1.Filter = "BraneLio Log files (*.flg)|*.flg|All files (*.*)|*.*";
            saveFileDialog1.RestoreDirectory = true;
            saveFileDialog1.OverwritePrompt = true;
            // When called from the constructor, save dialog will appear automatically
            // when called from user, it is prompted by the save button.
            if (saveFileDialog1.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                try
                {
                    // Only IOException is caught and reported in a message box; any other
                    // exception from the write reaches the caller.
                    AgamaCsv.WriteLogCsv(saveFileDialog1.FileName, lockouts, events);
                }
                catch (IOException ex)
                {
                    MessageBox.Show(this,
                        String.Format("Couldn't save {0}: {1}", Path.GetFileName(saveFileDialog1.FileName), ex.Message),
                        "File Save Error");
                }
            }
        }

        private void ShowSnapshotItems(int row)
        {
            // Header clicks report RowIndex -1, so they are ignored.
            if (row >= 0) {
                object index = DataGridViewEvents.Rows[row].Tag;
                // Rows with a null Tag have no snapshot and open nothing.
                if (index != null)
                {
                    // The form is shown modally and disposed when it closes.
                    using (LockoutSnapshotForm lockoutForm = new LockoutSnapshotForm(lockouts[(int)index]))
                        lockoutForm.ShowDialog();
                }
            }
        }

        private void CloseButton_Click(object sender, EventArgs e)
        {
            // The designer also gives this button DialogResult Cancel, so a modal caller receives
            // Cancel.
            Close();
        }



        private void DataGridViewEvents_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            // A single click opens a snapshot only in the Items column, where the button cell
            // sits.
            if (e.ColumnIndex == DataGridViewEvents.Columns["Items"].Index)
            {
                ShowSnapshotItems(e.RowIndex);
            }
        }

        private void DataGridViewEvents_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            // A double click on any cell of the row opens its snapshot.
            ShowSnapshotItems(e.RowIndex);
        }
    }
}
