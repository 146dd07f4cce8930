/*
 * Checks the TextBoxAutoComplete component through what a user sees. Each test publishes a lookup
 * with Harness.Metadata, opens a TestForm bound to it, and types text or presses keys. It then
 * asserts on the grid rows, the box text, focus, raised events and saved files. The expected codes
 * and names assume the customer rows C001 to C005 that the data service returns, so changing those
 * rows changes these expectations.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using App.Caching;
using MetadataEditor;
using ZENSANIA.Metadatas;
using Xunit;

namespace Tests
{
    /// <summary>One test a job, each through a real form, a focused box and the component.</summary>
    public class JobTests
    {
        [Fact]
        public void BindsInDesignerOrderAndRebindsOnceWhenTheIdChanges()
        {
            Guid first = Harness.Metadata(), second = Harness.Metadata();
            using (TestForm form = new TestForm(first, true))
            {
                Assert.True(form.Auto.CanExtend(form.Box));
                Assert.False(form.Auto.CanExtend(new Label()));
                Assert.True(form.Auto.GetAutoDropDown(form.Box));
                Assert.Same(form.Next, form.Auto.GetNextControl(form.Box));
                // Switching to the second ID and back again must leave the box served once: one
                // search with no match is expected to raise NoDataFound exactly one time.
                form.Auto.SetMetadataID(form.Box, second);
                form.Auto.SetMetadataID(form.Box, first);
                Assert.Equal(first, form.Auto.GetMetadataID(form.Box));
                int missing = 0;
                form.Auto.NoDataFound += (s, e) => missing++;
                form.Type("zzz");
                Assert.Equal(1, missing);
            }
            // HashSet.Contains uses GetHashCode and Equals, so two fresh ControlBinding values
            // must be equal and hash alike for this to pass.
            Assert.Contains(new ControlBindings.ControlBinding(), new HashSet<ControlBindings.ControlBinding> { new ControlBindings.ControlBinding() });
        }

        [Fact]
        public void TypingListsTheMatchingRowsUnderTheBox()
        {
            Guid id = Harness.Metadata(m => m.Top = 3);
            using (TestForm form = new TestForm(id, false))
            {
                form.Type("b");
                Assert.True(form.Auto.AutoCompleteIsShow(form.Box));
                // Only C003 and C004 are expected to contain "b" in their Code or Name, which is
                // fewer than the cap of 3.
                Assert.Equal(new[] { "C003", "C004" }, form.Codes);
                Assert.Equal(new[] { "Code!", "Name!", "City!" }, form.Grid.Columns.Cast<DataGridViewColumn>().Select(c => c.HeaderText));
                // The drop-down opens flush under the box: its screen location is the box's
                // bottom-left corner.
                Assert.Equal(form.Box.PointToScreen(new Point(0, form.Box.Height)), form.Auto.GetEntry(form.Box).GetDropDown().Location);
                form.Type("c0");
                // "c0" matches all five codes, C001 to C005, and Top 3 keeps the first three in
                // order.
                Assert.Equal(new[] { "C001", "C002", "C003" }, form.Codes);
            }
        }

        [Fact]
        public void KeysMoveThePickOrCancelIt()
        {
            Guid id = Harness.Metadata();
            using (TestForm form = new TestForm(id, false))
            {
                ZENSANIA.Windows.UI.Controls.TextBoxInputEventAgrs done = null, cancelled = null;
                form.Auto.InputComplete += (s, e) => done = e;
                form.Auto.InputCancel += (s, e) => cancelled = e;
                // The count is taken before any drop-down opens, so the later checks show that
                // each close removes the filter it added.
                int filters = Harness.MouseFilters();
                form.Type("b");
                // With two rows listed (C003, C004), Up is expected to move to row 1 and the next
                // Down back to row 0, so moves wrap around the ends; a further Down then lands on
                // C004.
                form.Key(Keys.Up);
                Assert.Equal(1, form.Grid.CurrentRow.Index);
                form.Key(Keys.Down);
                Assert.Equal(0, form.Grid.CurrentRow.Index);
                form.Key(Keys.Down);
                form.Key(Keys.Enter, '\r');
                // After a pick, the box shows the TextField value (Name) while GetSelectedItem
                // holds the whole row. The event carries the box and the lookup ID, and focus
                // moves to the next control set at construction.
                Assert.Equal("Blue River Foods", form.Box.Text);
                Assert.Equal("C004", ((Customer)form.Auto.GetSelectedItem(form.Box)).Code);
                Assert.Same(form.Box, done.TextBox);
                Assert.Equal(id, done.InputID);
                Assert.True(form.Next.Focused);
                Assert.False(form.Auto.AutoCompleteIsShow(form.Box));
                Assert.Equal(filters, Harness.MouseFilters());

                form.Type("a");
                // Escape is expected to raise InputCancel, clear the typed text and close the list
                // without picking.
                form.Key(Keys.Escape, (char)27);
                Assert.Same(form.Box, cancelled.TextBox);
                Assert.Equal("", form.Box.Text);
                Assert.False(form.Auto.AutoCompleteIsShow(form.Box));
                Assert.Equal(filters, Harness.MouseFilters());
            }
        }

        [Fact]
        public void TheMouseClosesSelectsAndPicks()
        {
            using (TestForm form = new TestForm(Harness.Metadata(), false))
            {
                form.Type("a");
                Harness.Get<Button>(form.GridControl, "closeButton").PerformClick();
                Assert.False(form.Auto.AutoCompleteIsShow(form.Box));

                form.Type("b");
                Cursor.Position = new Point(1, 1);
                // Moves the real cursor to screen point (1, 1) and hands the component's mouse
                // filter a message for the box. The filter is expected to pass the message on
                // (false) and close the drop-down.
                Message click = Message.Create(form.Box.Handle, 513, IntPtr.Zero, IntPtr.Zero);
                Assert.False(Harness.Get<IMessageFilter>(form.Auto, "mouseFilter").PreFilterMessage(ref click));
                Assert.False(form.Auto.AutoCompleteIsShow(form.Box));

                form.Type("a");
                // A right click on row 1 only selects it. The double click then picks the selected
                // row, which is C002 "Atlas Supplies" in the "a" list.
                Harness.Call(form.Grid, "OnCellMouseClick", new DataGridViewCellMouseEventArgs(0, 1, 1, 1, new MouseEventArgs(MouseButtons.Right, 1, 1, 1, 0)));
                Assert.True(form.Grid.Rows[1].Selected);
                Harness.Call(form.Grid, "OnMouseDoubleClick", new MouseEventArgs(MouseButtons.Left, 2, 1, 1, 0));
                Assert.Equal("Atlas Supplies", form.Box.Text);
                Assert.Equal("C002", form.Auto.GetSelectedValue(form.Box));
            }
        }

        [Fact]
        public void EnteringShowsTheSelectionAndLeavingShowsItsText()
        {
            Guid id = Harness.Metadata();
            using (TestForm form = new TestForm(id, true))
            {
                // With the automatic drop-down on, the list is open from the start and holds all
                // five rows.
                Assert.Equal(new[] { "C001", "C002", "C003", "C004", "C005" }, form.Codes);
                form.Auto.SetSelectedValue(form.Box, "C004");
                form.Next.Focus();
                Harness.Pump();
                Assert.False(form.Auto.AutoCompleteIsShow(form.Box));
                form.Box.Focus();
                Harness.Pump();
                Assert.True(form.Auto.AutoCompleteIsShow(form.Box));
                Assert.Equal(5, form.Grid.RowCount);
                // Re-entering the box reopens the full list with the current row on the selection:
                // C004 is the fourth of C001 to C005, so its index is 3.
                Assert.Equal(3, form.Grid.CurrentRow.Index);
            }
            using (TestForm form = new TestForm(id, false))
            {
                form.Auto.SetSelectedValue(form.Box, "C004");
                form.Next.Focus();
                Harness.Pump();
                form.Box.Focus();
                Harness.Pump();
                // Without the automatic drop-down, entering shows the value fully selected
                // (SelectionLength 4 is the length of "C004"), and leaving shows the name again.
                Assert.Equal("C004", form.Box.Text);
                Assert.Equal(4, form.Box.SelectionLength);
                form.Next.Focus();
                Harness.Pump();
                Assert.Equal("Blue River Foods", form.Box.Text);
            }
        }

        [Fact]
        public void TheSelectionApiReadsAndSetsTheRecord()
        {
            using (TestForm form = new TestForm(Harness.Metadata(), false))
            {
                form.Auto.SetSelectedValue(form.Box, "C003");
                Assert.Equal("Baker and Sons", form.Box.Text);
                Assert.Equal("C003", form.Auto.GetSelectedValue(form.Box));
                Assert.Equal("Baker and Sons", form.Auto.GetSelectedText(form.Box));
                // An item that is not a Customer is expected to be ignored, leaving C003 selected.
                form.Auto.SetSelectedItem(form.Box, "not a customer");
                Assert.Equal("C003", ((Customer)form.Auto.GetSelectedItem(form.Box)).Code);
                // A row that is not in the data source is still accepted and shown by its Name,
                // and null then clears both the selection and the text.
                form.Auto.SetSelectedItem(form.Box, Harness.Customers("X9:Xavier")[0]);
                Assert.Equal("Xavier", form.Box.Text);
                form.Auto.SetSelectedItem(form.Box, null);
                Assert.Null(form.Auto.GetSelectedItem(form.Box));
                Assert.Equal("", form.Box.Text);
                form.Auto.SetSelectedValue(form.Box, "C003");
                // A value with no matching row clears the box, even after a valid pick.
                form.Auto.SetSelectedValue(form.Box, "C999");
                Assert.Equal("", form.Box.Text);
            }
            // With a TextField that Customer has no property for, the value is still expected to
            // round-trip.
            using (TestForm form = new TestForm(Harness.Metadata(m => m.TextField = "Nickname"), false))
            {
                form.Auto.SetSelectedValue(form.Box, "C003");
                Assert.Equal("C003", form.Auto.GetSelectedValue(form.Box));
            }
        }

        [Fact]
        public void RowsComeFromASearchFunctionAListOrTheClientCache()
        {
            using (TestForm form = new TestForm(Harness.Metadata(m => m.Top = 2), false))
            {
                // B0 has a null Name, so the search must cope with nulls. "k" matches K1, K2 and
                // B3 (Kelp) by Code or Name, and Top 2 keeps K1 and K2.
                Customer[] list = Harness.Customers("B0:none", "K1:Kite", "K2:Bay", "B3:Kelp");
                list[0].Name = null;
                form.Auto.SetDataSource(form.Box, list);
                form.Type("k");
                Assert.Equal(new[] { "K1", "K2" }, form.Codes);
                // A search function replaces the list. It returns three rows for any text, and Top
                // 2 again trims them to S1 and S2.
                form.Auto.SetSeachFunc(form.Box, text => Harness.Customers("S1:" + text, "S2:b", "S3:c").ToList());
                form.Type("q");
                Assert.Equal(new[] { "S1", "S2" }, form.Codes);
                int missing = 0;
                form.Auto.NoDataFound += (s, e) => missing++;
                // A search function that returns null counts as no data, raising NoDataFound once.
                form.Auto.SetSeachFunc(form.Box, text => null);
                form.Type("z");
                Assert.Equal(1, missing);
            }
            // UseCached with an UpdateField and a City filter makes the rows come from the client
            // cache, narrowed by the City condition set below.
            Guid cached = Harness.Metadata(m =>
            {
                m.UseCached = true;
                m.UpdateField = "Code";
                m.Filters.Add(new InputMetadata.FilterColumn { Name = "City" });
            });
            using (TestForm form = new TestForm(cached, false))
            {
                form.Auto.SetConditions(form.Box, new Dictionary<string, object> { { "City", "Oslo" } });
                form.Type("c");
                // Of the rows containing "c", only C001 and C004 are expected to have City Oslo.
                Assert.Equal(new[] { "C001", "C004" }, form.Codes);
            }
        }

        [Fact]
        public void ConditionsAndLimitsComeFromTheMetadata()
        {
            Guid id = Harness.Metadata(m =>
            {
                m.Top = 7;
                m.Filters.Add(new InputMetadata.FilterColumn { Name = "City" });
                m.Filters.Add(new InputMetadata.FilterColumn { Name = "Name" });
            });
            using (TestForm form = new TestForm(id, false))
            {
                Assert.Equal(new[] { "Code", "Name" }, form.Auto.GetCondition(form.Box).Select(c => c.Name));
                Assert.Equal(7, form.Auto.GetTake(form.Box));
                // SetConditions writes into the cached metadata that MetadataCache2 hands out.
                // City, named in the dictionary, becomes enabled with the value "Graz", while
                // Name, which is not named, stays disabled.
                form.Auto.SetConditions(form.Box, new Dictionary<string, object> { { "City", "Graz" } });
                InputMetadata.FilterColumn city = MetadataCache2.GetMetadata(id).Filters[0];
                Assert.True(city.Enable);
                Assert.Equal("Graz", city.Value);
                Assert.False(MetadataCache2.GetMetadata(id).Filters[1].Enable);
            }
        }

        [Fact]
        public void TheTextBoxExtensionsServeThroughTheComponent()
        {
            using (TestForm form = new TestForm(Harness.Metadata(m => m.Top = 4), false))
            {
                form.Box.SetSelectedValue("C002");
                Assert.Equal("C002", form.Box.GetSelectedValue());
                Assert.Equal("Atlas Supplies", ((Customer)form.Box.GetSelectedItem()).Name);
                form.Box.SetSelectedItem(null);
                Assert.Null(form.Box.GetSelectedItem());
                Assert.Equal(4, form.Box.GetTake());
                Assert.Equal(2, form.Box.GetCondition().Count);
                List<Customer> rows = Harness.Customers("A1:Ant", "B2:Bee", "A3:Ape").ToList();
                Assert.Equal(2, ((System.Collections.IList)form.Box.SeachData(rows, "a")).Count);
                form.Box.Focus();
                form.Box.OpenAutoComplete(rows);
                Assert.True(form.Box.AutoCompleteIsShow());
                Assert.Equal(new[] { "A1", "B2", "A3" }, form.Codes);
            }
            TextBox unserved = new TextBox();
            Assert.False(unserved.AutoCompleteIsShow());
            Assert.Equal(0, unserved.GetTake());
            Assert.Empty(unserved.GetCondition());
            Assert.Null(unserved.GetSelectedValue());
            Assert.Null(unserved.SeachData(new List<Customer>()));
        }

        [Fact]
        public void TheActionButtonEditsTheColumnSettings()
        {
            Guid id = Harness.Metadata();
            using (TestForm form = new TestForm(id, false))
            {
                // Typing opens the list, whose grid control carries the action button clicked
                // below.
                form.Type("b");
                bool refused = false, stayedOpen = false;
                // Both watchers are set before the click, because the click is expected not to
                // return until the column dialog closes. Their timers tick inside that dialog's
                // loop.
                Harness.WhenShown(f => f.GetType().Name == "MessageBoxForm", box => { refused = true; box.Close(); });
                Harness.WhenShown(f => f is ColumnMappingForm, f =>
                {
                    ColumnMappingForm dialog = (ColumnMappingForm)f;
                    Assert.Same(MetadataCache2.GetMetadata(id), dialog.Metadata);
                    Harness.Call(dialog, "clearAllButton_Click", dialog, EventArgs.Empty);
                    Assert.Equal(false, Harness.Get<DataGridView>(dialog, "columnsGridView").Rows[2].Cells[0].Value);
                    // With every column hidden, OK is expected to be refused with a message box,
                    // which the first watcher closes, and the dialog is expected to stay open.
                    dialog.Metadata.Columns.ForEach(c => c.Visible = false);
                    dialog.okButton.PerformClick();
                    // This watcher fires only if the dialog is still visible after the refused OK,
                    // which is what stayedOpen records.
                    Harness.WhenShown(g => g == dialog, g =>
                    {
                        stayedOpen = true;
                        // One visible column (Name) and a cap of 7 make a valid setting, so this
                        // OK closes the dialog.
                        dialog.Metadata.Columns[1].Visible = true;
                        Harness.Get<NumericUpDown>(dialog, "topNumericUpDown").Value = 7;
                        dialog.okButton.PerformClick();
                    });
                });
                Harness.Get<Button>(form.GridControl, "actionButton").PerformClick();
                Assert.True(refused);
                Assert.True(stayedOpen);
                // The grid shows only the Name column, and the cache folder's <id>Metadata.txt
                // holds the new cap.
                Assert.Equal(new[] { "Name!" }, form.Grid.Columns.Cast<DataGridViewColumn>().Select(c => c.HeaderText));
                string saved = File.ReadAllText(Path.Combine(MetadataCache.MetadataStore.GetInstance().GetCacheFolder(), id + "Metadata.txt"));
                Assert.Contains("<Top>7</Top>", saved);
            }
        }

        [Fact]
        public void MetadataIsKeptLocallyAndFetchedAgainWhenItsCycleHasPassed()
        {
            Guid id = Harness.Metadata(m => m.Top = 6);
            MetadataCache.MetadataStore store = MetadataCache.MetadataStore.GetInstance();
            // The first fetch stores the metadata and writes its fetch time into the index file
            // under the "POTS" section, keyed by the ID. That time must fall within the last
            // minute.
            Assert.Equal(6, MetadataCache2.GetMetadata(id).Top);
            string key = new IniConfiguration.IniFile(store.GetIndexFilePath()).ReadValue("POTS", id.ToString());
            Assert.True(DateTime.Parse(key) > DateTime.Now.AddMinutes(-1));

            // A new CacheEntry loaded from the store, as after a restart, gets Top 6 from local
            // storage, and UpdateCycle 30 becomes a 30-minute lifetime.
            EntryCaching.CacheEntry restarted = new EntryCaching.CacheEntry();
            restarted.SetId(id);
            store.LoadMetadata(restarted);
            Assert.Equal(6, restarted.Metadata.Top);
            Assert.Equal(TimeSpan.FromMinutes(30), restarted.GetLifetime());

            // The file now says Top 8 and is dated a minute ahead. Moving the last refresh 31
            // minutes back puts the entry one minute past its 30-minute cycle, so GetMetadata is
            // expected to fetch again and read 8.
            Harness.Republish(id, 8);
            EntryCaching.CacheEntry entry = store.GetCacheManager().Find(id);
            entry.SetLastRefreshed(DateTime.Now.AddMinutes(-31));
            Assert.Equal(8, MetadataCache2.GetMetadata(id).Top);
        }

        [Fact]
        public void TheLinkLabelCopiesTheId()
        {
            Guid id = Harness.Metadata();
            using (TestForm form = new TestForm(id, false))
            {
                form.Type("a");
                LinkLabel label = Harness.Get<LinkLabel>(form.GridControl, "idLinkLabel");
                // The label shows the ID in upper case, and clicking it copies that same text to
                // the clipboard.
                Assert.Equal(id.ToString().ToUpper(), label.Text);
                Harness.Call(label, "OnLinkClicked", new LinkLabelLinkClickedEventArgs(null));
                Assert.Equal(id.ToString().ToUpper(), Clipboard.GetText());
            }
        }
    }
}
