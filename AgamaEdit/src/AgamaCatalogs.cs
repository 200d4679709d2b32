/*
 * Builds Windows Forms views of an item catalog: a tree of groups, a filtered list of item names,
 * editable grid rows and per-group print data. Groups and items live in two dictionaries keyed by
 * group name (GroupCatalog maps a group to its child groups, ItemCatalog maps a group to its item
 * names), and these are walked recursively, depth first. SetUpItemGrid must run on a grid before
 * its rows are used. It stores the AgamaItemSource in gv.Tag, creates columns in the same order
 * that GridRowForAgamaItem builds cells, and attaches the handlers. Those handlers read the source
 * back from gv.Tag and read each row's ItemTag (item name plus value index, with -1 for the base
 * value). They store accepted edits with PutItem and then rebuild rows through RefreshItemValues.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace NorriZo {
  //-----------------------------------------------------------------
  internal class GroupPrintData {
    /// <summary>
    /// Descriptions of the groups leading from below root group "0" down to this group; empty for
    /// the root itself.
    /// </summary>
    public List<string> HeaderPath;
    /// <summary>
    /// Each inner list holds three strings: doc number, description (with an index suffix for
    /// multi-value items), and value display string.
    /// </summary>
    public List<List<string>> Rows;
  }

  //-----------------------------------------------------------------
  internal class AgamaCatalogs {

    #region Windows Forms controls

    /// <summary>
    /// Clears the tree and adds one top-level node per root group; AddTreeNode then fills in all
    /// descendants.
    /// </summary>
    public static void PopulateGroupTree(AgamaItemDef agamaParmDef, ref TreeView treeView)
      {
      Dictionary<string, List<string>> grpCatalog = agamaParmDef.GroupCatalog;
      TreeNodeCollection nodesToFill = treeView.Nodes;
      nodesToFill.Clear();
      foreach (string groupName in agamaParmDef.GetGroupRoots())
        AddTreeNode(groupName, grpCatalog, agamaParmDef, ref nodesToFill);
      }

    /// <summary>
    /// Node text is the group description, while Name and tooltip hold the group key. A group
    /// listed under two parents gets a node under each. The catalog must form a tree, because a
    /// group reachable from itself would recurse without end.
    /// </summary>
    static void AddTreeNode(string sGroup, Dictionary<string, List<string>> grpCatalog, AgamaItemDef agamaParmDef, ref TreeNodeCollection nodes)
      {
      TreeNode thisNode = new TreeNode(agamaParmDef.GetGroupDescription(sGroup));
      thisNode.Name = sGroup;
      thisNode.ToolTipText = sGroup;
      nodes.Add(thisNode);
      if (grpCatalog.ContainsKey(sGroup))
        foreach (string childGroup in grpCatalog[sGroup])
          {
          TreeNodeCollection nodesToFill = thisNode.Nodes;
          AddTreeNode(childGroup, grpCatalog, agamaParmDef, ref nodesToFill);
          }
      }

    /// <summary>
    /// Runs lazily, only as the result is enumerated. Candidate names come from
    /// BuildVisibleItemList in depth-first order, each name is yielded at most once, and an item is
    /// kept if any one test matches: every search word in the description, every word in the name,
    /// the whole text in the name, or the whole text equal to a DocNum entry.
    /// </summary>
    public static IEnumerable<string> GenerateItemList(string topGroup, string searchText, AgamaItemDef def)
      {
      searchText = searchText.ToLower();
      Dictionary<string, List<string>> grpCatalog = def.GroupCatalog;
      Dictionary<string, List<string>> itemCatalog = def.ItemCatalog;
      // An item filed under several groups is checked and yielded only at its first occurrence.
      Dictionary<string, bool> itemsSeen = new Dictionary<string, bool>();
      List<string> visItemList = new List<string>();
      BuildVisibleItemList(topGroup, grpCatalog, itemCatalog, ref visItemList);
      foreach (string itemName in visItemList)
        if (!itemsSeen.ContainsKey(itemName))
          {
          itemsSeen[itemName] = true;
          AgamaItem item = def.GetItem(itemName);
          List<string> docNum = item.DocNum;
          string description = item.Description.ToLower();
          string[] searchTexts = searchText.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
          // An empty search keeps every item. A search of only spaces also keeps every item: the
          // word array is empty, and TrueForAll on an empty array gives true. Example: "input
          // gain" keeps an item described as "Gain of input 3", since both words occur.
          if ((searchText.Length > 0)
          && ((!Array.TrueForAll(Array.ConvertAll(searchTexts, s => description.Contains(s)), b => b))
            && (!Array.TrueForAll(Array.ConvertAll(searchTexts, s => item.Name.ToLower().Contains(s)), b => b))
            && (!item.Name.ToLower().Contains(searchText))
            && (!docNum.Contains(searchText)))
          )
            continue;
          yield return itemName;
          }
      }

    //*************************************************************************
    #region Item Grid Handlers

    static void ItemGrid_SelectionChanged(object sender, EventArgs e)
    {
      // Whatever cell the user selects, the current cell moves to the Value column of the same
      // row.
      DataGridView gv = (DataGridView)sender;
      // Moving to the cell it is already on would raise SelectionChanged again under Mono.
      if (gv.CurrentCell != null && gv.CurrentCell.ColumnIndex != gv.Columns["Value"].Index)
        gv.CurrentCell = gv["Value", gv.CurrentCell.RowIndex];
    }

    /// <summary>
    /// Moves to the Value cell and reuses the click handler, which may open the nested editor and
    /// starts editing. It then tries to drop the list open; for a text or link cell the cast throws
    /// and the empty catch ignores it.
    /// </summary>
    static void ItemGrid_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
    {
      DataGridView gv = (DataGridView)sender;
      if (e.RowIndex >= 0)
      {
        gv.CurrentCell = gv["Value", e.RowIndex];
        ItemGrid_CellClick(sender, e);
        gv.BeginEdit(true);
        try
        {
          ((DataGridViewComboBoxEditingControl)gv.EditingControl).DroppedDown = true;
        }
        catch { }
      }
    }

    /// <summary>
    /// Only edits in the Value column are committed. Changes go to a copy, so the stored item is
    /// replaced through PutItem only after conversion and validation succeed.
    /// </summary>
    private static void ItemGrid_CellValueChanged(object sender, DataGridViewCellEventArgs e)
    {
      DataGridView gv = (DataGridView)sender;
      if (e.ColumnIndex != gv.Columns["Value"].Index)
        return;

      AgamaItemSource itemSourceForGrid = (AgamaItemSource)gv.Tag;
      ItemTag selectedItemTag = (ItemTag)gv.Rows[e.RowIndex].Tag;
      AgamaItem item = itemSourceForGrid.GetItem(selectedItemTag.ItemName);
      // Base-value rows carry index -1, and their value is stored in slot 0.
      int idx = selectedItemTag.Index == -1 ? 0 : selectedItemTag.Index;
      AgamaItem newItem = item.Copy();
      try
      {
        if (item.EnumGroupName != null)
        {
          // The dropdown lists values from min upward, so the position of the cell's value in its
          // list is offset by min. With min 2, the third entry (index 2) stores 4.
          DataGridViewComboBoxCell cell = (DataGridViewComboBoxCell)gv[e.ColumnIndex, e.RowIndex];
          // If the cell's value is not in the list, IndexOf gives -1, and the stored value becomes
          // min minus one.
          int enumIdx = cell.Items.IndexOf(cell.Value) + item.GetMin().GetInt16Val(0);
          newItem.SetInt16Val(idx, (short)enumIdx);
          itemSourceForGrid.PutItem(newItem);
        }
        else
        {
          string newValString = (string)gv[e.ColumnIndex, e.RowIndex].Value;
          // The text is stored, parsed and range-checked on the copy. Any exception from these
          // steps skips PutItem and is reported below.
          newItem.SetStringValue(idx, newValString);
          newItem.ForceParse();
          newItem.CheckMinMax(idx);  // throws exception if somethings wrong
          itemSourceForGrid.PutItem(newItem);
        }
      }
      catch (Exception exc)
      {
        MessageBox.Show(string.Format("The value for {0} was not accepted.\nReason: {1}",
            newItem.GetDescriptionDisplayStringQuoted(), exc.Message), "Value Entry Error", MessageBoxButtons.OK);
      }
      // Runs after errors too, so a rejected entry is replaced by the stored value. While the cell
      // is still in edit mode it runs once the edit has ended, since removing its row ends the edit
      // again and, under Mono, commits the same text again.
      if (gv.IsCurrentCellInEditMode)
        gv.BeginInvoke((MethodInvoker)(() => RefreshItemValues(itemSourceForGrid, gv)));
      else
        RefreshItemValues(itemSourceForGrid, gv);
    }

    /// <summary>
    /// A link cell in the Value column (an array's base row, or a row built without its value)
    /// opens ItemEditForm modally on the same source. Any Value click then starts editing and drops
    /// the list open.
    /// </summary>
    private static void ItemGrid_CellClick(object sender, DataGridViewCellEventArgs e)
    {
      DataGridView gv = (DataGridView)sender;
      if (e.RowIndex >= 0)
      {
        AgamaItemSource itemSourceForGrid = (AgamaItemSource)gv.Tag;
        ItemTag selectedItemTag = (ItemTag)gv.Rows[e.RowIndex].Tag;
        AgamaItem item = itemSourceForGrid.GetItem(selectedItemTag.ItemName);

        // drill down into the user editor for inputcount arrays:
        if ((gv.CurrentCell.ColumnIndex == gv.Columns["Value"].Index) && (gv.CurrentCell is DataGridViewLinkCell))
          using (ItemEditForm itemEditForm = new ItemEditForm(itemSourceForGrid, item))
            itemEditForm.ShowDialog();
      }
      if (e.ColumnIndex == gv.Columns["Value"].Index)
        {
        gv.BeginEdit(true);
        try
          {
          // For non-combo editors `as` gives null, so the next line throws and the catch ends the
          // attempt quietly. Removing the handler before adding it keeps a reused editing control
          // from collecting duplicate subscriptions.
          ComboBox cbox = gv.EditingControl as ComboBox;
          cbox.Tag = gv;
          cbox.DroppedDown = true;
          cbox.DropDownClosed -= ComboBox_DropDownClosed;
          cbox.DropDownClosed += ComboBox_DropDownClosed;
          }
        catch { }
        }
      }

    /// <summary>
    /// Returns focus to the grid that opened the list, found through the Tag set in
    /// ItemGrid_CellClick.
    /// </summary>
    private static void ComboBox_DropDownClosed(object sender, EventArgs e)
      {
      ((sender as ComboBox).Tag as DataGridView).Focus();
      }

    /// <summary>
    /// Only the DocNum and Pos columns get custom ordering; for other columns Handled stays false
    /// and the grid's default comparison applies. Both items are fetched in one call, and pair[0]
    /// and pair[1] are taken as the first and second row's items, in the order the names were
    /// requested.
    /// </summary>
    static void ItemGrid_SortCompare(object sender, DataGridViewSortCompareEventArgs e)
      {
      DataGridView gv = (DataGridView)sender;
      AgamaItemSource itemSource = (AgamaItemSource)gv.Tag;
      ItemTag it1 = (ItemTag)gv.Rows[e.RowIndex1].Tag;
      ItemTag it2 = (ItemTag)gv.Rows[e.RowIndex2].Tag;
      List<AgamaItem> pair = new List<AgamaItem>(itemSource.ItemDef.GetItems(new List<string>(new string[] { it1.ItemName, it2.ItemName }), AgamaOp.NullProgressCallback));
      AgamaItem item1 = pair[0];
      AgamaItem item2 = pair[1];
      if (e.Column.Name == "DocNum")
        {
        e.SortResult = CompareItemsByDocNum(item1, item2, it1.Index, it2.Index);
        e.Handled = true;
        }
      if (e.Column.Name == "Pos")
        {
        e.SortResult = CompareItemsByPosition(item1, item2);
        e.Handled = true;
        }
      }

    /// <summary>
    /// Orders items by the first entry of their PositionInGroup lists.
    /// </summary>
    static int CompareItemsByPosition(AgamaItem item1, AgamaItem item2)
      {
      int pos1 = item1.PositionInGroup[0];
      int pos2 = item2.PositionInGroup[0];
      return pos1.CompareTo(pos2);
      }

    static int CompareItemsByDocNum(AgamaItem item1, AgamaItem item2, int index1, int index2)
      {
      string doc1, doc2;
      if ((index1 >= 0) && (item1.ValueCount == item1.DocNum.Count))
        doc1 = item1.DocNum[index1];
      else
        doc1 = item1.DocNum.Count > 0 ? item1.DocNum[0] : "0"; 
      if ((index2 >= 0) && (item2.ValueCount == item2.DocNum.Count))
        doc2 = item2.DocNum[index2];
      else
        doc2 = item2.DocNum.Count > 0 ? item2.DocNum[0] : "0"; 
      string[] arr1 = doc1.Split(new char[] { '.' });
      string[] arr2 = doc2.Split(new char[] { '.' });
      double c1, c2;
      int maxIdx = arr1.Length;
      if (arr2.Length < arr1.Length)
        maxIdx = arr2.Length;
      for (int i = 0; i < maxIdx; i++)
        {
        c1 = Convert.ToDouble(arr1[i]);
        c2 = Convert.ToDouble(arr2[i]);
        if (c1.CompareTo(c2) != 0)
          return c1.CompareTo(c2);
        }
      return 0;
      }

    #endregion  // Item Grid Handlers

    /// <summary>
    /// Rereads every item whose row has an editable value in one GetItems call. It then swaps each
    /// such row for a freshly built one at the same position, keeping its index. Link rows are left
    /// as they are.
    /// </summary>
    public static void RefreshItemValues(AgamaItemSource file, DataGridView gv)
    {
      List<string> itemNames = new List<string>();
      Dictionary<string, AgamaItem> itemMap = new Dictionary<string, AgamaItem>();
      // Rows of one array share a name, so all of them use the same fetched item, each rebuilt
      // with its own index.
      foreach (DataGridViewRow row in gv.Rows)
      {
        ItemTag selectedItemTag = (ItemTag)row.Tag;
        if (!(row.Cells[gv.Columns["Value"].Index] is DataGridViewLinkCell))
          itemNames.Add(selectedItemTag.ItemName);
      }
      foreach (AgamaItem item in file.GetItems(itemNames, AgamaOp.NullProgressCallback))
        itemMap[item.Name] = item;
      for (int i = 0; i < gv.Rows.Count; i++)
      {
        ItemTag selectedItemTag = (ItemTag)gv.Rows[i].Tag;
        if (itemMap.ContainsKey(selectedItemTag.ItemName))
        {
          AgamaItem item = itemMap[selectedItemTag.ItemName];
          // Removing and inserting at i keeps the row count unchanged, so i stays valid for the
          // rest of the loop.
          gv.Rows.RemoveAt(i);
          gv.Rows.Insert(i, GridRowForAgamaItem(item, true, selectedItemTag.Index));
        }
      }
    }

    // Set up the columns and event handlers of an item editing grid
    // (it's the same for ItemEditForm and ItemGrid)
    public static void SetUpItemGrid(DataGridView gv, AgamaItemSource env)
    {
      // Defaults to ReadWrite: all columns plus the edit handlers.
      SetUpItemGrid(gv, env, AgamaCatalogWriteMode.ReadWrite);
    }

    /// <summary>
    /// In ReadOnly mode the grid gets only Pos, Desc, Value and Fill, and no edit handlers; the
    /// sort handler is attached in both modes. Handlers are removed before being added, so calling
    /// this again on the same grid does not attach them twice.
    /// </summary>
    public static void SetUpItemGrid(DataGridView gv, AgamaItemSource env, AgamaCatalogWriteMode writeMode)
    {
      gv.Tag = env;
      // Under Mono the first use of a BindingContext, made when a drop-down cell starts editing,
      // commits that cell's still empty editor; one of the grid's own is there from the start.
      gv.BindingContext = new BindingContext();
      gv.Rows.Clear();
      gv.Columns.Clear();
      // Column order must match the cell order built in GridRowForAgamaItem: Pos, DocNum
      // (ReadWrite only), Desc, Value, Min and Max (ReadWrite only).
      gv.Columns.Add("Pos", "");
      if (writeMode == AgamaCatalogWriteMode.ReadWrite)
        gv.Columns.Add("DocNum", "#");
      gv.Columns.Add("Desc", "Description");
      gv.Columns.Add("Value", "Value");
      if (writeMode == AgamaCatalogWriteMode.ReadWrite)
        gv.Columns.Add("Min", "Min. Value");
      if (writeMode == AgamaCatalogWriteMode.ReadWrite)
        gv.Columns.Add("Max", "Max. Value");
      if (writeMode == AgamaCatalogWriteMode.ReadWrite)
        gv.Columns["DocNum"].Width = 50;
      // Fill absorbs leftover width and is added after Min/Max, so the cells built per row line up
      // with the columns before it.
      gv.Columns.Add("Fill", "");
      gv.Columns["Fill"].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
      string[] columnNames = {"Value", "Min", "Max"};
      foreach (string columnName in columnNames)
        if (gv.Columns.Contains(columnName))
          gv.Columns[columnName].SortMode = DataGridViewColumnSortMode.NotSortable;
      // Pos is hidden; its value is the position used when the grid sorts on that column.
      gv.Columns["Pos"].Visible = false;
      gv.Columns["Pos"].Width = 40;
      gv.Columns["Desc"].Width = 290;
      gv.Columns["Value"].Width = 160;
      if (writeMode == AgamaCatalogWriteMode.ReadWrite)
        gv.Columns["Min"].Width = 85;
      if (writeMode == AgamaCatalogWriteMode.ReadWrite)
        gv.Columns["Max"].Width = 85;
      if (writeMode == AgamaCatalogWriteMode.ReadWrite)
      {
        gv.CellValueChanged -= ItemGrid_CellValueChanged;
        gv.CellDoubleClick -= ItemGrid_CellDoubleClick;
        gv.CellClick -= ItemGrid_CellClick;
        gv.SelectionChanged -= ItemGrid_SelectionChanged;
        gv.CellValueChanged += ItemGrid_CellValueChanged;
        gv.CellDoubleClick += ItemGrid_CellDoubleClick;
        gv.CellClick += ItemGrid_CellClick;
        gv.SelectionChanged += ItemGrid_SelectionChanged;
      }
      gv.SortCompare -= ItemGrid_SortCompare;
      gv.SortCompare += ItemGrid_SortCompare;
    }

    // fill the dropdown cell with the display names of the item's enum values between min and max:
    static void PopulateDropdown(AgamaItem item, ref DataGridViewComboBoxCell comboBox)
      {
      // Entry k of the list shows enums[min + k], the same offset ItemGrid_CellValueChanged adds
      // back. With min 1 and max 3 the list holds enums[1], enums[2] and enums[3], so max must be
      // below the enum count.
      string enumGroupName = item.EnumGroupName;
      if (enumGroupName != "")
        {
        List<AgamaEnum> enums = item.Environment.ItemDef.GetEnumGroup(enumGroupName).Enums;
        if (enums.Count > 0)
          {
          comboBox.Items.Clear();
          short min = item.GetMin().GetInt16Val(0);
          short max = item.GetMax().GetInt16Val(0);
          for (short i = min; i <= max; i++)
            comboBox.Items.Add(enums[i].DisplayName);
          }
        }
      }

    /// <summary>
    /// Overloads fill in idx -1 (base value) and ReadWrite mode.
    /// </summary>
    public static DataGridViewRow GridRowForAgamaItem(AgamaItem item, bool includeValue)
      {
      return GridRowForAgamaItem(item, includeValue, AgamaCatalogWriteMode.ReadWrite);
      }

    public static DataGridViewRow GridRowForAgamaItem(AgamaItem item, bool includeValue, AgamaCatalogWriteMode writeMode)
      {
      return GridRowForAgamaItem(item, includeValue, -1, writeMode);
      }

    public static DataGridViewRow GridRowForAgamaItem(AgamaItem item, bool includeValue, int idx)
      {
      return GridRowForAgamaItem(item, includeValue, idx, AgamaCatalogWriteMode.ReadWrite);
      }

    // generates the row you see in any item editing grid for a supplied catalog item,
    // and optionally the current value string:
    // <param name="idx">The index we are looking at, or -1 for the base value</param>
    // <returns>constructed DataGridViewRow</returns>
    public static DataGridViewRow GridRowForAgamaItem(AgamaItem item, bool includeValue, int idx, AgamaCatalogWriteMode writeMode)
      {
      string smin = "";
      string smax = "";
      DataGridViewContentAlignment align = DataGridViewContentAlignment.BottomRight;
      string spos;
      if (item.PositionInGroup.Count > 0)
        spos = item.PositionInGroup[0].ToString();
      else
        spos = "0";
      string sdoc;
      // When the item has exactly one doc number per value, an element row shows its own; base
      // rows show the combined doc number string.
      if ((item.DocNum.Count == item.ValueCount) && (idx >= 0))
        sdoc = item.DocNum[idx].ToString();
      else
        sdoc = item.GetDocNumString();
      string sdesc = item.GetDescriptionDisplayString();
      // Element rows get their index shifted by IndexOffset: idx 0 with IndexOffset 1 is shown as
      // "Gain 1".
      if ((idx >= 0) && item.IsArray)
        sdesc += string.Format(" {0}", idx + item.IndexOffset);
      string sval;
      if (includeValue)
      {
        if (idx == -1)
          sval = item.GetValueDisplayString();
        else
          sval = item.GetValueDisplayString(idx);
        // Min and max appear only for non-enum items, and not on an array's base row.
        if ((item.EnumGroupName == null) && !(item.IsArray && (idx == -1)))
        {
          smin = item.GetMin().GetValueDisplayString();
          smax = item.GetMax().GetValueDisplayString();
        }
      }
      else
        sval = "...";
      DataGridViewTextBoxCell t;
      DataGridViewComboBoxCell c;
      DataGridViewLinkCell l;
      DataGridViewRow row = new DataGridViewRow();
      t = new DataGridViewTextBoxCell();
      t.Value = spos;
      row.Cells.Add(t);
      t.ReadOnly = true;
      if (writeMode == AgamaCatalogWriteMode.ReadWrite)
      {
        t = new DataGridViewTextBoxCell();
        t.Value = sdoc;
        row.Cells.Add(t);
        t.ReadOnly = true;
      }
      t = new DataGridViewTextBoxCell();
      t.Value = sdesc;
      row.Cells.Add(t);
      t.ReadOnly = true;
      if (((idx == -1) && (item.IsArray)) || (!includeValue))
      { // set the value item to a link type to signal that we will 
        // nest to a preset view instead of editing in place:
        l = new DataGridViewLinkCell();
        if (writeMode == AgamaCatalogWriteMode.ReadWrite)
          l.Value = "Edit";
        else
          l.Value = "View";
        l.TrackVisitedState = false;
        l.Style.Alignment = align;
        row.Cells.Add(l);
      }
      else if ((item.EnumGroupName == null) || (writeMode == AgamaCatalogWriteMode.ReadOnly))
      {
        t = new DataGridViewTextBoxCell();
        t.Value = sval;
        t.Style.Alignment = align;
        row.Cells.Add(t);
        if (writeMode == AgamaCatalogWriteMode.ReadOnly)
          t.ReadOnly = true;
      }
      else
      {
        c = new DataGridViewComboBoxCell();
        PopulateDropdown(item, ref c);
        c.Value = sval;
        c.Style.Alignment = align;
        row.Cells.Add(c);
      }
      if (writeMode == AgamaCatalogWriteMode.ReadWrite)
      {
        t = new DataGridViewTextBoxCell();
        t.Value = smin;
        t.Style.Alignment = align;
        row.Cells.Add(t);
        t.ReadOnly = true;
        t = new DataGridViewTextBoxCell();
        t.Value = smax;
        t.Style.Alignment = align;
        row.Cells.Add(t);
        t.ReadOnly = true;
      }
      // Handlers and RefreshItemValues rely on this tag to find the item and index behind the row.
      row.Tag = new ItemTag(item.Name, idx);
      row.Height = 20; // default height is too tall
      return row;
      }

    // transclusively find all item names visible in a tree rooted at group named sGroup,
    // and place them into visItemList
    private static void BuildVisibleItemList(string sGroup, Dictionary<string, List<string>> grpCatalog, Dictionary<string, List<string>> itemCatalog, ref List<string> visItemList)
      {
      if (itemCatalog.ContainsKey(sGroup))
        foreach (string s in itemCatalog[sGroup])
          {
          visItemList.Add(s);
          }
      if (grpCatalog.ContainsKey(sGroup))
        foreach (string kid in grpCatalog[sGroup])
          BuildVisibleItemList(kid, grpCatalog, itemCatalog, ref visItemList);
      }

    /// <summary>
    /// Starts at root group "0" with an empty path. It yields one entry per group that holds items,
    /// in depth-first order.
    /// </summary>
    public static List<GroupPrintData> GetGroupsPrintData(AgamaItemSource env)
    {
      AgamaItemDef agamaParmDef = env.ItemDef;
      Dictionary<string, List<string>> grpCatalog = agamaParmDef.GroupCatalog;
      Dictionary<string, List<string>> itemCatalog = agamaParmDef.ItemCatalog;
      List<GroupPrintData> printData = new List<GroupPrintData>();
      BuildGroupsPrintData("0", new List<string>(), env, grpCatalog, itemCatalog, ref printData);
      return printData;
    }

    /// <summary>
    /// Items are sorted by position, with List.Sort giving no fixed order for equal positions, and
    /// each item adds one row per value. A multi-value item with ValueCount 4 and IndexOffset 1
    /// gives rows "desc 1" to "desc 4"; a single-value item gets no suffix.
    /// </summary>
    private static void BuildGroupsPrintData(string groupName, List<string> groupPath, AgamaItemSource env, Dictionary<string, List<string>> grpCatalog, Dictionary<string, List<string>> itemCatalog, ref List<GroupPrintData> printData)
    {
      if (itemCatalog.ContainsKey(groupName) && (itemCatalog[groupName].Count > 0))
      {
        GroupPrintData d = new GroupPrintData();
        d.HeaderPath = groupPath;
        d.Rows = new List<List<string>>();
        List<AgamaItem> groupItems = new List<AgamaItem>(env.GetItems(itemCatalog[groupName], AgamaOp.NullProgressCallback));
        groupItems.Sort((i1, i2) => { 
          return CompareItemsByPosition(i1, i2);  
        });
        foreach (AgamaItem item in groupItems)
        {
          for (int i = 0; i < item.ValueCount; i++)
          {
            List<string> row = new List<string>();
            if (item.ValueCount == item.DocNum.Count)
              row.Add(item.DocNum[i].ToString());
            else
              row.Add(item.GetDocNumString());
            row.Add(item.GetDescriptionDisplayString() + (item.ValueCount == 1 ? "" : " " + (i + item.IndexOffset).ToString()));
            row.Add(item.GetValueDisplayString(i));
            d.Rows.Add(row);
          }
        }
        printData.Add(d);
      }
      if (grpCatalog.ContainsKey(groupName))
        foreach (string childGroupName in grpCatalog[groupName])
        {
          // Each child gets its own copy of the path, so siblings never share or change the list
          // stored in their parent's HeaderPath.
          List<string> newGroupPath = new List<string>(groupPath);
          newGroupPath.Add(env.ItemDef.GetGroupDescription(childGroupName));
          BuildGroupsPrintData(childGroupName, newGroupPath, env, grpCatalog, itemCatalog, ref printData);
        }
    }

    #endregion

  } // class AgamaCatalogs

} // namespace NorriZo
