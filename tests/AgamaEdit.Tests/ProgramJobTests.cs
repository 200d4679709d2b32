/*
 * Drives the editor's windows in-process through reflection: helpers read private fields, call
 * non-public handlers and walk control trees. Each fact shows a form and pumps messages with
 * Application.DoEvents, then checks grids, menus and status labels. Modal dialogs are answered by
 * WithDialogs, whose WinForms timer tries one answer callback at a time while the blocking step
 * pumps messages. The answers must therefore be listed in the order their dialogs appear. Online
 * jobs use a Controller whose Port is typed into the port selection dialog. Printing is checked by
 * invoking the page handler on a bitmap until it reports no more pages.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using NorriZo;
using Xunit;

namespace NorriZo.Tests {

  /// <summary>The jobs the program part joins: start, item grids, viewers and the printout (under Xvfb).</summary>
  public class ProgramJobTests {

    /// <summary>
    /// For version 1 this gives &lt;base directory&gt;/templates/1/Gas Boiler.fxf, so the templates
    /// must be copied beside the test binaries.
    /// </summary>
    static string TemplatePath(int version) {
      return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "templates", version.ToString(), "Gas Boiler.fxf");
    }

    static T Field<T>(object owner, string name) {
      var type = owner.GetType();
      FieldInfo field;
      while ((field = type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic)) == null) type = type.BaseType;
      return (T)field.GetValue(owner);
    }

    /// <summary>
    /// AllControls yields parents before their children, so this picks the first match in
    /// depth-first order, or null when there is none.
    /// </summary>
    static T ControlOf<T>(Control parent) where T : Control {
      return AllControls(parent).OfType<T>().FirstOrDefault();
    }

    static List<string> Column(DataGridView gv, string column) {
      // Convert.ToString turns a null cell value into "", which is why an empty Min cell compares
      // equal to "".
      return gv.Rows.Cast<DataGridViewRow>().Select(r => Convert.ToString(r.Cells[column].Value)).ToList();
    }

    static object Call(object owner, string method, params object[] args) {
      // The method is found by name alone on the owner's runtime type; NonPublic also reaches
      // inherited protected members such as DataGridView.OnCellMouseClick.
      return owner.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(owner, args);
    }

    static AgamaItemSource SourceOf(MainForm form) {
      // The non-public File property holds the form's current item source; tests compare it by
      // reference to see whether an open replaced it.
      return (AgamaItemSource)typeof(MainForm).GetProperty("File", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
    }

    static IEnumerable<Control> AllControls(Control parent) {
      foreach (Control c in parent.Controls) {
        yield return c;
        foreach (var inner in AllControls(c)) yield return inner;
      }
    }

    static Form OpenDialog() {
      // The last visible modal form in Application.OpenForms is taken as the topmost dialog; null
      // when no modal is showing.
      return Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible && f.Modal);
    }

    /// <summary>
    /// Runs a step while a timer answers, in turn, the modal dialogs it opens. Each answer
    /// returns true once its dialog was there and it answered it.
    /// </summary>
    static void WithDialogs(Action step, params Func<bool>[] answers) {
      // next indexes the answer still waiting for its dialog, and it only moves on when that
      // answer reports success, so no answer runs before the ones ahead of it.
      int next = 0;
      // The step blocks in a modal loop that still pumps WinForms messages, so Tick fires every
      // 100 ms inside it; leaving the using block disposes the timer and stops it.
      using (var timer = new Timer { Interval = 100 }) {
        timer.Tick += (sender, e) => { if (next < answers.Length && answers[next]()) next++; };
        timer.Start();
        step();
      }
      // A dialog that never opened leaves next short of the answer count and fails here.
      Assert.Equal(answers.Length, next);
    }

    static Func<bool> Click(string text) {
      return () => {
        var dialog = OpenDialog();
        // Mnemonic ampersands are removed, so "&No" matches "No".
        var button = dialog == null ? null : AllControls(dialog).OfType<Button>().FirstOrDefault(b => b.Text.Replace("&", "") == text);
        // False leaves next unchanged, so the timer tries this answer again on the next tick.
        if (button == null) return false;
        button.PerformClick();
        return true;
      };
    }

    /// <summary>Types a path into Mono's file dialog and opens it.</summary>
    static Func<bool> ChooseFile(FileDialog dialog, string path) {
      return () => {
        // Until the Mono dialog's private form is visible the answer waits; then its private name
        // box and open button are used by field name.
        if (!Field<Form>(dialog, "form").Visible) return false;
        Field<ComboBox>(dialog, "fileNameComboBox").Text = path;
        Field<Button>(dialog, "openSaveButton").PerformClick();
        return true;
      };
    }

    static Func<bool> ChoosePort(string port) {
      return () => {
        // Only an AgamaSelectForm on top is answered: the port goes into its first combo box, and
        // success depends on the following OK click finding its button.
        var dialog = OpenDialog() as AgamaSelectForm;
        if (dialog == null) return false;
        ControlOf<ComboBox>(dialog).Text = port;
        return Click("OK")();
      };
    }

    [Fact]
    public void StartsWithAFileAndOffersTheTemplates() {
      // The second argument true makes the Set Serial Number item available; the later form built
      // with null and false checks that it is hidden.
      using (var form = new MainForm(TemplatePath(1), true)) {
        form.Show();
        Application.DoEvents();
        var grid = Field<DataGridView>(form, "ItemsGridView");
        Assert.Contains("60", Column(grid, "Value"));
        Assert.Contains("R1.0", Field<ToolStripStatusLabel>(form, "toolStripStatusLabelVersion").Text);
        Assert.Equal("FlexFit File: Gas Boiler.fxf", Field<ToolStripStatusLabel>(form, "toolStripStatusLabelCsv").Text);
        Assert.True(Field<ToolStripMenuItem>(form, "ToolStripMenuItemSetSerialNumber").Available);
        var newItems = Field<ToolStripMenuItem>(form, "ToolStripMenuItemNew").DropDownItems.Cast<ToolStripItem>().Select(i => i.Text);
        // The empty text is the separator between the default entry and the template names.
        Assert.Equal(new[] { "&Default", "", "Gas Boiler" }, newItems);
        form.Close();
      }
      using (var form = new MainForm(null, false)) {
        Assert.False(Field<ToolStripMenuItem>(form, "ToolStripMenuItemSetSerialNumber").Available);
      }
    }

    /// <summary>Edits a Value cell as a user does: current cell, editor, text or choice, end of the edit.</summary>
    static void EditCell(DataGridView gv, int row, string text) {
      gv.CurrentCell = gv["Value", row];
      // BeginEdit(true) selects the cell's content and must create the editing control, or the
      // test fails here.
      Assert.True(gv.BeginEdit(true));
      var combo = gv.EditingControl as ComboBox;
      // Combo box cells take a choice from their item list, so SelectedItem is set instead of
      // Text.
      if (combo != null) combo.SelectedItem = text;
      else gv.EditingControl.Text = text;
      Assert.True(gv.EndEdit());
      // DoEvents lets the committed value reach the environment and the redrawn row before the
      // checks.
      Application.DoEvents();
    }

    [Fact]
    public void ItemGridEditsGoThroughTheSource() {
      var env = AgamaItemDef.GetItemDef(1).NewDefaultPersistentEnvironment();
      // Dirty is cleared first so the later check proves the grid edits set it.
      env.Dirty = false;
      using (var form = new Form())
      using (var gv = new DataGridView { AllowUserToAddRows = false, Dock = DockStyle.Fill }) {
        form.Controls.Add(gv);
        AgamaCatalogs.SetUpItemGrid(gv, env);
        gv.Rows.Add(AgamaCatalogs.GridRowForAgamaItem(env.GetItem("pPurgeTime"), true));
        // The extra argument 1 binds the row to element 1 of the array item; the checks below see
        // only that element change and a description ending in "2".
        gv.Rows.Add(AgamaCatalogs.GridRowForAgamaItem(env.GetItem("pAuxInputDelay"), true, 1));
        gv.Rows.Add(AgamaCatalogs.GridRowForAgamaItem(env.GetItem("pFuel1Type"), true));
        form.Show();
        Application.DoEvents();
        // The enum row has no minimum, so its Min cell is empty.
        Assert.Equal(new[] { "0", "0", "" }, Column(gv, "Min"));
        EditCell(gv, 0, "45");
        EditCell(gv, 1, "9");
        EditCell(gv, 2, "Propane");
        Assert.Equal("45", env.GetItem("pPurgeTime").GetStringValue(0));
        // Only element 1 took the edit; elements 0 and 2 keep their default of 5.
        Assert.Equal(new[] { "5", "9", "5" }, env.GetItem("pAuxInputDelay").GetStringValues());
        Assert.Equal("Propane", env.GetItem("pFuel1Type").GetValueDisplayString());
        Assert.True(env.Dirty);
        Assert.Equal(new[] { "45", "9", "Propane" }, Column(gv, "Value"));
        Assert.Equal("Aux input delay (s) 2", Column(gv, "Desc")[1]);
        form.Close();
      }
    }

    [Fact]
    public void RowMenuJumpsToTheItemsGroup() {
      using (var form = new MainForm(TemplatePath(1), false)) {
        form.Show();
        Application.DoEvents();
        var grid = Field<DataGridView>(form, "ItemsGridView");
        int row = Column(grid, "Desc").IndexOf("Pre-purge time (s)");
        // A right-click on column 2 of the found row; calling the protected handler directly opens
        // the row's context menu without a real mouse event.
        var click = new DataGridViewCellMouseEventArgs(2, row, 5, 5, new MouseEventArgs(MouseButtons.Right, 1, 0, 0, 0));
        Call(grid, "OnCellMouseClick", click);
        var menu = grid.Rows[row].ContextMenuStrip;
        Assert.True(menu.Visible);
        menu.Items[0].PerformClick();
        Assert.Equal("Burner", Field<TreeView>(form, "treeViewGroups").SelectedNode.Text);
        form.Close();
      }
    }

    [Fact]
    public void OpeningAnotherFileKeepsTheOpenOneUnlessItOpens() {
      // A unique temporary name keeps runs apart; the text is not a parameter file, so opening it
      // must fail.
      var bad = Path.Combine(Path.GetTempPath(), "agama-bad-" + Guid.NewGuid().ToString("N") + ".fxf");
      File.WriteAllText(bad, "not a parameter file\n");
      using (var form = new MainForm(TemplatePath(1), false)) {
        form.Show();
        Application.DoEvents();
        var grid = Field<DataGridView>(form, "ItemsGridView");
        EditCell(grid, Column(grid, "Desc").IndexOf("Pre-purge time (s)"), "45");
        // Kept to show by reference that neither failed open replaced the source.
        var source = SourceOf(form);
        // A recent file asks before it closes unsaved edits; No keeps them.
        WithDialogs(() => Call(form, "OnMruFile", 1, TemplatePath(2)), Click("No"));
        Assert.Same(source, SourceOf(form));
        // A file that fails to open is reported and leaves the open one as it was.
        WithDialogs(() => Call(form, "ToolStripMenuItemOpen_Click", null, EventArgs.Empty),
          Click("Yes"), ChooseFile(Field<OpenFileDialog>(form, "openFileDialog1"), bad), Click("OK"));
        Assert.Same(source, SourceOf(form));
        Assert.Equal("FlexFit File: Gas Boiler.fxf", Field<ToolStripStatusLabel>(form, "toolStripStatusLabelCsv").Text);
        var tree = Field<TreeView>(form, "treeViewGroups");
        // Selecting a group refills the grid from the source, so finding 45 afterwards shows the
        // unsaved edit survived.
        tree.SelectedNode = tree.Nodes[0].Nodes[0];
        Assert.Contains("45", Column(grid, "Value"));
        // Clearing Dirty keeps Close from asking about unsaved edits with no answer waiting.
        source.Dirty = false;
        form.Close();
      }
      File.Delete(bad);
    }

    [Fact]
    public void CancelledReadKeepsEditingOnline() {
      using (var ctl = new Controller(1, 6))
      using (var form = new MainForm(null, false)) {
        form.Show();
        Application.DoEvents();
        WithDialogs(() => Call(form, "ToolStripMenuItemEditAgamaOnline_Click", null, EventArgs.Empty), ChoosePort(ctl.Port));
        // Read Configuration closes the connection for its own; cancelled, editing goes on online.
        WithDialogs(() => Call(form, "ToolStripMenuItemReadAgama_Click", null, EventArgs.Empty), Click("Cancel"), ChoosePort(ctl.Port));
        // The cast throws unless the form's source is still an online connection.
        var conn = (AgamaConnection)SourceOf(form);
        Assert.Equal("0", conn.GetItem("pPurgeTime").GetStringValue(0));
        form.Close();
        conn.Close();
      }
    }

    [Fact]
    public void WriteQuestionsFocusTheDefaultAndCountACloseAsNoChoice() {
      string focused = null;
      int answer = 0;
      // The last argument selects the default button, index 1, "Check security level &again"; a
      // dialog closed without a button returns -1.
      WithDialogs(() => answer = FlexMessageBox.Show("Insufficient security level", "Not written:\nFGR delay",
          new[] { "&Cancel write attempt", "Check security level &again", "&Skip these items" }, 1),
        () => {
          var dialog = OpenDialog();
          if (dialog == null) return false;
          // ActiveControl is the control that has focus, which must be the default button.
          focused = dialog.ActiveControl.Text;
          dialog.Close();
          return true;
        });
      Assert.Equal("Check security level &again", focused);
      Assert.Equal(-1, answer);
    }

    [Fact]
    public void LogViewerPairsLockoutEventsWithSnapshots() {
      var def = AgamaItemDef.GetItemDef(1);
      // Each snapshot carries its own environment holding only vFlameSignal, listed in
      // DisplayOrder.
      Func<DateTime, string, LockoutSnapshot> snapshot = (time, msg) => {
        var s = new LockoutSnapshot { Timestamp = time, Message = msg, Environment = new AgamaItemEnvironment(def), DisplayOrder = new[] { "vFlameSignal" } };
        s.Environment.PutItem(def.GetNewItem("vFlameSignal"));
        return s;
      };
      Func<DateTime, string, string, EventRecord> evt = (time, type, msg) =>
        new EventRecord { ItemDef = def, Timestamp = time, Message = msg, Type = def.GetEnum("EventHistoryType", type) };
      var t0 = new DateTime(2024, 3, 14, 8, 15, 0);
      // The oldest snapshot has no event left in the log.
      var snaps = new[] { snapshot(t0, "LOCKOUT: Flame failure"), snapshot(t0.AddDays(30), "LOCKOUT: Limit open"),
                          snapshot(t0.AddDays(-40), "LOCKOUT: Ignition failure") };
      var events = new[] { evt(t0.AddMinutes(-17), "PowerOn", "Power on"), evt(t0, "Lockout", "Flame failure"), evt(t0.AddDays(3), "Alarm", "Stack hot") };
      using (var form = new LogViewerForm(snaps, events, "log.flg")) {
        form.Show();
        Application.DoEvents();
        var gv = ControlOf<DataGridView>(form);
        // Rows run newest first: the +30 days snapshot, the +3 days alarm, the t0 lockout merged
        // with its snapshot, the power-on 17 minutes earlier, then the old unmatched snapshot.
        Assert.Equal(new[] { "Limit open", "Stack hot", "Flame failure", "Power on", "Ignition failure" }, Column(gv, "Message"));
        // Tags number only the rows that carry a snapshot, 0 to 2 in display order; event-only
        // rows have null.
        Assert.Equal(new object[] { 0, null, 1, null, 2 }, gv.Rows.Cast<DataGridViewRow>().Select(r => r.Tag));
        // The paired lockout row's Items cell shows "..." as its link to the snapshot.
        Assert.Equal("...", gv["Items", 2].Value);
        Assert.Equal("Log Viewer : log.flg", form.Text);
        form.Close();
      }
      using (var view = new LockoutSnapshotForm(snaps[0])) {
        view.Show();
        Application.DoEvents();
        var gv = ControlOf<DataGridView>(view);
        Assert.Equal(new[] { def.GetItem("vFlameSignal").Description }, Column(gv, "Desc"));
        // The snapshot view lists values without the Min column of the editing grid.
        Assert.False(gv.Columns.Contains("Min"));
        view.Close();
      }
    }

    [Fact]
    public void CurveViewerShowsTheSetsPointsPerCurve() {
      var env = ControllerJobTests.Template(1);
      using (var form = new CurveViewerForm(env)) {
        form.Show();
        Application.DoEvents();
        var gv = ControlOf<DataGridView>(form);
        Assert.Equal(3, gv.Rows.Count);
        var fuel = env.GetItem("ccFuel_1_VariableSpeed").GetStringValues().Take(3);
        // Cell 1 of the three rows must hold the first three values of the fuel curve item.
        Assert.Equal(fuel, gv.Rows.Cast<DataGridViewRow>().Select(r => Convert.ToString(r.Cells[1].Value)));
        // Each column is wide enough for its cells, so "1000" is not cut.
        Assert.All(gv.Rows.Cast<DataGridViewRow>().SelectMany(r => r.Cells.Cast<DataGridViewCell>()),
          c => Assert.True(c.OwningColumn.Width >= c.PreferredSize.Width, Convert.ToString(c.Value)));
        Assert.Equal(4, ControlOf<ComboBox>(form).Items.Count);
        form.Close();
      }
    }

    [Fact]
    public void PrintoutCoversParametersCurvesAndServos() {
      var env = ControllerJobTests.Template(1);
      var servos = new ServoData();
      // Fills ServoColumnHeaders and Values from the environment; row 1 of Values holds the
      // display string of element 1 of pServoFunction.
      servos.GetServoData(env);
      Assert.Equal(new[] { "Servo", "Servo function", "Servo maximum position", "Servo minimum position" }, servos.ServoColumnHeaders);
      Assert.Equal(4, servos.Values.Count);
      Assert.Equal(env.GetItem("pServoFunction").GetValueDisplayString(1), servos.Values[1][1]);

      // Printing needs an installed printer under Mono, so the form's page handler draws on a bitmap.
      using (var form = new MainForm(TemplatePath(1), false))
      using (var bitmap = new Bitmap(850, 1100))
      using (var g = Graphics.FromImage(bitmap)) {
        var handler = typeof(MainForm).GetMethod("AgamaPrintDocument_PrintPage", BindingFlags.Instance | BindingFlags.NonPublic);
        // The short page is shorter than the longest parameter group, which goes on over pages.
        foreach (int height in new[] { 900, 250 }) {
          int pages = 0;
          PrintPageEventArgs e;
          do {
            // The margin rectangle starts at (100, 100) and is 650 wide; the page bounds are 200
            // taller than the margin height.
            e = new PrintPageEventArgs(g, new Rectangle(100, 100, 650, height), new Rectangle(0, 0, 850, height + 200), null);
            handler.Invoke(form, new object[] { null, e });
            pages++;
          } while (e.HasMorePages && pages < 50);
          Assert.False(e.HasMorePages);
          Assert.InRange(pages, 3, 49);
          // PrintPageNumber is back to 0 after the last page, so a later print starts again from
          // page one.
          Assert.Equal(0, Field<int>(form, "PrintPageNumber"));
        }
      }
    }

    [Fact]
    public void RecentFilesAreListedInlineAndKeptInTheRegistry() {
      // A unique key under HKEY_CURRENT_USER keeps runs apart and is deleted at the end.
      string key = @"SOFTWARE\AgamaEditTests\" + Guid.NewGuid().ToString("N");
      var clicked = new List<string>();
      using (var file = new ToolStripMenuItem("&File")) {
        var placeholder = new ToolStripMenuItem("Recent Files");
        file.DropDownItems.AddRange(new ToolStripItem[] { new ToolStripMenuItem("&Open"), placeholder, new ToolStripMenuItem("E&xit") });
        // The list holds at most 2 files; the callback gets the entry's number and its full path.
        var mru = new MruStripMenuInline(file, placeholder, (number, name) => clicked.Add(number + " " + name), key, 2);
        mru.AddFile("/data/a.fxf");
        mru.AddFile("/data/b.fxf");
        mru.AddFile("/data/c.fxf");
        // Newest first: with a limit of 2, a.fxf drops out, and the entries sit right after the
        // placeholder showing only file names with numbered mnemonics.
        Assert.Equal(new[] { "&Open", "Recent Files", "&1 c.fxf", "&2 b.fxf", "E&xit" }, file.DropDownItems.Cast<ToolStripItem>().Select(i => i.Text));
        file.DropDownItems[3].PerformClick();
        // Clicking the "&2 b.fxf" item reports number 2 with the full path.
        Assert.Equal(new[] { "2 /data/b.fxf" }, clicked);
        // Moving entry 2 to the top makes the saved order b.fxf, c.fxf.
        mru.SetFirstFile(2);
        mru.SaveToRegistry();

        var reloaded = new MruStripMenuInline(file, placeholder, (number, name) => { }, key, 2);
        // Removing entry 1 twice empties the menu, so after the reload its entries can only come
        // from the registry.
        mru.RemoveFile(1);
        mru.RemoveFile(1);
        reloaded.LoadFromRegistry();
        Assert.Equal(new[] { "&Open", "Recent Files", "&1 b.fxf", "&2 c.fxf", "E&xit" }, file.DropDownItems.Cast<ToolStripItem>().Select(i => i.Text));
      }
      Microsoft.Win32.Registry.CurrentUser.DeleteSubKeyTree(key);
    }

    [Fact]
    public void ReadLogsFormDownloadsFromTheController() {
      using (var ctl = new Controller(1, 6)) {
        var conn = ctl.Connect();
        using (var form = new ReadLogsForm(conn)) {
          // The dialog downloads from the controller and closes with OK, leaving 2 lockout
          // snapshots and 3 event records.
          Assert.Equal(DialogResult.OK, form.ShowDialog());
          Assert.Equal(2, form.LockoutSnapshots.Length);
          Assert.Equal(3, form.EventRecords.Length);
        }
      }
    }
  }
}
