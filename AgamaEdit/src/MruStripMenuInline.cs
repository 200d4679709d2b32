/*
 * Keeps a list of file paths, newest first and capped at maxEntries, and mirrors it as numbered
 * menu entries placed right after the placeholder item. Every change to the list rebuilds those
 * entries. Clicking one passes its 1-based number and path to the handler given to the
 * constructor. LoadFromRegistry and SaveToRegistry read and write the list as values File1, File2
 * and so on under registryKey, only when the owner calls them.
 */
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

using Microsoft.Win32;

namespace NorriZo
{
    /// <summary>
    /// Recent files listed inline in a menu, right after a placeholder entry, numbered "&amp;1 name"...
    /// The list is kept in the registry under HKEY_CURRENT_USER.
    /// </summary>
    public class MruStripMenuInline
    {
        public delegate void ClickedHandler(int number, string filename);

        private ToolStripMenuItem fileMenu;
        private ToolStripMenuItem placeholderItem;
        private ClickedHandler clickedHandler;
        private string registryKey;
        private int maxEntries;
        private List<string> files = new List<string>();
        /// <summary>
        /// Holds only the entries this class inserted, so a rebuild removes them and leaves the
        /// menu's other items alone.
        /// </summary>
        private List<ToolStripMenuItem> menuItems = new List<ToolStripMenuItem>();

        public MruStripMenuInline(ToolStripMenuItem fileMenu, ToolStripMenuItem placeholderItem,
            ClickedHandler clickedHandler, string registryKey, int maxEntries)
        {
            this.fileMenu = fileMenu;
            this.placeholderItem = placeholderItem;
            this.clickedHandler = clickedHandler;
            this.registryKey = registryKey;
            this.maxEntries = maxEntries;
        }

        /// <summary>
        /// Puts the file at the top of the list, removing an earlier entry for it.
        /// </summary>
        public void AddFile(string filename)
        {
            // Paths are matched ignoring case, so adding a listed path moves it up instead of
            // duplicating it. With maxEntries 4 and A,B,C,D, adding C gives C,A,B,D; adding E then
            // gives E,C,A,B and drops D.
            int idx = files.FindIndex(f => string.Equals(f, filename, System.StringComparison.OrdinalIgnoreCase));
            if (idx >= 0)
                files.RemoveAt(idx);
            files.Insert(0, filename);
            if (files.Count > maxEntries)
                files.RemoveRange(maxEntries, files.Count - maxEntries);
            RebuildMenu();
        }

        /// <summary>
        /// number is the entry's 1-based number in the menu.
        /// </summary>
        public void RemoveFile(int number)
        {
            // Numbers outside 1 to the list count are ignored.
            if (number >= 1 && number <= files.Count)
            {
                files.RemoveAt(number - 1);
                RebuildMenu();
            }
        }

        public void SetFirstFile(int number)
        {
            // Entry 1 is already first, so only numbers from 2 up move anything.
            if (number > 1 && number <= files.Count)
            {
                string filename = files[number - 1];
                files.RemoveAt(number - 1);
                files.Insert(0, filename);
                RebuildMenu();
            }
        }

        public void LoadFromRegistry()
        {
            files.Clear();
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(registryKey))
            {
                if (key != null)
                {
                    for (int i = 1; i <= maxEntries; i++)
                    {
                        string filename = key.GetValue("File" + i) as string;
                        // Reading stops at the first missing or non-string value, so a gap ends
                        // the list; a missing key leaves it empty.
                        if (filename == null)
                            break;
                        files.Add(filename);
                    }
                }
            }
            RebuildMenu();
        }

        public void SaveToRegistry()
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(registryKey))
            {
                if (key == null)
                    return;
                // Values numbered past the list count, up to maxEntries, are deleted so a shorter
                // list does not pick up stale entries on the next load.
                for (int i = 1; i <= maxEntries; i++)
                {
                    if (i <= files.Count)
                        key.SetValue("File" + i, files[i - 1]);
                    else if (key.GetValue("File" + i) != null)
                        key.DeleteValue("File" + i, false);
                }
            }
        }

        private void RebuildMenu()
        {
            foreach (ToolStripMenuItem item in menuItems)
            {
                fileMenu.DropDownItems.Remove(item);
                item.Dispose();
            }
            menuItems.Clear();

            // If the placeholder is not in the menu, IndexOf gives -1 and the entries go at the
            // top.
            int pos = fileMenu.DropDownItems.IndexOf(placeholderItem) + 1;
            for (int i = 0; i < files.Count; i++)
            {
                ToolStripMenuItem item = new ToolStripMenuItem(
                    string.Format("&{0} {1}", i + 1, Path.GetFileName(files[i])));
                item.ToolTipText = files[i];
                // The Tag holds the 1-based number that OnItemClick uses to find the path. The
                // text shows only the file name, and the tooltip shows the full path.
                item.Tag = i + 1;
                item.Click += OnItemClick;
                fileMenu.DropDownItems.Insert(pos + i, item);
                menuItems.Add(item);
            }
        }

        private void OnItemClick(object sender, System.EventArgs e)
        {
            int number = (int)((ToolStripMenuItem)sender).Tag;
            clickedHandler(number, files[number - 1]);
        }
    }
}
